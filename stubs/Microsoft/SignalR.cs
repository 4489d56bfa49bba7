// Stand-in for the public SignalR and OWIN packages (not served here; no hub host runs under System.Web
// here): a hub context whose client calls are recorded in the log, and the OWIN start-up surface.
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HubNameAttribute : Attribute
    {
        public string HubName { get; }
        public HubNameAttribute(string hubName) { HubName = hubName; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    using Microsoft.AspNet.SignalR.Hubs;

    public abstract class Hub { }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new LoggedConnectionManager();

        class LoggedConnectionManager : IConnectionManager
        {
            public IHubContext GetHubContext<T>() where T : Hub => new LoggedHubContext(typeof(T).Name);
        }

        class LoggedHubContext : IHubContext
        {
            public LoggedHubContext(string hub) { Clients = new LoggedClients(hub); }
            public IHubConnectionContext<dynamic> Clients { get; }
        }

        class LoggedClients : IHubConnectionContext<object>
        {
            readonly string hub;
            public LoggedClients(string hub) { this.hub = hub; }
            public object All => new Broadcast(hub);
        }

        /// <summary>Every method called on the clients is a broadcast, written to the log.</summary>
        class Broadcast : DynamicObject
        {
            readonly string hub;
            public Broadcast(string hub) { this.hub = hub; }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Stubs.LogFile.Write("SIGNALR", hub + ".Clients.All." + binder.Name, args);
                result = null;
                return true;
            }
        }
    }
}

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder Map(this IAppBuilder app, string pathMatch, Action<IAppBuilder> configuration)
        {
            // Unlike OWIN's Map, which branches the pipeline for requests under pathMatch, this
            // stub ignores pathMatch and runs configuration on the same builder.
            configuration(app);
            return app;
        }

        /// <summary>
        /// Adds no CORS middleware and ignores options, unlike Microsoft.Owin.Cors.
        /// </summary>
        public static IAppBuilder UseCors(this IAppBuilder app, Microsoft.Owin.Cors.CorsOptions options) => app;

        /// <summary>
        /// Maps no SignalR endpoint here, unlike the real RunSignalR.
        /// </summary>
        public static IAppBuilder RunSignalR(this IAppBuilder app) => app;
    }
}

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll { get; } = new CorsOptions();
    }
}
