using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace Go.Wallet.Api.Tests
{
    /// <summary>Calls the running site over HTTP (WALLET_API_URL, default the local nginx) and reaches its Redis.</summary>
    public static class Api
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("WALLET_API_URL") ?? "http://127.0.0.1:8080";
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly Lazy<ConnectionMultiplexer> redis = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect("127.0.0.1:6390"));

        /// <summary>A database of the site's Redis: 1 system parameters, 2 users, 3 wallets, 4 dictionaries.</summary>
        public static IDatabase Redis(int db) => redis.Value.GetDatabase(db);

        /// <summary>POST api/{path} with the envelope {"data": data}; data that is not a string is sent as JSON text.</summary>
        public static JObject Post(string path, object data, IDictionary<string, string> headers = null)
        {
            var text = data == null ? null : data as string ?? JsonConvert.SerializeObject(data);
            var message = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/api/" + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { data = text }), Encoding.UTF8, "application/json")
            };
            if (headers != null)
                foreach (var header in headers) message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return JObject.Parse(client.SendAsync(message).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Signs in through Unauthorized/Login (the captcha written straight to Redis) and returns the token.</summary>
        public static string Login(string user, string password)
        {
            var key = "test-captcha-" + Guid.NewGuid().ToString("N");
            Redis(2).StringSet(key, "ABCDE", TimeSpan.FromMinutes(5));
            var response = Post("Unauthorized/Login", new { username = user, password, validatecode = "abcde", validatecodekey = key });
            return (string)JObject.Parse((string)response["data"])["Token"];
        }

        public static Dictionary<string, string> Auth(string token) => new Dictionary<string, string> { { "Authorization", token } };

        public static HttpResponseMessage Send(HttpRequestMessage message)
        {
            message.RequestUri = new Uri(BaseUrl + message.RequestUri.OriginalString);
            return client.SendAsync(message).Result;
        }
    }
}
