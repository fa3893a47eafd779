/*
 * Registers the global timing filter, the default route and the response-format settings.
 */
using System.Web.Http;
using System.Net.Http.Formatting;
using Common.Define;

namespace obdalia
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Filters.Add(new Filters.TimingActionFilter());
            // The action is part of the path, e.g. api/Constant/GetConstantList, and id may be
            // left out.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            // Clearing the XML media types keeps Accept headers from choosing XML. The two
            // mappings tie datatype=json and datatype=xml in the query string to their media
            // types.
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.MediaTypeMappings.Add(new QueryStringMapping("datatype", "json", "application/json"));
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.MediaTypeMappings.Add(new QueryStringMapping("datatype", "xml", "application/xml"));

        }
    }
}
