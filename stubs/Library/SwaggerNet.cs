// Stand-in for the Swagger.Net package (not served here): the action filter that answers a request whose route
// carries enableSwagger with the selected controller's documentation, and the XML comment documentation provider.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Filters;
using System.Xml.Linq;

namespace Swagger.Net
{
    public class SwaggerActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!actionContext.ControllerContext.RouteData.Values.ContainsKey("enableSwagger"))
            {
                return;
            }
            HttpControllerDescriptor controller = actionContext.ControllerContext.ControllerDescriptor;
            ServicesContainer services = actionContext.ControllerContext.Configuration.Services;
            IDocumentationProvider documentation = services.GetDocumentationProvider();
            var apis = services.GetApiExplorer().ApiDescriptions
                .Where(d => d.ActionDescriptor.ControllerDescriptor.ControllerName == controller.ControllerName && !d.Route.Defaults.ContainsKey("enableSwagger"))
                .Select(d => new
                {
                    path = "/" + d.RelativePath,
                    description = d.Documentation,
                    operations = new[]
                    {
                        new
                        {
                            httpMethod = d.HttpMethod.Method,
                            nickname = d.ActionDescriptor.ActionName,
                            summary = d.Documentation,
                            parameters = d.ParameterDescriptions.Select(p => new
                            {
                                name = p.Name,
                                paramType = p.Source == ApiParameterSource.FromUri ? "query" : "body",
                                dataType = p.ParameterDescriptor.ParameterType.Name,
                                description = p.Documentation
                            })
                        }
                    }
                });
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.OK, new
            {
                apiVersion = "1.0",
                swaggerVersion = "1.2",
                resourcePath = "/" + controller.ControllerName,
                description = documentation == null ? null : documentation.GetDocumentation(controller),
                apis
            });
        }
    }

    public class XmlCommentDocumentationProvider : IDocumentationProvider
    {
        private readonly Dictionary<string, XElement> members;

        public XmlCommentDocumentationProvider(string documentPath)
        {
            members = XDocument.Load(documentPath).Descendants("member")
                .GroupBy(m => (string)m.Attribute("name")).ToDictionary(g => g.Key, g => g.First());
        }

        public string GetDocumentation(HttpControllerDescriptor controllerDescriptor)
        {
            return Text(Member("T:" + TypeName(controllerDescriptor.ControllerType)), "summary");
        }

        public string GetDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(Member(actionDescriptor), "summary");
        }

        public string GetDocumentation(HttpParameterDescriptor parameterDescriptor)
        {
            XElement member = Member(parameterDescriptor.ActionDescriptor);
            XElement param = member == null ? null : member.Elements("param").FirstOrDefault(p => (string)p.Attribute("name") == parameterDescriptor.ParameterName);
            return param == null ? null : param.Value.Trim();
        }

        public string GetResponseDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(Member(actionDescriptor), "returns");
        }

        private XElement Member(HttpActionDescriptor actionDescriptor)
        {
            ReflectedHttpActionDescriptor reflected = actionDescriptor as ReflectedHttpActionDescriptor;
            if (reflected == null)
            {
                return null;
            }
            MethodInfo method = reflected.MethodInfo;
            ParameterInfo[] parameters = method.GetParameters();
            string name = "M:" + TypeName(method.DeclaringType) + "." + method.Name
                + (parameters.Length == 0 ? "" : "(" + string.Join(",", parameters.Select(p => TypeName(p.ParameterType))) + ")");
            return Member(name);
        }

        private XElement Member(string name)
        {
            XElement member;
            return members.TryGetValue(name, out member) ? member : null;
        }

        private static string TypeName(System.Type type)
        {
            return type.FullName.Replace('+', '.');
        }

        private static string Text(XElement member, string element)
        {
            XElement text = member == null ? null : member.Element(element);
            return text == null || text.Value.Trim() == "" ? null : text.Value.Trim();
        }
    }
}
