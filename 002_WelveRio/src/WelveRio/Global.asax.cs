/*
 * Configures log4net, then the AutoMapper maps, then Web API, once at start-up, so logging is
 * ready first.
 */
using System.Web;
using System.Web.Http;

namespace WelveRio
{
    // The site's application class (Global.asax: Inherits="WelveRio.WebApiApplication").
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            AutoMapperConfig.Initialize();
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
