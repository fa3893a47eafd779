// Stand-in for the Swashbuckle.Core package (not served here): EnableSwagger serves /swagger/docs/{apiVersion},
// a Swagger 2.0 document built from Web API's ApiExplorer and the XML comments, and EnableSwaggerUi serves
// /swagger/ui/index, a plain page listing those operations.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using Swagger.Net;

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        internal string Version = "v1";
        internal string Title = "";
        /// <summary>
        /// Only the summary element of these XML comments is used. Swashbuckle also applies
        /// parameter comments.
        /// </summary>
        internal Lazy<XmlCommentDocumentationProvider> XmlComments;

        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        public void IncludeXmlComments(string filePath)
        {
            XmlComments = new Lazy<XmlCommentDocumentationProvider>(() => new XmlCommentDocumentationProvider(filePath));
        }
    }

    /// <summary>
    /// Empty here, so the EnableSwaggerUi callback has no effect. Swashbuckle's class carries UI
    /// options such as the document title.
    /// </summary>
    public class SwaggerUiConfig
    {
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration config;
        private readonly SwaggerDocsConfig docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration config, SwaggerDocsConfig docsConfig)
        {
            this.config = config;
            this.docsConfig = docsConfig;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            configure(new SwaggerUiConfig());
            // Answers every path under swagger/ui with one plain HTML list, where Swashbuckle
            // serves the swagger-ui page and its assets.
            config.Routes.MapHttpRoute("swagger_ui", "swagger/ui/{*assetPath}", null, null, new SwaggerHandler(request =>
            {
                StringBuilder html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(docsConfig.Title) + "</title></head><body><h1>"
                    + HttpUtility.HtmlEncode(docsConfig.Title) + " " + docsConfig.Version + "</h1><ul>");
                foreach (JProperty path in ((JObject)SwaggerDocument.Build(config, docsConfig, request)["paths"]).Properties())
                {
                    foreach (JProperty operation in ((JObject)path.Value).Properties())
                    {
                        html.Append("<li><b>" + operation.Name.ToUpper() + "</b> " + HttpUtility.HtmlEncode(path.Name) + " " + HttpUtility.HtmlEncode((string)operation.Value["summary"]) + "</li>");
                    }
                }
                return new StringContent(html.Append("</ul></body></html>").ToString(), Encoding.UTF8, "text/html");
            }));
        }
    }

    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration config, Action<SwaggerDocsConfig> configure)
        {
            SwaggerDocsConfig docsConfig = new SwaggerDocsConfig();
            configure(docsConfig);
            // The apiVersion segment is ignored, and the same document comes back for any value.
            // Swashbuckle answers 404 for a version that is not configured.
            config.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, new SwaggerHandler(request =>
                new StringContent(SwaggerDocument.Build(config, docsConfig, request).ToString(), Encoding.UTF8, "application/json")));
            return new SwaggerEnabledConfiguration(config, docsConfig);
        }
    }

    internal static class SwaggerDocument
    {
        internal static JObject Build(HttpConfiguration config, SwaggerDocsConfig docsConfig, HttpRequestMessage request)
        {
            XmlCommentDocumentationProvider comments = docsConfig.XmlComments == null ? null : docsConfig.XmlComments.Value;
            JObject paths = new JObject();
            foreach (ApiDescription api in config.Services.GetApiExplorer().ApiDescriptions.Where(d => !d.Route.Defaults.ContainsKey("enableSwagger")))
            {
                string path = "/" + api.RelativePath.Split('?')[0];
                JObject item = (JObject)paths[path] ?? new JObject();
                paths[path] = item;
                // Every query parameter is typed string and every body is a bare object.
                // Swashbuckle derives types and schema definitions from the CLR types.
                item[api.HttpMethod.Method.ToLower()] = new JObject
                {
                    ["tags"] = new JArray(api.ActionDescriptor.ControllerDescriptor.ControllerName),
                    ["operationId"] = api.ActionDescriptor.ControllerDescriptor.ControllerName + "_" + api.ActionDescriptor.ActionName,
                    ["summary"] = comments == null ? api.Documentation : comments.GetDocumentation(api.ActionDescriptor),
                    ["parameters"] = new JArray(api.ParameterDescriptions.Select(p => p.Source == ApiParameterSource.FromUri
                        ? new JObject { ["name"] = p.Name, ["in"] = "query", ["required"] = !p.ParameterDescriptor.IsOptional, ["type"] = "string" }
                        : new JObject { ["name"] = p.Name, ["in"] = "body", ["required"] = true, ["schema"] = new JObject { ["type"] = "object" } })),
                    ["responses"] = new JObject { ["200"] = new JObject { ["description"] = "OK" } }
                };
            }
            return new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = docsConfig.Version, ["title"] = docsConfig.Title },
                ["host"] = request.RequestUri.Authority,
                ["basePath"] = "/",
                ["paths"] = paths
            };
        }
    }

    internal class SwaggerHandler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, HttpContent> content;

        internal SwaggerHandler(Func<HttpRequestMessage, HttpContent> content)
        {
            this.content = content;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = content(request) });
        }
    }
}
