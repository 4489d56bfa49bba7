/*
 * Blocking HTTP POST helpers that build a new HttpClient for each call. PostForm sends a
 * pre-encoded form, and PostJsonWithHeader sends JSON with extra request headers after HeaderDeal
 * strips a few names. Both wait on .Result, so failures can surface wrapped in AggregateException.
 * Both return either the raw body or its Json.NET deserialization into T.
 */
using Go.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Go.Wallet.Api.Common
{
    public class HttpHelp
    {
        // The handler goes on a process-wide static, so it is added once, before the first call.
        static HttpHelp()
        {
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }

        /// <summary>
        /// Returns true only when the TLS check reported no policy errors, so certificates with
        /// name or chain errors are rejected.
        /// </summary>
        static bool RemoteCertificateValidate(
           object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// formBody must already be an urlencoded form string. A non-success status throws, and a
        /// string T returns the raw body.
        /// </summary>
        public static T PostForm<T>(string url, string formBody, int expireSeconds = 300, string methodName = "PostForm")

        {
            DateTime startDt = DateTime.Now;
            string responseResult = string.Empty;
            try
            {
                using HttpClient httpClient = new HttpClient();
                // expireSeconds bounds the whole request, 300 seconds unless the caller passes
                // another value.
                httpClient.Timeout = TimeSpan.FromSeconds(expireSeconds);

                HttpContent httpContent = new StringContent(formBody);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                using HttpResponseMessage httpResponse = httpClient.PostAsync(url, httpContent).Result;
                httpResponse.EnsureSuccessStatusCode();

                responseResult = httpResponse.Content.ReadAsStringAsync().Result;

                // string T skips JSON parsing, so a plain-text body comes back unchanged instead
                // of being parsed as JSON.
                if (typeof(T) == typeof(string))
                {
                    return (T)Convert.ChangeType(responseResult, typeof(T));
                }
                return JsonConvert.DeserializeObject<T>(responseResult);
            }
            finally
            {
            }
        }

        public static T PostJsonWithHeader<T>(string url, string json, Dictionary<string, string> headers, string methodName = "PostJson")

        {
            DateTime startDt = DateTime.Now;
            string responseResult = string.Empty;
            // Runs before the client exists and edits the caller's dictionary in place, so the
            // removed headers are gone from it after the call.
            HeaderDeal(headers);
            try
            {
                using HttpClient httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromMinutes(5);

                HttpContent httpContent = new StringContent(json);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");




                if (headers != null && headers.Count > 0)
                {
                    foreach (var key in headers.Keys)
                    {
                        // TryAddWithoutValidation skips header format checks, so values like
                        // "Bearer <token>" pass as given; a header the client refuses is dropped
                        // without an error.
                        httpClient.DefaultRequestHeaders.TryAddWithoutValidation(key, headers[key]);
                    }
                }
                using HttpResponseMessage httpResponse = httpClient.PostAsync(url, httpContent).Result;
                httpResponse.EnsureSuccessStatusCode();

                responseResult = httpResponse.Content.ReadAsStringAsync().Result;

                if (typeof(T) == typeof(string))
                {
                    return (T)Convert.ChangeType(responseResult, typeof(T));
                }
                return JsonConvert.DeserializeObject<T>(responseResult);
            }
            finally
            {
            }
        }


        /// <summary>
        /// Dictionary lookups here are case-sensitive, so only the exact spellings Host, HOST and
        /// Accept-Encoding are removed; a key like host is left in.
        /// </summary>
        private static void HeaderDeal(Dictionary<string, string> dic)
        {
            if (dic == null)
            {
                return;
            }
            if (dic.ContainsKey("Host") || dic.ContainsKey("HOST"))
            {
                dic.Remove("Host");

                dic.Remove("HOST");
            }
            if (dic.ContainsKey("Accept-Encoding"))
            {
                dic.Remove("Accept-Encoding");
            }
        }
    }
}
