/*
 * RedisData wraps one pooled ServiceStack Redis client manager, built once in the static
 * constructor for a local server. Each method borrows a client inside a using block, so the client
 * goes back to the pool after the call. Writes use Add, which stores only when the key is absent
 * and reports that through its bool; the generic overload can delete the key first so that the
 * write replaces the old value. Reads deserialize the stored value to T, and one instance overload
 * maps a missing or null value to a caller-supplied default. WriteSampleData runs string, set,
 * hash and sorted-set operations on fixed keys.
 */
using System;
using System.Collections.Generic;
using ServiceStack.Redis;

namespace Sylavio.OTO
{
    public class RedisData
    {
        public enum RedisDataType
        {
            String,
            List,
            Set,
            HashSet
        }
        /// <summary>
        /// Shared by all callers and threads; every method takes its client from this pool.
        /// </summary>
        private static PooledRedisClientManager prcm;

        /// <summary>
        /// Reads and writes both go to the same single host, with up to 60 pooled clients each. If
        /// this constructor throws, every later use of RedisData throws a
        /// TypeInitializationException.
        /// </summary>
        static RedisData()
        {
            RedisClientManagerConfig config = new RedisClientManagerConfig();
            config.AutoStart = true;
            config.MaxReadPoolSize = 60;
            config.MaxWritePoolSize = 60;
            var hosts = new List<string>() { "127.0.0.1:6379" };
            prcm = new PooledRedisClientManager(hosts, new List<string>() { "127.0.0.1:6379" }, config);
        }

        /// <summary>
        /// 將資料寫入到RedisDB中
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool WriteRedisData(string Key, string Value)
        {
            bool addFlag = false;
            using (var redisClient = prcm.GetClient())
            {
                // Add leaves an existing key untouched and returns false, so this cannot overwrite
                // a value.
                addFlag = redisClient.Add<string>(Key, Value);
            }

            return addFlag;
        }

        public static bool WriteRedisData(string Key, HashSet<string> Value)
        {
            bool addFlag = false;
            using (var redisClient = prcm.GetClient())
            {
                // The whole HashSet is stored as one serialized value under Key, not as a native
                // Redis set.
                addFlag = redisClient.Add<HashSet<string>>(Key, Value);
            }
            return addFlag;
        }

        public static bool WriteRedisData(string Key, List<string> Value)
        {
            bool addFlag = false;
            using (var redisClient = prcm.GetClient())
            {
                addFlag = redisClient.Add<List<string>>(Key, Value);
            }
            return addFlag;
        }

        public static bool WriteRedisData<T>(string Key, T Value, bool isRemove)
        {
            bool addFlag = false;
            using (var redisClient = prcm.GetClient())
            {
                // With isRemove true, an existing Key is deleted first so Add can succeed; with
                // false, an existing Key makes the method return false.
                if (isRemove)
                    if (redisClient.GetAllKeys().Contains(Key))
                        redisClient.Remove(Key);

                addFlag = redisClient.Add<T>(Key, Value);
            }

            return addFlag;
        }

        /// <summary>
        /// A missing key gives default(T), for example null for string or 0 for int.
        /// </summary>
        public static T ReadRedisData<T>(string Key)
        {
            using (IRedisClient redisClient = prcm.GetClient())
            {
                return redisClient.Get<T>(Key);
            }
        }

        /// <summary>
        /// This is an instance method, so it needs a RedisData object, unlike the static overloads.
        /// </summary>
        public T ReadRedisData<T>(string Key, T defaultValue)
        {
            T value;
            using (IRedisClient redisClient = prcm.GetClient())
            {
                // A missing key gives defaultValue, for value types too.
                if (!redisClient.ContainsKey(Key))
                    return defaultValue;
                value = redisClient.Get<T>(Key);
            }

            // Also maps a stored value that deserializes to null onto defaultValue; for a value
            // type T this test is always false.
            if (value == null)
                return defaultValue;
            else
                return value;
        }

        /// <summary>
        /// Leaves the keys p2, Set, OtherSet, myhash and mysortedset1 in the database; only myself1
        /// is removed at the end.
        /// </summary>
        public void WriteSampleData()
        {
            // 對連結 Object, 字串處理
            using (IRedisClient redisClient = prcm.GetClient())
            {
                // Takes effect only on the first run, because later runs find p2 already present.
                redisClient.Add<string>("p2", "Hello world,");
            }

            using (IRedisClient redisClient = prcm.GetClient())
            {
                redisClient.Get<string>("p2");
            }

            using (IRedisClient redisClient = prcm.GetClient())
            {

                // 對連結 Object, Set 集合處理
                var mySet = redisClient.Sets["Set"];
                // Set members are unique, so running this again adds no duplicates.
                mySet.Add("bill");
                mySet.Add("bob");
                mySet.Add("jeremey");

                var otherSet = redisClient.Sets["OtherSet"];
                otherSet.Add("bill");
                otherSet.Add("jeb");
                otherSet.Add("kermin");

                var allKeys = redisClient.GetAllKeys();
                var myEnum = mySet.GetEnumerator();
                myEnum.Reset();
                string allname = string.Empty;
                // Builds a comma-separated list of the members that ends with a trailing ", ".
                while (myEnum.MoveNext())
                {
                    allname = allname + myEnum.Current.ToString() + ", ";
                }

                // 對連結 Object, Hash 集合處理
                var myHashSet = redisClient.Hashes["myhash"];
                myHashSet.Add("key1", "value1");
                myHashSet.Add("key2", "value2");
                myHashSet.Add("key3", "value3");

                // Object 屬於 Dictionary, Object索引攔位取值 Dictionary[0].Key, Dictionary[0].Value
                var myHashEnum = myHashSet.GetEnumerator();
                string myHashName = string.Empty;
                while (myHashEnum.MoveNext())
                {
                    // Current is a KeyValuePair, whose ToString gives text like "[key1, value1]".
                    myHashName = myHashName + myHashEnum.Current.ToString() + ", ";
                }


                // 對連結 Object, SortedSets (插入排序) 集合處理 
                var mySortedSet = redisClient.SortedSets["mysortedset1"];
                // 可以對 Value 去排序
                mySortedSet.Add("hello");
                mySortedSet.Add("mello");
                mySortedSet.Add("aello");
                mySortedSet.Add("aello12121");
                redisClient.Add<IRedisSortedSet>("myself1", mySortedSet);
                // GetValue returns the stored text, so through dynamic, index 0 below is the first
                // character of that string.
                dynamic savedSortedSet = redisClient.GetValue("myself1");
                var firstValue = savedSortedSet[0];
                redisClient.Remove("myself1");
            }
        }

    }
}
