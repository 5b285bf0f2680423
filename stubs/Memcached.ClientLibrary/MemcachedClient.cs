// Replacement for the memcached client library that NuGet does not serve: the members TelreNo
// calls, speaking memcached's text protocol over the connections of SockIOPool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Memcached.ClientLibrary
{
    /// <summary>
    /// Stores, reads and counts through the servers of SockIOPool.GetInstance(). Values are
    /// serialized with BinaryFormatter (flag 1); counters are stored as decimal text (flag 0).
    /// A network failure gives false, null or -1.
    /// </summary>
    public class MemcachedClient
    {
        private const int _SERIALIZED = 1;
        private readonly SockIOPool _pool = SockIOPool.GetInstance();

        /// <summary>
        /// The flag is only stored in this stub and values are never compressed, unlike the
        /// library, which compresses values above its threshold when the flag is set.
        /// </summary>
        public bool EnableCompression { get; set; }

        public bool Add(string key, object value) { return store("add", key, value, null, null); }
        public bool Add(string key, object value, int hash) { return store("add", key, value, null, hash); }
        public bool Add(string key, object value, DateTime expiry) { return store("add", key, value, expiry, null); }
        public bool Add(string key, object value, DateTime expiry, int hash) { return store("add", key, value, expiry, hash); }

        public bool Set(string key, object value) { return store("set", key, value, null, null); }
        public bool Set(string key, object value, int hash) { return store("set", key, value, null, hash); }
        public bool Set(string key, object value, DateTime expiry) { return store("set", key, value, expiry, null); }
        public bool Set(string key, object value, DateTime expiry, int hash) { return store("set", key, value, expiry, hash); }

        public bool Replace(string key, object value) { return store("replace", key, value, null, null); }
        public bool Replace(string key, object value, int hash) { return store("replace", key, value, null, hash); }
        public bool Replace(string key, object value, DateTime expiry) { return store("replace", key, value, expiry, null); }
        public bool Replace(string key, object value, DateTime expiry, int hash) { return store("replace", key, value, expiry, hash); }

        public bool StoreCounter(string key, long value) { return storeCounter(key, value, null); }
        public bool StoreCounter(string key, long value, int hash) { return storeCounter(key, value, hash); }

        private bool storeCounter(string key, long value, int? hash)
        {
            byte[] data = Encoding.ASCII.GetBytes(value.ToString());
            return command(key, hash, string.Format("set {0} 0 0 {1}", key, data.Length), data) == "STORED";
        }

        public object Get(string key) { return getMultiple(new[] { key }, null)[0]; }
        public object Get(string key, int hash) { return getMultiple(new[] { key }, new[] { hash })[0]; }

        public object[] GetMultipleArray(string[] keys) { return getMultiple(keys, null); }
        public object[] GetMultipleArray(string[] keys, int[] hashes) { return getMultiple(keys, hashes); }

        public Hashtable GetMultiple(string[] keys) { return GetMultiple(keys, null); }

        /// <summary>
        /// The values found, keyed by the keys given.
        /// </summary>
        public Hashtable GetMultiple(string[] keys, int[] hashes)
        {
            object[] values = getMultiple(keys, hashes);
            Hashtable found = new Hashtable();
            for (int i = 0; i < keys.Length; i++)
                if (values[i] != null)
                    found[keys[i]] = values[i];
            return found;
        }

        /// <summary>
        /// -1 when the counter is missing or not a number.
        /// </summary>
        public long GetCounter(string key) { return toCounter(Get(key)); }
        public long GetCounter(string key, int hash) { return toCounter(Get(key, hash)); }

        public long Increment(string key, long value) { return count("incr", key, value, null); }
        public long Increment(string key, long value, int hash) { return count("incr", key, value, hash); }
        public long Decrement(string key, long value) { return count("decr", key, value, null); }
        public long Decrement(string key, long value, int hash) { return count("decr", key, value, hash); }

        public bool Delete(string key) { return delete(key, null, null); }
        public bool Delete(string key, DateTime expiry) { return delete(key, null, expiry); }
        public bool Delete(string key, int hash, DateTime expiry) { return delete(key, hash, expiry); }

        public bool KeyExists(string key)
        {
            return Get(key) != null;
        }

        /// <summary>
        /// Empties every server; true when each of them answered OK.
        /// </summary>
        public bool FlushAll()
        {
            bool ok = true;
            foreach (string server in _pool.Servers)
                ok &= onServer(server, sock => { sock.Send("flush_all", null); return sock.ReadLine(); }) == "OK";
            return ok;
        }

        /// <summary>
        /// Server to a Hashtable of its statistics; null for a server that did not answer.
        /// </summary>
        public Hashtable Stats()
        {
            Hashtable stats = new Hashtable();
            foreach (string server in _pool.Servers)
            {
                stats[server] = onServer(server, sock =>
                {
                    sock.Send("stats", null);
                    Hashtable one = new Hashtable();
                    string line;
                    while ((line = sock.ReadLine()) != "END")
                    {
                        string[] parts = line.Split(new[] { ' ' }, 3);
                        if (parts.Length < 3 || parts[0] != "STAT")
                            throw new IOException(line);
                        one[parts[1]] = parts[2];
                    }
                    return one;
                });
            }
            return stats;
        }

        private bool store(string cmd, string key, object value, DateTime? expiry, int? hash)
        {
            if (value == null)
                return false;
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value);
                data = ms.ToArray();
            }
            return command(key, hash, string.Format("{0} {1} {2} {3} {4}", cmd, key, _SERIALIZED, expiryTime(expiry), data.Length), data) == "STORED";
        }

        private long count(string cmd, string key, long value, int? hash)
        {
            long result;
            string reply = command(key, hash, string.Format("{0} {1} {2}", cmd, key, value), null);
            return long.TryParse(reply, out result) ? result : -1;
        }

        /// <summary>
        /// Without a time, or with one already past, the entry goes at once; otherwise it is set
        /// to expire at that time.
        /// </summary>
        private bool delete(string key, int? hash, DateTime? at)
        {
            if (at == null || at.Value <= DateTime.Now)
                return command(key, hash, "delete " + key, null) == "DELETED";
            return command(key, hash, string.Format("touch {0} {1}", key, expiryTime(at)), null) == "TOUCHED";
        }

        private static long toCounter(object value)
        {
            long counter;
            return value != null && long.TryParse(value.ToString().Trim(), out counter) ? counter : -1;
        }

        /// <summary>
        /// memcached's exptime for an absolute time: seconds from now up to 30 days, a Unix time
        /// beyond, -1 for a time already past, 0 for none.
        /// </summary>
        private static long expiryTime(DateTime? expiry)
        {
            if (expiry == null)
                return 0;
            double seconds = (expiry.Value - DateTime.Now).TotalSeconds;
            if (seconds <= 0)
                return -1;
            if (seconds <= 30 * 24 * 3600)
                return (long)Math.Ceiling(seconds);
            return (long)(expiry.Value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Values in the order of the keys, null for a miss; one get a server.
        /// </summary>
        private object[] getMultiple(string[] keys, int[] hashes)
        {
            object[] values = new object[keys.Length];
            var byServer = new Dictionary<string, List<int>>();
            for (int i = 0; i < keys.Length; i++)
            {
                SockIO sock;
                try
                {
                    sock = _pool.GetConnection(keys[i], hashes == null ? (int?)null : hashes[i]);
                }
                catch (Exception)
                {
                    continue;
                }
                _pool.Release(sock);
                if (!byServer.ContainsKey(sock.Server))
                    byServer[sock.Server] = new List<int>();
                byServer[sock.Server].Add(i);
            }
            foreach (var server in byServer)
            {
                var found = onServer(server.Key, sock =>
                {
                    var read = new Dictionary<string, object>();
                    sock.Send("get " + string.Join(" ", server.Value.ConvertAll(i => keys[i])), null);
                    string line;
                    while ((line = sock.ReadLine()) != "END")
                    {
                        string[] parts = line.Split(' ');
                        if (parts.Length != 4 || parts[0] != "VALUE")
                            throw new IOException(line);
                        byte[] data = sock.ReadBlock(int.Parse(parts[3]));
                        read[parts[1]] = parts[2] == _SERIALIZED.ToString() ? new BinaryFormatter().Deserialize(new MemoryStream(data)) : Encoding.UTF8.GetString(data);
                    }
                    return read;
                });
                if (found != null)
                    foreach (int i in server.Value)
                        if (found.ContainsKey(keys[i]))
                            values[i] = found[keys[i]];
            }
            return values;
        }

        /// <summary>
        /// Sends one command to the key's server and answers its one-line reply, or null.
        /// </summary>
        private string command(string key, int? hash, string line, byte[] data)
        {
            SockIO sock;
            try
            {
                sock = _pool.GetConnection(key, hash);
            }
            catch (Exception)
            {
                return null;
            }
            return run(sock, s => { s.Send(line, data); return s.ReadLine(); });
        }

        private T onServer<T>(string server, Func<SockIO, T> talk) where T : class
        {
            SockIO sock;
            try
            {
                sock = _pool.GetConnection(server);
            }
            catch (Exception)
            {
                return null;
            }
            return run(sock, talk);
        }

        /// <summary>
        /// Runs one exchange; the connection goes back to the pool only when it ended cleanly.
        /// </summary>
        private T run<T>(SockIO sock, Func<SockIO, T> talk) where T : class
        {
            try
            {
                T result = talk(sock);
                _pool.Release(sock);
                return result;
            }
            catch (Exception)
            {
                sock.Dispose();
                return null;
            }
        }
    }
}
