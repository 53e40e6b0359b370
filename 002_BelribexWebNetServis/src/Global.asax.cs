using System.Globalization;
using System.Threading;
using System.Web.Mvc;
using System.Web.Routing;

namespace Belribex.WebNet.Servis
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "TahsilatModulu", action = "Create", id = UrlParameter.Optional });
        }

        // Mono's session state loses the session when its module runs under the Turkish culture:
        // the session module runs under the invariant culture, the pages under the culture of Web.config.
        private CultureInfo vKultur;

        protected void Application_BeginRequest()
        {
            vKultur = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        protected void Application_PreRequestHandlerExecute()
        {
            Thread.CurrentThread.CurrentCulture = vKultur;
        }

        protected void Application_PostRequestHandlerExecute()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }
    }
}
