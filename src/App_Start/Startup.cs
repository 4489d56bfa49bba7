/*
 * Configures the OWIN pipeline so requests under /signalr get an allow-all CORS policy and are
 * then handled by SignalR.
 */
using Microsoft.Owin.Cors;
using Owin;
using SoltaLin.NetFrameWork.Redis;

namespace Go.Wallet.Api.App_Start
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.Map("/signalr", map =>
            {
                // Registered before RunSignalR so cross-origin requests go through CORS before
                // reaching SignalR.
                map.UseCors(CorsOptions.AllowAll);
                map.RunSignalR();
            });
            
        }
    }
}
