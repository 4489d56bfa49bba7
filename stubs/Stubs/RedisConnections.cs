// Maps the code's Redis connection names (redisUserConfiguration, redisWalletConfiguration, ...) to a
// database of the local redis-server through the setting "redis:<name>" (a StackExchange.Redis
// configuration string such as "127.0.0.1:6379,defaultDatabase=2"), one shared connection a string.
using System.Collections.Concurrent;
using System.Configuration;
using StackExchange.Redis;

namespace Stubs
{
    public static class RedisConnections
    {
        static readonly ConcurrentDictionary<string, ConnectionMultiplexer> connections = new ConcurrentDictionary<string, ConnectionMultiplexer>();

        public static IDatabase Database(string name)
        {
            var configuration = ConfigurationManager.AppSettings["redis:" + name] ?? ConfigurationManager.AppSettings["redis:default"] ?? "127.0.0.1:6379";
            return connections.GetOrAdd(configuration, c => ConnectionMultiplexer.Connect(c)).GetDatabase();
        }
    }
}
