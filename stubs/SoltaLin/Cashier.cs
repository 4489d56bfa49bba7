// Stand-ins for parts of the maker's SoltaLin libraries (not available here) that the cashier calls:
// RSA signing of a request object, the SMS sender and its send-rate check, log types, model copying,
// the user model of a wallet holder, and the small helpers of the SMS apply number (sorting number,
// timestamps, MD5, a namespaced cache, JSON text).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Enum;

namespace SoltaLin.NetFrameWork.Common.Encrypt
{
    public static class RSA
    {
        /// <summary>
        /// Signs the JSON of the object (SHA-256, PKCS#1) with an RSA key given as XML; with no key the
        /// signature is the Base64 SHA-256 of the JSON. Deterministic, so a receiver holding the key checks
        /// a signature by making it again.
        /// </summary>
        public static string RSASign(object content, string privateKey)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
            if (string.IsNullOrWhiteSpace(privateKey))
                using (var sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(bytes));
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKey);
                return Convert.ToBase64String(rsa.SignData(bytes, CryptoConfig.MapNameToOID("SHA256")));
            }
        }
    }
}

namespace SoltaLin.NetFrameWork.Common.Web
{
    public static partial class HttpHelper
    {
        /// <summary>Sends a code of the type to the phone (outbox); checked by the user centre's IsValidateCodeCorrect.</summary>
        public static Result<string> SendSmsCode(string phone, string walletId, SmsType type, object extra = null, string appId = null)
        {
            if (string.IsNullOrWhiteSpace(phone)) return new Result<string>(false, "手机号不能为空");
            Stubs.SmsOutbox.Send(phone, type.ToString());
            Stubs.LogFile.Write("SMS", "SendSmsCode", phone, walletId, type.ToString(), appId);
            return new Result<string>(true, "验证码已发送", phone);
        }

        public static string GetIP() => System.Web.HttpContext.Current?.Request.UserHostAddress;
    }
}

namespace SoltaLin.NetFrameWork.Common.Hash
{
    public static class SafeValidateLogic
    {
        static readonly Dictionary<string, DateTime> lastSent = new Dictionary<string, DateTime>();
        public static readonly TimeSpan Interval = TimeSpan.FromSeconds(60);

        /// <summary>One code a phone and type a minute.</summary>
        public static Result CanSendSmsCode(string phone, SmsType type, string walletId)
        {
            lock (lastSent)
            {
                var key = phone + "|" + type;
                if (lastSent.TryGetValue(key, out var time) && DateTime.Now - time < Interval) return new Result(false, "验证码发送过于频繁，请稍后再试");
                lastSent[key] = DateTime.Now;
                return new Result(true, "可以发送");
            }
        }
    }
}

namespace SoltaLin.NetFrameWork.Enum
{
    public enum LogType { UserHelperApi = 1 }
}

namespace SoltaLin.NetFrameWork.Common.Write
{
    public static partial class LogService
    {
        public static void SaveLog(string method, object input, object output, LogType type) => Stubs.LogFile.Write(type.ToString(), method, input, output);

        public static void WriteLog(string text, string title) => Stubs.LogFile.Write("INFO", title, text);
    }
}

namespace SoltaLin.User.Service.Model
{
    public class MUserModel
    {
        public int ID { get; set; }
        public string WalletID { get; set; }
        public string CellPhone { get; set; }
    }
}

namespace SoltaLin.NetFrameWork.Common
{
    public static class CommonHelp
    {
        public static string GetSortingNumberV2() => Stubs.Store.NewNumber("SN");
    }

    public static class CacheConfig
    {
        public const string smsValidateResult = "smsValidateResult_";
        public const string WechatScanLogo = "WechatScanLogo_";
    }

    public enum CacheDependencyType { NameSpace = 1 }

    public static class Utility
    {
        public static class MathHelper
        {
            public static long GetTimeStampSeconds() => SoltaLin.Common.OOP.TimeHelper.GetTimestampSeconds();
        }
    }

    /// <summary>A cache whose entries may hang on a namespace entry: removing the namespace drops them.</summary>
    public static class _CacheHelper
    {
        public static bool IsExist(string key) => MemoryCache.Default.Contains(key);

        public static void Set(string key, object value, int minutes) => MemoryCache.Default.Set(key, value, DateTimeOffset.Now.AddMinutes(minutes));

        public static void Set(string key, object value, Dictionary<CacheDependencyType, object> dependencies)
        {
            var policy = new CacheItemPolicy();
            if (dependencies != null && dependencies.TryGetValue(CacheDependencyType.NameSpace, out var ns))
            {
                MemoryCache.Default.Add(ns.ToString(), DateTime.Now, DateTimeOffset.MaxValue);
                policy.ChangeMonitors.Add(MemoryCache.Default.CreateCacheEntryChangeMonitor(new[] { ns.ToString() }));
            }
            MemoryCache.Default.Set(key, value, policy);
        }
    }
}

namespace SoltaLin.Common.OOP
{
    public static class TimeHelper
    {
        public static long GetTimestampSeconds() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}

namespace SoltaLin.Common.BCode
{
    public static class BCodeUtilityTool
    {
        /// <summary>The middle 16 characters of the upper-case MD5 hex of the UTF-8 text.</summary>
        public static string MD5Encypt16(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("X2"))).Substring(8, 16);
        }
    }
}

namespace SoltaLin.Common
{
    public static class MyJSON
    {
        public static string ToJSON(object value) => JsonConvert.SerializeObject(value);
    }
}
