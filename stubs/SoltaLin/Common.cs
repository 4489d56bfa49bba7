// Stand-in for the maker's SoltaLin.NetFrameWork.Common library (not available here): result and paging
// types, JSON extensions on Newtonsoft.Json, an in-process cache, the log writer and the captcha.
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using Newtonsoft.Json;

namespace SoltaLin.NetFrameWork.Common.Code
{
    public class Result
    {
        public bool IsSucceed { get; set; }
        public string Message { get; set; }
        public int ErrorCode { get; set; }

        public Result() { }
        public Result(bool isSucceed, string message = null) { IsSucceed = isSucceed; Message = message; }

        /// <summary>The same result under the names some callers use: 200 on success, else the error code (400 when none).</summary>
        [JsonIgnore] public int ret => IsSucceed ? 200 : (ErrorCode > 0 ? ErrorCode : 400);
        [JsonIgnore] public string msg => Message;
    }

    public class Result<T> : Result
    {
        public T Data { get; set; }

        public Result() { }
        public Result(bool isSucceed, string message = null, T data = default(T)) : base(isSucceed, message) { Data = data; }

        [JsonIgnore] public T data => Data;
    }

    public class Paging
    {
        public bool GetRowsCount { get; set; }
        public int PageCount { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int RowsCount { get; set; }
    }

    public class QueryResult<T>
    {
        public Paging Paging { get; set; }
        public IList<T> Data { get; set; }

        public QueryResult() { }
        public QueryResult(Paging paging, IList<T> data) { Paging = paging; Data = data; }
    }

    public class CustomException : Exception
    {
        public CustomException(string message) : base(message) { }
    }
}

namespace SoltaLin.NetFrameWork.Common.Extension
{
    public static partial class SerializerExtension
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static string SerializeObject(this object value) => JsonConvert.SerializeObject(value);

        /// <summary>The object of the JSON text; default(T) for empty text or text that is not JSON.</summary>
        public static T DeserializeObject<T>(this string json)
        {
            try { return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json); }
            catch (JsonReaderException) { return default(T); }
        }
    }
}

namespace SoltaLin.NetFrameWork.Common
{
    public static partial class CacheHelper
    {
        public static object GetCache(string key) => MemoryCache.Default.Get(key);

        public static void SetCache(string key, object value, TimeSpan lifetime) => MemoryCache.Default.Set(key, value, DateTimeOffset.Now.Add(lifetime));
    }
}

namespace SoltaLin.NetFrameWork.Common.Write
{
    public static partial class LogService
    {
        public static void WriteLog(Exception ex, string message) => Stubs.LogFile.Write("ERROR", message, ex);

        public static void SaveLog(string method, object input, object output, string category) => Stubs.LogFile.Write(category, method, input, output);
    }
}

namespace SoltaLin.NetFrameWork.Common.Extension
{
    public static class ConvertExtension
    {
        /// <summary>The wallet account code of a business account: V user, Z partner, Y UmPay company, S company.</summary>
        public static string ConvertBusinessAccountToWalletOutAccount(bool isUser, bool isPartner, int id, bool isUmPay = false) =>
            (isUser ? "V" : isPartner ? "Z" : isUmPay ? "Y" : "S") + id;
    }
}
