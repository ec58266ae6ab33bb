/*
 * Wraps one process-wide StackExchange.Redis connection, created lazily and thread-safely on first
 * use, and stores JSON arrays as plain string values.
 */
using System;
using DBCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace OtherHelper
{
    /// <summary>
    /// Redis缓存（共用一个连接，配置项 Redis:Configuration）
    /// </summary>
    public class RedisHelper
    {
        static readonly Lazy<ConnectionMultiplexer> Conn = new Lazy<ConnectionMultiplexer>(() =>
        {
            // The setting is read at first use, so ConfigSetting.Load must run before then or
            // localhost:6379 is used; AbortOnConnectFail false lets Connect return while the
            // server is down and keep retrying.
            ConfigurationOptions options = ConfigurationOptions.Parse(ConfigSetting.Settings?["Redis:Configuration"] ?? "localhost:6379");
            options.AbortOnConnectFail = false;
            return ConnectionMultiplexer.Connect(options);
        });

        public static IDatabase Db
        {
            get { return Conn.Value.GetDatabase(); }
        }

        /// <summary>connect为true时立即建立连接</summary>
        public RedisHelper(bool connect)
        {
            if (connect)
            {
                _ = Conn.Value;
            }
        }

        /// <summary>读取JSON数组，不存在返回null</summary>
        public static JArray redisArrInfoRead(string key)
        {
            RedisValue value = Db.StringGet(key);
            // A missing key or an empty string gives null; a stored value that is not a JSON array
            // makes JArray.Parse throw.
            return value.IsNullOrEmpty ? null : JArray.Parse(value.ToString());
        }

        public static void redisArrInfoSave(string key, JArray value)
        {
            Db.StringSet(key, value.ToString(Formatting.None));
        }
    }
}
