// Stand-in for the micro-service gateway (WdGatewayUrl, a remote server not available here): a small HTTP
// server run in its own process by run.sh (Gateway.Run). It issues access tokens to the clients named by the
// system parameter Micro_Wallet_TokenUser ("account1^key1^account2^password2") and serves the SMS API
// behind a Bearer token: codes stored with an expiry and written to the outbox file (Stubs.SmsOutbox).
// It also serves the merchant data service's paths (/MerchantData/, Stubs.MerchantData).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace Stubs
{
    public static class Gateway
    {
        static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);
        static readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();

        /// <summary>Serves on prefix (e.g. "http://127.0.0.1:8091/") until the process ends; parameters is the
        /// Redis configuration of the system parameters, outbox the file the sent codes are written to.</summary>
        public static void Run(string prefix, string parameters, string outbox)
        {
            SmsOutbox.Path = outbox;
            var redis = ConnectionMultiplexer.Connect(parameters).GetDatabase();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Gateway on " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                    if (path.Equals("/IdentityServer/connect/token", StringComparison.OrdinalIgnoreCase))
                        Token(context, HttpUtility.ParseQueryString(body), (string)redis.StringGet("Micro_Wallet_TokenUser"));
                    else if (path.StartsWith("/SMSAPI/PhoneSms/", StringComparison.OrdinalIgnoreCase))
                        Sms(context, path.Substring("/SMSAPI/PhoneSms/".Length), body);
                    else if (path.StartsWith("/MerchantData/", StringComparison.OrdinalIgnoreCase))
                        MerchantData.Serve(context, path);
                    else
                        Reply(context, 404, new { error = "not_found" });
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Reply(context, 500, new { error = e.Message });
                }
            }
        }

        static void Token(HttpListenerContext context, System.Collections.Specialized.NameValueCollection form, string tokenUser)
        {
            var users = (tokenUser ?? "").Trim('"').Split('^');
            var account = form["account"];
            var valid = users.Length >= 4 && !string.IsNullOrEmpty(account) &&
                ((form["client_id"] == "go_account_client" && form["Grant_Type"] == "go_account" && account == users[0]) ||
                 (form["client_id"] == "go_account_pwd_client" && form["Grant_Type"] == "go_account_pwd" && account == users[2] && form["pwd"] == users[3]));
            if (!valid)
            {
                Reply(context, 400, new { error = "invalid_grant" });
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = DateTime.Now.Add(TokenLifetime);
            Reply(context, 200, new { access_token = token, expires_in = (int)TokenLifetime.TotalSeconds, token_type = "Bearer" });
        }

        static void Sms(HttpListenerContext context, string action, string body)
        {
            var bearer = context.Request.Headers["Authorization"] ?? "";
            var token = bearer.StartsWith("Bearer ") ? bearer.Substring(7) : null;
            if (token == null || !tokens.TryGetValue(token, out var expiry) || expiry < DateTime.Now)
            {
                Reply(context, 200, new { IsSucceed = false, ErrorCode = 500, Message = "Unauthorized Unauthorized" });
                return;
            }
            var input = JObject.Parse(string.IsNullOrEmpty(body) ? "{}" : body);
            var phone = (string)input["Phone"];
            var purpose = "SmsType" + (string)input["SmsType"];
            if (string.IsNullOrEmpty(phone))
                Reply(context, 200, new { IsSucceed = false, ErrorCode = 400, Message = "手机号不能为空" });
            else if (action.Equals("SendSmsCode", StringComparison.OrdinalIgnoreCase))
            {
                SmsOutbox.Send(phone, purpose);
                Reply(context, 200, new { IsSucceed = true, ErrorCode = 0, Message = "发送成功" });
            }
            else if (action.Equals("CheckPhoneCode", StringComparison.OrdinalIgnoreCase))
            {
                var right = SmsOutbox.Check(phone, purpose, (string)input["Code"]);
                Reply(context, 200, new { IsSucceed = right, ErrorCode = right ? 0 : 400, Message = right ? "验证成功" : "验证码错误或已过期" });
            }
            else
                Reply(context, 404, new { error = "not_found" });
        }

        internal static void Reply(HttpListenerContext context, int status, object content)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
