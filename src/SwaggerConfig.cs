/*
 * Turns on Swashbuckle at pre-start with one API version, v1, titled tc. The API is described from
 * the assembly's XML comment file, and the Swagger UI is left at its defaults.
 */
using System;
using System.Web.Http;
using WebActivatorEx;
using obdalia;
using Swashbuckle.Application;

[assembly: PreApplicationStartMethod(typeof(SwaggerConfig), "Register")]

namespace obdalia
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                    {
                        c.SingleApiVersion("v1", "tc");
                        c.IncludeXmlComments(GetXmlCommentsPath(thisAssembly.GetName().Name));
                    })
                .EnableSwaggerUi(c =>
                    {

                    });
        }
                
        protected static string GetXmlCommentsPath(string name)
        {
            // Builds BaseDirectory\bin\Name.XML; for an assembly named obdalia this is
            // bin\obdalia.XML under the application base directory.
            return String.Format(@"{0}\bin\{1}.XML", AppDomain.CurrentDomain.BaseDirectory, name);
        }
    }
}
