// Stand-in for the maker's framework helpers the merchant pages use (SoltaLin.NetFrameWork.Common, not
// available here): a load-once cache over MemoryCache, a plain HTTP GET, the site's own address, and the
// points-to-money conversion.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Caching;
using System.Text;

namespace SoltaLin.NetFrameWork.Common
{
    public class OnceHelper { public static readonly OnceHelper onceHelper = new OnceHelper(); }

    public static partial class CacheHelper
    {
        /// <summary>The cached value of the key, loaded once (under the lock object) and kept ten minutes; a null load is not kept.</summary>
        public static T OnceGeValueForDb<T>(string key, OnceHelper once, Func<T> load)
        {
            lock (once)
            {
                if (MemoryCache.Default.Get(key) is T value) return value;
                value = load();
                if (value != null) MemoryCache.Default.Set(key, value, DateTimeOffset.Now.AddMinutes(10));
                return value;
            }
        }

        public static object Get(string key) => MemoryCache.Default.Get(key);

        public static void Set(string key, object value, int minutes) => MemoryCache.Default.Set(key, value, DateTimeOffset.Now.AddMinutes(minutes));
    }
}

namespace SoltaLin.NetFrameWork.Common.Web
{
    public static partial class HttpHelper
    {
        /// <summary>The scheme, host and port the current request came to (e.g. http://127.0.0.1:8080).</summary>
        public static string NetAddress => System.Web.HttpContext.Current?.Request.Url.GetLeftPart(UriPartial.Authority);

        /// <summary>GETs the url and returns the body as UTF-8 text; contentType "none" sends no Content-Type; headers may be a string dictionary.</summary>
        public static string HttpGet(string url, string contentType, bool cache, object headers, object data)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                if (!string.IsNullOrEmpty(contentType) && contentType != "none") client.Headers[HttpRequestHeader.ContentType] = contentType;
                if (!cache) client.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                if (headers is IDictionary<string, string> list)
                    foreach (var header in list) client.Headers[header.Key] = header.Value;
                return client.DownloadString(url);
            }
        }
    }
}

namespace SoltaLin.NetFrameWork.Common.Extension
{
    public static class MoneyExtension
    {
        /// <summary>An amount kept in units of 10^-decimals as money (e.g. 123456 with 2 gives 1234.56).</summary>
        public static decimal ToMoney(this long value, int decimals)
        {
            decimal money = value;
            for (var i = 0; i < decimals; i++) money /= 10;
            return money;
        }
    }
}
