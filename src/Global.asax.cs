/*
 * Sets up Web API at application start: attribute and convention routing, CORS open to any origin,
 * and a global ExceptionAttribute filter. It also strips the XML media types so that replies are
 * formatted as JSON.
 */
using Go.Wallet.Api.Filters;
using System;
using System.Configuration;
using System.Net.Http.Formatting;
using System.Web.Http;

namespace Go.Wallet.Api
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services
            // Web API routes
            config.MapHttpAttributeRoutes();

            // This convention route puts the action in the path, for example api/Wallet/Get/5, and
            // the id segment may be left out.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            EnableCrossSiteRequests(config);
        }

        private static void EnableCrossSiteRequests(HttpConfiguration config)
        {
            var cors = new System.Web.Http.Cors.EnableCorsAttribute("*", "*", "*");
            cors.SupportsCredentials = false;//不允许cookie跨域：任何来源都可调用，身份只凭请求头（Authorization、WalletKey）
            var preflightMaxAge = ConfigurationManager.AppSettings["PreflightMaxAge"];
            // PreflightMaxAge must parse as a whole number. A blank, zero or negative value leaves
            // the CORS default preflight cache time in place.
            if (!string.IsNullOrWhiteSpace(preflightMaxAge) && Convert.ToInt64(preflightMaxAge) > 0)
            {
                cors.PreflightMaxAge = Convert.ToInt64(preflightMaxAge);
            }
            config.EnableCors(cors);
        }
    }

    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // Added to the global filter collection, so it applies to every action without being
            // placed on controllers.
            GlobalConfiguration.Configuration.Filters.Add(new ExceptionAttribute());
            GlobalConfiguration.Configure(WebApiConfig.Register);
            //清空默认的xml序列化器
            // 移除 XML 格式化程序
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
        }
    }
}
