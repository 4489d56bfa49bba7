// Stand-in for the maker's SoltaLin.NetFrameWork.Redis clients (not available here), handing on to
// StackExchange.Redis over the connection map in Stubs.RedisConnections.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace SoltaLin.NetFrameWork.Redis
{
    public abstract class DoRedisBase : IDisposable
    {
        protected readonly IDatabase Db;

        protected DoRedisBase(string configName) { Db = Stubs.RedisConnections.Database(configName); }

        public bool Remove(string key) => Db.KeyDelete(key);

        public bool SetExpire(string key, TimeSpan time) => Db.KeyExpire(key, time);

        public void Dispose() { }
    }

    public class DoRedisString : DoRedisBase
    {
        public DoRedisString(string configName) : base(configName) { }

        public string Get(string key) => Db.StringGet(key);

        public List<string> Get(List<string> keys) => Db.StringGet(keys.Select(k => (RedisKey)k).ToArray()).Select(v => (string)v).ToList();

        public T Get<T>(string key)
        {
            string value = Db.StringGet(key);
            return value == null ? default(T) : RedisValues.FromText<T>(value);
        }

        public bool Set<T>(string key, T value) => Db.StringSet(key, RedisValues.ToText(value));

        public bool Set<T>(string key, T value, DateTime expireAt) => Db.StringSet(key, RedisValues.ToText(value), expireAt.ToUniversalTime() - DateTime.UtcNow);

        public bool Set<T>(string key, T value, TimeSpan time) => Db.StringSet(key, RedisValues.ToText(value), time);
    }

    public class DoRedisHash : DoRedisBase
    {
        public DoRedisHash(string configName) : base(configName) { }

        public string GetValueFromHash(string hashId, string key) => Db.HashGet(hashId, key);

        public List<string> GetHashValues(string hashId) => Db.HashValues(hashId).Select(v => (string)v).ToList();

        public Dictionary<string, string> GetAllEntriesFromHash(string hashId) => Db.HashGetAll(hashId).ToDictionary(e => (string)e.Name, e => (string)e.Value);

        public bool SetEntryInHash(string hashId, string key, string value) => Db.HashSet(hashId, key, value);

        public bool RemoveEntryFromHash(string hashId, string key) => Db.HashDelete(hashId, key);
    }

    public class DoRedisList : DoRedisBase
    {
        public DoRedisList(string configName) : base(configName) { }

        public DoRedisList Core => this;

        public string PopItemFromList(string key) => Db.ListLeftPop(key);

        public long RPush(string key, string value) => Db.ListRightPush(key, value);

        public long LPush(string key, string value) => Db.ListLeftPush(key, value);

        public long Count(string key) => Db.ListLength(key);

        public void AddRangeToList(string key, List<string> values) => Db.ListRightPush(key, values.Select(v => (RedisValue)v).ToArray());
    }

    public static class RedisValues
    {
        /// <summary>Plain text for strings and numbers, JSON for everything else.</summary>
        public static string ToText<T>(T value) => value is string s ? s : (value != null && (value.GetType().IsPrimitive || value is decimal) ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : JsonConvert.SerializeObject(value));

        public static T FromText<T>(string text)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)(text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"' ? JsonConvert.DeserializeObject<string>(text) : text);
            if (typeof(T).IsPrimitive || typeof(T) == typeof(decimal))
                return (T)text.Trim('"').ConvertHelper(typeof(T));
            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>Converts text to the given type; empty text gives the type's default.</summary>
        public static object ConvertHelper(this string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (string.IsNullOrEmpty(value)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum) return System.Enum.Parse(target, value);
            return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(value);
        }
    }
}
