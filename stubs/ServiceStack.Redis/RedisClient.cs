// Stand-in for ServiceStack.Redis, which is not to be had: only the members Sylavio.OTO.RedisData calls,
// written from its callers and handing on to StackExchange.Redis. One shared connection to the first
// read-write host serves every client; Dispose gives nothing back. Add<T> stores only when the key is
// absent (SETNX); strings are stored as they are, other values as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace ServiceStack.Redis
{
    public class RedisClientManagerConfig
    {
        public bool AutoStart { get; set; }
        public int MaxReadPoolSize { get; set; }
        public int MaxWritePoolSize { get; set; }
    }

    public class PooledRedisClientManager
    {
        private readonly Lazy<ConnectionMultiplexer> connection;

        /// <summary>
        /// Only the first read-write host is used, and readOnlyHosts and config are ignored.
        /// ServiceStack's manager instead keeps pools of clients sized by MaxReadPoolSize and
        /// MaxWritePoolSize and serves its read-only clients from the read-only hosts.
        /// </summary>
        public PooledRedisClientManager(List<string> readWriteHosts, List<string> readOnlyHosts, RedisClientManagerConfig config)
        {
            string host = readWriteHosts[0];
            connection = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(host + ",abortConnect=false"));
        }

        public IRedisClient GetClient()
        {
            return new RedisClient(connection.Value);
        }
    }

    public interface IHasNamed<T>
    {
        T this[string name] { get; }
    }

    public interface IRedisClient : IDisposable
    {
        bool Add<T>(string key, T value);
        T Get<T>(string key);
        string GetValue(string key);
        bool ContainsKey(string key);
        List<string> GetAllKeys();
        bool Remove(string key);
        IHasNamed<IRedisSet> Sets { get; }
        IHasNamed<IRedisHash> Hashes { get; }
        IHasNamed<IRedisSortedSet> SortedSets { get; }
    }

    public interface IRedisSet : IEnumerable<string>
    {
        void Add(string item);
    }

    public interface IRedisSortedSet : IEnumerable<string>
    {
        void Add(string item);
    }

    public interface IRedisHash : IEnumerable<KeyValuePair<string, string>>
    {
        void Add(string key, string value);
    }

    class Named<T> : IHasNamed<T>
    {
        private readonly Func<string, T> create;
        public Named(Func<string, T> create) { this.create = create; }
        public T this[string name] { get { return create(name); } }
    }

    class RedisClient : IRedisClient
    {
        private readonly ConnectionMultiplexer connection;
        private readonly IDatabase db;

        public RedisClient(ConnectionMultiplexer connection)
        {
            this.connection = connection;
            db = connection.GetDatabase();
        }

        public bool Add<T>(string key, T value)
        {
            string text = value as string ?? JsonConvert.SerializeObject(value);
            return db.StringSet(key, text, null, When.NotExists);
        }

        public T Get<T>(string key)
        {
            string text = GetValue(key);
            if (text == null) return default(T);
            if (typeof(T) == typeof(string)) return (T)(object)text;
            return JsonConvert.DeserializeObject<T>(text);
        }

        public string GetValue(string key)
        {
            return db.StringGet(key);
        }

        public bool ContainsKey(string key)
        {
            return db.KeyExists(key);
        }

        public List<string> GetAllKeys()
        {
            IServer server = connection.GetServer(connection.GetEndPoints()[0]);
            return server.Keys(db.Database, "*").Select(k => (string)k).ToList();
        }

        public bool Remove(string key)
        {
            return db.KeyDelete(key);
        }

        public IHasNamed<IRedisSet> Sets { get { return new Named<IRedisSet>(name => new RedisSet(db, name)); } }
        public IHasNamed<IRedisHash> Hashes { get { return new Named<IRedisHash>(name => new RedisHash(db, name)); } }
        public IHasNamed<IRedisSortedSet> SortedSets { get { return new Named<IRedisSortedSet>(name => new RedisSortedSet(db, name)); } }

        public void Dispose() { }
    }

    class RedisSet : IRedisSet
    {
        private readonly IDatabase db;
        private readonly string name;
        public RedisSet(IDatabase db, string name) { this.db = db; this.name = name; }

        public void Add(string item) { db.SetAdd(name, item); }

        public IEnumerator<string> GetEnumerator()
        {
            return ((IEnumerable<string>)db.SetMembers(name).Select(v => (string)v).ToList()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Members all get score 0, so Redis keeps them in value order.</summary>
    class RedisSortedSet : IRedisSortedSet
    {
        private readonly IDatabase db;
        private readonly string name;
        public RedisSortedSet(IDatabase db, string name) { this.db = db; this.name = name; }

        public void Add(string item) { db.SortedSetAdd(name, item, 0); }

        public IEnumerator<string> GetEnumerator()
        {
            return ((IEnumerable<string>)db.SortedSetRangeByRank(name).Select(v => (string)v).ToList()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    class RedisHash : IRedisHash
    {
        private readonly IDatabase db;
        private readonly string name;
        public RedisHash(IDatabase db, string name) { this.db = db; this.name = name; }

        public void Add(string key, string value) { db.HashSet(name, key, value); }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, string>>)db.HashGetAll(name)
                .Select(e => new KeyValuePair<string, string>(e.Name, e.Value)).ToList()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
