// Stand-in for the maker's Go.WechatBusiness.Common Redis facade (not available here), handing on to
// StackExchange.Redis over the connection map in Stubs.RedisConnections.
using System;
using SoltaLin.NetFrameWork.Redis;

namespace Go.WechatBusiness.Common
{
    public static class Redis
    {
        public static string GetHashValue(string hashId, string field, string config) =>
            string.IsNullOrEmpty(hashId) ? null : (string)Stubs.RedisConnections.Database(config).HashGet(hashId, field);

        public static bool SetRedisHash(string hashId, string field, string value, string config)
        {
            Stubs.RedisConnections.Database(config).HashSet(hashId, field, value);
            return true;
        }

        public static void SetHashExpire(string hashId, DateTime expireAt, string config) =>
            Stubs.RedisConnections.Database(config).KeyExpire(hashId, expireAt);

        public static void RemoveKey(string key, string config)
        {
            if (!string.IsNullOrEmpty(key)) Stubs.RedisConnections.Database(config).KeyDelete(key);
        }

        public static T GetRedis<T>(string key, string config)
        {
            string value = Stubs.RedisConnections.Database(config).StringGet(key);
            return value == null ? default(T) : RedisValues.FromText<T>(value);
        }

        public static bool SetRedis<T>(string key, T value, DateTime expireAt, string config) =>
            Stubs.RedisConnections.Database(config).StringSet(key, RedisValues.ToText(value), expireAt.ToUniversalTime() - DateTime.UtcNow);
    }
}
