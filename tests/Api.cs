using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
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

        /// <summary>POST api/{path} with the envelope {"data": data}; data that is not a string is sent as JSON text;
        /// from: another loopback address to send it from, so that the site sees another client.</summary>
        public static JObject Post(string path, object data, IDictionary<string, string> headers = null, string from = null)
        {
            var text = data == null ? null : data as string ?? JsonConvert.SerializeObject(data);
            var message = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/api/" + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { data = text }), Encoding.UTF8, "application/json")
            };
            if (headers != null)
                foreach (var header in headers) message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (from != null) return JObject.Parse(SendFrom(from, message));
            return JObject.Parse(client.SendAsync(message).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Sends the request as HTTP/1.0 over a connection bound to the address from; returns the body.</summary>
        static string SendFrom(string from, HttpRequestMessage message)
        {
            using (var tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
            {
                var uri = message.RequestUri;
                tcp.Connect(uri.Host, uri.Port);
                var body = message.Content.ReadAsByteArrayAsync().Result;
                var head = $"POST {uri.PathAndQuery} HTTP/1.0\r\nHost: {uri.Authority}\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\n"
                    + string.Concat(message.Headers.Select(h => h.Key + ": " + string.Join(",", h.Value) + "\r\n")) + "\r\n";
                var bytes = Encoding.UTF8.GetBytes(head).Concat(body).ToArray();
                tcp.GetStream().Write(bytes, 0, bytes.Length);
                var reply = new StreamReader(tcp.GetStream(), Encoding.UTF8).ReadToEnd();
                return reply.Substring(reply.IndexOf("\r\n\r\n") + 4);
            }
        }

        /// <summary>A captcha key whose code "ABCDE" is written straight to Redis.</summary>
        public static string Captcha()
        {
            var key = "test-captcha-" + Guid.NewGuid().ToString("N");
            Redis(2).StringSet("ValidateCode_" + key, "ABCDE", TimeSpan.FromMinutes(5));
            return key;
        }

        /// <summary>Signs in through Unauthorized/Login and returns the token.</summary>
        public static string Login(string user, string password)
        {
            var response = Post("Unauthorized/Login", new { username = user, password, validatecode = "abcde", validatecodekey = Captcha() });
            return (string)JObject.Parse((string)response["data"])["Token"];
        }

        public static Dictionary<string, string> Auth(string token) => new Dictionary<string, string> { { "Authorization", token } };

        /// <summary>A wallet key issued by Cashier/GetWalletKey from a pre-key, as the shop side writes it.</summary>
        public static string WalletKey(string walletId)
        {
            var pre = "pre-" + Guid.NewGuid().ToString("N");
            Redis(3).StringSet(pre, "{\"WalletId\":\"" + walletId + "\"}");
            return (string)Post("Cashier/GetWalletKey", new { Key = pre })["data"];
        }

        /// <summary>The WalletKey header of a new session for the wallet.</summary>
        public static Dictionary<string, string> WalletSession(string walletId) => new Dictionary<string, string> { { "WalletKey", WalletKey(walletId) } };

        /// <summary>The last code the SMS outbox holds for the phone (and purpose, when given).</summary>
        public static string SentCode(string phone, string purpose = null)
        {
            var outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/App_Data/sms-outbox.txt");
            return File.ReadAllLines(outbox).Select(l => l.Split('\t')).Last(f => f[1] == phone && (purpose == null || f[2] == purpose))[3];
        }

        static readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/App_Data/wallet.log");

        /// <summary>The length of the site's log file (src/App_Data/wallet.log).</summary>
        public static long LogLength() => new FileInfo(logFile).Length;

        /// <summary>What the site's log file got after it had the given length.</summary>
        public static string LogAfter(long length)
        {
            using (var file = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                file.Seek(length, SeekOrigin.Begin);
                return new StreamReader(file).ReadToEnd();
            }
        }

        /// <summary>AES-256-ECB, PKCS7, Base64, keyed by the first 32 characters of key, as the site decrypts passwords.</summary>
        public static string Aes(string text, string key)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.ECB; aes.Padding = PaddingMode.PKCS7; aes.Key = Encoding.UTF8.GetBytes(key.Substring(0, 32));
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static HttpResponseMessage Send(HttpRequestMessage message)
        {
            message.RequestUri = new Uri(BaseUrl + message.RequestUri.OriginalString);
            return client.SendAsync(message).Result;
        }
    }
}
