/*
 * Hooks Swagger.Net into application startup. Before start it maps a documentation route. After
 * start it adds Swagger's action filter and replaces the documentation provider with one that
 * reads XML comments from bin\tc.XML.
 */
using System;
using System.Web.Http;
using Swagger.Net;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(obdalia.App_Start.SwaggerNet), "PreStart")]
[assembly: WebActivatorEx.PostApplicationStartMethod(typeof(obdalia.App_Start.SwaggerNet), "PostStart")]


namespace obdalia.App_Start
{
    public static class SwaggerNet
    {
        public static void PreStart()
        {
            // This route is added before application start, so it sits ahead of routes added
            // later. Routes match in order, so api/docs/X is taken here rather than read as a
            // controller named docs by a broader api pattern.
            System.Web.Routing.RouteTable.Routes.MapHttpRoute(
                "SwaggerApi",
                "api/docs/{controller}",
                new {enableSwagger = true});
        }

        public static void PostStart()
        {
            var config = GlobalConfiguration.Configuration;
            config.Filters.Add(new SwaggerActionFilter());

            try
            {
                // Comment this to disable Swagger documentation
                config.Services.Replace(
                    typeof (System.Web.Http.Description.IDocumentationProvider),
                    new XmlCommentDocumentationProvider(System.Web.HttpContext.Current.Server.MapPath("~/bin/tc.XML")));
            }
            catch (System.IO.FileNotFoundException)
            {
                throw new Exception("Please enable \"XML documentation file\" in project properties with default (bin\\tc.XML) value or edit value in App_Start\\SwaggerNet.cs");
            }
        }
    }
}
