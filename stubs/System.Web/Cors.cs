// Stand-in for the public Microsoft.AspNet.WebApi.Cors package (not served here): the CORS policy
// attribute, and EnableCors, which adds a message handler that answers preflight requests and adds the
// CORS headers to every response of a request that carries an Origin.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    /// <summary>
    /// Empty in this stub, unlike the package, whose interface declares GetCorsPolicyAsync for
    /// looking up a request's policy.
    /// </summary>
    public interface ICorsPolicyProvider { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EnableCorsAttribute : Attribute, ICorsPolicyProvider
    {
        public string Origins { get; }
        public string Headers { get; }
        public string Methods { get; }
        public bool SupportsCredentials { get; set; }
        public long PreflightMaxAge { get; set; } = -1;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins; Headers = headers; Methods = methods;
        }
    }

    class CorsMessageHandler : DelegatingHandler
    {
        readonly EnableCorsAttribute policy;

        public CorsMessageHandler(EnableCorsAttribute policy) { this.policy = policy; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!request.Headers.TryGetValues("Origin", out var origins))
                return await base.SendAsync(request, cancellationToken);
            var origin = origins.First();
            if (policy.Origins != "*" && !policy.Origins.Split(',').Select(o => o.Trim()).Contains(origin))
                return await base.SendAsync(request, cancellationToken);
            HttpResponseMessage response;
            if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out var method))
            {
                response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Headers.Add("Access-Control-Allow-Methods", policy.Methods == "*" ? method.First() : policy.Methods);
                if (request.Headers.TryGetValues("Access-Control-Request-Headers", out var headers))
                    response.Headers.Add("Access-Control-Allow-Headers", policy.Headers == "*" ? string.Join(",", headers) : policy.Headers);
                if (policy.PreflightMaxAge >= 0)
                    response.Headers.Add("Access-Control-Max-Age", policy.PreflightMaxAge.ToString());
            }
            else
            {
                response = await base.SendAsync(request, cancellationToken);
            }
            response.Headers.Add("Access-Control-Allow-Origin", policy.Origins == "*" && !policy.SupportsCredentials ? "*" : origin);
            if (policy.SupportsCredentials)
                response.Headers.Add("Access-Control-Allow-Credentials", "true");
            return response;
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        /// <summary>
        /// Only this default policy is applied here, and it must be an EnableCorsAttribute; the
        /// package also honours EnableCors attributes on controllers and actions and accepts any
        /// provider.
        /// </summary>
        public static void EnableCors(this HttpConfiguration httpConfiguration, ICorsPolicyProvider defaultPolicyProvider) =>
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler((EnableCorsAttribute)defaultPolicyProvider));
    }
}
