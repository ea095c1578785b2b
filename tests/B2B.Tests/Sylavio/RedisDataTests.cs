/*
 * Exercises RedisData's read and write helpers against a live Redis server. Every test except the
 * last uses a fresh random key, so runs never meet each other's data. Writes return true only when
 * the key did not already hold a value, and only the isRemove flag lets a typed value be replaced.
 * The last test runs the sample-data writer and inspects its fixed keys with a separate pooled
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Redis;
using Sylavio.OTO;
using Xunit;

namespace B2B.Tests.Sylavio
{
    /// <summary>RedisData against the redis-server on 127.0.0.1:6379 (scripts/redis.sh).</summary>
    public class RedisDataTests
    {
        /// <summary>
        /// The prefix plus a GUID keeps each key unique to its test run.
        /// </summary>
        static string NewKey() { return "b2btest:" + Guid.NewGuid().ToString("N"); }

        [Fact]
        public void String_WrittenOnce_NotOverwritten()
        {
            string key = NewKey();
            Assert.True(RedisData.WriteRedisData(key, "first"));
            // A second write to an existing key is refused and leaves the first value in place.
            Assert.False(RedisData.WriteRedisData(key, "second"));
            Assert.Equal("first", RedisData.ReadRedisData<string>(key));
        }

        [Fact]
        public void SetAndList_ReadBack()
        {
            string setKey = NewKey(), listKey = NewKey();
            Assert.True(RedisData.WriteRedisData(setKey, new HashSet<string> { "b", "a" }));
            Assert.True(RedisData.WriteRedisData(listKey, new List<string> { "x", "y", "x" }));
            Assert.False(RedisData.WriteRedisData(setKey, new HashSet<string> { "c" }));
            Assert.False(RedisData.WriteRedisData(listKey, new List<string> { "z" }));
            // A set keeps no order, so it is sorted before comparing; the list keeps both its
            // order and its duplicate.
            Assert.Equal(new[] { "a", "b" }, RedisData.ReadRedisData<HashSet<string>>(setKey).OrderBy(s => s));
            Assert.Equal(new[] { "x", "y", "x" }, RedisData.ReadRedisData<List<string>>(listKey));
        }

        [Fact]
        public void TypedValue_ReplacedOnlyWithIsRemove()
        {
            string key = NewKey();
            Assert.True(RedisData.WriteRedisData(key, new Dictionary<string, decimal> { { "qty", 1 } }, false));
            Assert.False(RedisData.WriteRedisData(key, new Dictionary<string, decimal> { { "qty", 2 } }, false));
            Assert.Equal(1, RedisData.ReadRedisData<Dictionary<string, decimal>>(key)["qty"]);
            // With isRemove true the old value is replaced, here 1 by 3.5.
            Assert.True(RedisData.WriteRedisData(key, new Dictionary<string, decimal> { { "qty", 3.5m } }, true));
            Assert.Equal(3.5m, RedisData.ReadRedisData<Dictionary<string, decimal>>(key)["qty"]);
        }

        [Fact]
        public void MissingKey_GivesDefault()
        {
            string key = NewKey();
            // The static read gives the type's default, null or 0; the instance overload gives the
            // fallback passed in.
            Assert.Null(RedisData.ReadRedisData<List<string>>(key));
            Assert.Equal(0, RedisData.ReadRedisData<int>(key));
            Assert.Equal("none", new RedisData().ReadRedisData(key, "none"));
            Assert.Equal(7, new RedisData().ReadRedisData(key, 7));
        }

        [Fact]
        public void WriteSampleData_WritesSampleStructures()
        {
            new RedisData().WriteSampleData();
            Assert.Equal("Hello world,", RedisData.ReadRedisData<string>("p2"));
            // A client of its own reads the structures that RedisData has no reader for.
            using (IRedisClient client = new PooledRedisClientManager(new List<string> { "127.0.0.1:6379" },
                new List<string>(), new RedisClientManagerConfig()).GetClient())
            {
                Assert.Equal(new[] { "bill", "bob", "jeremey" }, client.Sets["Set"].OrderBy(s => s));
                Assert.Equal(new[] { "bill", "jeb", "kermin" }, client.Sets["OtherSet"].OrderBy(s => s));
                Assert.Equal("[key2, value2]", client.Hashes["myhash"].OrderBy(e => e.Key).ElementAt(1).ToString());
                Assert.Equal(new[] { "aello", "aello12121", "hello", "mello" }, client.SortedSets["mysortedset1"]);
                // After the sample writer runs, myself1 must hold no value.
                Assert.Null(client.GetValue("myself1"));
            }
        }
    }
}
