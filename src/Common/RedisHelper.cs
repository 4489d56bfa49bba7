/*
 * Wraps Redis string, hash and list commands behind helper methods that each open a fresh client
 * from a connection string, run one or two commands, and dispose the client in a using block. No
 * connection or other state is kept between calls. Parameter reads strip quote characters from the
 * stored text and convert what is left to T with ConvertHelper. Hash reads put "0" in place of a
 * missing value when T is a value type. Writes set a key or hash field and can then set an expiry
 * on the whole key, and the list methods push at either end but pop only from the head.
 */
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Redis;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Go.Wallet.Api.Common
{
    /// <summary>
    /// Redis帮助类
    /// </summary>
    public class RedisHelper
    {
        /// <summary>
        /// 根据key 获取Redis Value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetRedis<T>(string key, RedisConfig redisString)
        {
            // Any exception from connecting or reading is swallowed and turned into default(T), so
            // a caller cannot tell a missing key from a failed call. This is the only method here
            // that catches anything.
            try
            {
                using (var doRedisString = new DoRedisString(redisString.ToString()))
                {
                    return doRedisString.Get<T>(key);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 根据key 获取Redis Value 参数专用
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetParmRedis<T>(string key, RedisConfig redisString)
        {
            var value = "";
            // The raw string is read rather than a typed Get, so that quotes can be stripped
            // before conversion.
            using (var doRedisString = new DoRedisString(redisString.ToString()))
            {
                value = doRedisString.Get(key);
            }
            // A null or blank value becomes "". Otherwise every double quote is removed, so stored
            // text "\"42\"" becomes 42 before it is converted to int.
            value = string.IsNullOrWhiteSpace(value) ? "" : value.Replace("\"", string.Empty);
            // The cast unboxes ConvertHelper's object result, so it throws unless that result is
            // exactly of type T.
            return (T)value.ConvertHelper(typeof(T));
        }
        /// <summary>
        ///  根据hashId key 获取Redis Value参数专用
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetParmRedis<T>(string hashId, string key, RedisConfig redisString)
        {
            var value = "";
            using (DoRedisHash doRedisString = new DoRedisHash(redisString.ToString()))
            {
                value = doRedisString.GetValueFromHash(hashId, key);
            }
            // The null-conditional call lets a missing field stay null instead of throwing here.
            value = value?.Replace("\"", string.Empty);
            // A missing or empty field is mapped to "0" only for value types. For example, T=int
            // gives 0, while T=string passes the null or empty value on as it is.
            if (string.IsNullOrEmpty(value) && typeof(T).IsValueType)
            {
                value = "0";
            }
            return (T)value.ConvertHelper(typeof(T));
        }
        /// <summary>
        /// 根据key 获取Redis Value 参数专用
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public List<string> GetParmRedis(List<string> keys, RedisConfig redisString)
        {
            using (var doRedisString = new DoRedisString(redisString.ToString()))
            {
                return doRedisString.Get(keys);
            }
        }
        /// <summary>
        ///  根据hashId 获取Redis Value参数专用
        /// </summary>
        /// <param name="hashId"></param>
        /// <returns></returns>
        public List<string> GetParmRedis(string hashId, RedisConfig redisString)
        {
            using (DoRedisHash doRedisString = new DoRedisHash(redisString.ToString()))
            {
                return doRedisString.GetHashValues(hashId);
            }
        }
        /// <summary>
        ///  根据hashId key 获取Redis Value参数专用
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetParmRedisNew<T>(string hashId, string key, RedisConfig redisString)
        {
            // Unlike the instance overload, quotes are not stripped here, so stored text "\"5\""
            // reaches ConvertHelper with its quotes still in it.
            var value = "";
            using (DoRedisHash doRedisString = new DoRedisHash(redisString.ToString()))
            {
                value = doRedisString.GetValueFromHash(hashId, key);
            }
            if (string.IsNullOrEmpty(value) && typeof(T).IsValueType)
            {
                value = "0";
            }
            return (T)value.ConvertHelper(typeof(T));
        }
        /// <summary>
        /// 根据key 设置Redis Value 参数专用
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool SetPidParmRedis(string hashId, string key, string value)
        {
            // The connection always comes from RedisConfig.redisUserConfiguration whatever the
            // caller wants, and the overload called applies a fixed 60-minute expiry.
            using (var redis = new DoRedisHash(RedisConfig.redisUserConfiguration.ToString()))
            {
                return SetRedisPidParm(redis, hashId, key, value);
            }
        }
        /// <summary>
        /// 根据key 设置Redis Value 参数专用
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool SetPidParmRedis(string key, string hashId, string value, int time, RedisConfig redisConfig)
        {
            using (var redis = new DoRedisHash(redisConfig.ToString()))
            {
                // Arguments pass through by position, so the first parameter, named key, becomes
                // the hash name and is what the expiry is set on, while hashId becomes the field.
                return SetRedisPidParm(redis, key, hashId, value, time);
            }
        }

        /// <summary>
        /// 设置 codeID 和Redis hashId内部调用
        /// </summary>
        /// <param name="client"></param>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool SetRedisPidParm(DoRedisHash client, string hashId, string key, string value)
        {
            //设置hash
            client.SetEntryInHash(hashId, key, value);
            // The expiry is on the whole hash, not on the field. Each write resets the 60-minute
            // lifetime of every field in that hash.
            client.SetExpire(hashId, TimeSpan.FromMinutes(60)); //设置60分钟
            // True is returned no matter what SetEntryInHash reports.
            return true;
        }

        /// <summary>
        /// 内部调用
        /// </summary>
        /// <param name="client"></param>
        /// <param name="key"></param>
        /// <param name="hashId"></param>
        /// <param name="value"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private bool SetRedisPidParm(DoRedisHash client, string key, string hashId, string value, int time)
        {
            client.SetEntryInHash(key, hashId, value);
            // When time is zero or negative, the hash keeps whatever lifetime it already had, and
            // time is read as minutes.
            if (time > 0)
                client.SetExpire(key, TimeSpan.FromMinutes(time));
            return true;
        }

        /// <summary>
        /// 压缩字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string Compression(string value)
        {
            return value;
        }

        /// <summary>
        /// 解压字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string Decompression(string value)
        {
            return value;
        }

        /// <summary>
        /// 设置Redis K,V
        /// </summary>
        /// <param name="key">KEY</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public bool SetParmRedis<T>(string key, T value, DateTime dateTime, string sectionName)
        {
            // sectionName goes to the client as it is, while the other methods here pass
            // RedisConfig.ToString().
            using (var doRedisString = new DoRedisString(sectionName))
            {
                return doRedisString.Set(key, value, dateTime);
            }
        }

        /// <summary>
        /// 设置Redis K,V
        /// </summary>
        /// <param name="key">KEY</param>
        /// <param name="value">值</param>
        /// <param name="time">失效时长 0 永不失效</param>
        /// <returns></returns>
        public bool SetParmRedis<T>(string key, T value, TimeSpan time, RedisConfig redisString)
        {
            using (var doRedisString = new DoRedisString(redisString.ToString()))
            {
                // A zero or negative span means the key is stored with no expiry. For example,
                // TimeSpan.Zero takes the second branch.
                if (time > TimeSpan.Zero)
                    return doRedisString.Set(key, value, time); //设置时间
                return doRedisString.Set(key, value); //永不过期
            }
        }

        #region 消息队列处理，取出和删除时操作的都是表头的位置

        /// <summary>
        /// 根据key从List中取出值
        /// </summary>
        /// <param name="key">要取的List的Key值</param>
        /// <returns></returns>
        public string GetListItem(string key, RedisConfig redisString)
        {
            using (DoRedisList doRedis = new DoRedisList(redisString.ToString()))
            {
                // Pops from the head of the list. Items added with AddItemToListBottom therefore
                // come out first-in first-out, and items added with AddItemToListHead come out
                // last-in first-out.
                return doRedis.PopItemFromList(key);
            }
        }

        /// <summary>
        /// 添加数据，先进先出
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddItemToListBottom(string key, string value, RedisConfig redisString)
        {
            using (DoRedisList doRedis = new DoRedisList(redisString.ToString()))
            {
                // Appends at the tail, behind items that are already waiting.
                doRedis.RPush(key, value);
            }
        }

        /// <summary>
        /// 添加数据，先进后出
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddItemToListHead(string key, string value, RedisConfig redisString)
        {
            using (DoRedisList doRedis = new DoRedisList(redisString.ToString()))
            {
                // Inserts at the head, so this item is the next one popped.
                doRedis.LPush(key, value);
            }
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddRangeToList(string key, List<string> value, RedisConfig redisString)
        {
            using (DoRedisList doRedis = new DoRedisList(redisString.ToString()))
            {
                // Goes through the underlying Core client, because the wrapper call is not used
                // for bulk adds.
                doRedis.Core.AddRangeToList(key, value);
            }
        }

        /// <summary>
        /// 根据key取其集合的数量
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public long GetListItemCount(string key, RedisConfig redisString)
        {
            using (DoRedisList doRedis = new DoRedisList(redisString.ToString()))
            {
                return doRedis.Count(key);
            }
        }

        /// <summary>
        /// 删除指定key
        /// </summary>
        /// <param name="key"></param>
        public void RemoveList(string key, RedisConfig redisString)
        {
            using (DoRedisList doRedis = new DoRedisList(redisString.ToString()))
            {
                // Deletes the whole list key, not a single item.
                doRedis.Remove(key);
            }
        }
        #endregion

        #region 表redis操作
        /// <summary>
        /// 获取表keyID
        /// </summary>
        /// <param name="key"></param>
        /// <param name="redisString"></param>
        /// <returns></returns>
        public T GetRecordRedis<T>(string key, string redisString)
        {
            string Value;
            using (var doRedisString = new DoRedisString(redisString))
            {
                Value = doRedisString.Get(key);
            }
            // A missing key returns default(T) before any conversion, so null never reaches
            // ConvertHelper.
            if (Value == null)
                return default(T);
            // Only leading and trailing quotes are trimmed, unlike GetParmRedis, which removes all
            // of them. For example, "\"a\"b\"" becomes a"b.
            Value = Value.Trim('"');
            return (T)Value.ConvertHelper(typeof(T));
        }

        #endregion

        #region Hash操作
        /// <summary>
        /// 根据hashId获取实体值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetAllHash(string key, RedisConfig redisString)
        {
            // The result is whatever the client returns for the hash.
            Dictionary<string, string> hashValue = null;

            using (DoRedisHash doRedisString = new DoRedisHash(redisString.ToString()))
            {
                hashValue = doRedisString.GetAllEntriesFromHash(key);
            }

            return hashValue;
        }

        /// <summary>
        /// 删除指定key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Delete(string key, RedisConfig redisString)
        {
            using (DoRedisHash doRedisString = new DoRedisHash(redisString.ToString()))
            {
                // Removes the entire hash key with all of its fields.
                return doRedisString.Remove(key);
            }
        }

        /// <summary>
        /// 根据key删除值
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Delete(string hashId, string key, RedisConfig redisString)
        {
            var value = false;

            using (DoRedisHash doRedisString = new DoRedisHash(redisString.ToString()))
            {
                // Removes one field and leaves the rest of the hash and its expiry in place.
                value = doRedisString.RemoveEntryFromHash(hashId, key);
            }

            return value;
        }


        /// <summary>
        /// 设置hash值
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="key"></param>
        /// <param name="expire">过期小时数</param>
        /// <returns></returns>
        public bool SetHash(string hashId, string key, string value, RedisConfig redisConfig, double expire = 0)
        {
            bool result;

            using (DoRedisHash doRedisString = new DoRedisHash(redisConfig.ToString()))
            {
                //设置hash
                result = doRedisString.SetEntryInHash(hashId, key, value);

                // expire is in hours, unlike the minutes used by SetPidParmRedis, so 0.5 means 30
                // minutes. A value of zero or less leaves any existing lifetime unchanged.
                if (expire > 0)
                {
                    doRedisString.SetExpire(hashId, TimeSpan.FromHours(expire));
                }
            }

            // The result reflects only the field write, not the expiry call.
            return result;
        }

        /// <summary>
        /// 设置过期时间
        /// </summary>
        /// <param name="key"></param>
        /// <param name="minutes"></param>
        /// <param name="redisConfig"></param>
        public void SetExpire(string key, double minutes, RedisConfig redisConfig)
        {
            using (DoRedisHash doRedisString = new DoRedisHash(redisConfig.ToString()))
            {
                // The fractional minutes are kept, so 1.5 sets a lifetime of 90 seconds on the
                // key.
                doRedisString.SetExpire(key, TimeSpan.FromMinutes(minutes));
            }
        }
        #endregion
    }
}
