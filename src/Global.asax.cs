/*
 * At startup, Web API configuration is registered through WebApiConfig.Register, then log4net
 * settings are loaded from XML configuration.
 */
using log4net;
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace obdalia
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            //初始化所有HttpControllers
            GlobalConfiguration.Configure(WebApiConfig.Register);

            //使用Log4Net日志
            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
