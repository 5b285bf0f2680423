// Part of the replacement memcached client (see MemcachedClient): the server list and its connections.
using System;
using System.Collections.Generic;
using System.Text;

namespace Memcached.ClientLibrary
{
    /// <summary>
    /// The process-wide pool: the servers, which server a key goes to, and idle connections.
    /// </summary>
    public class SockIOPool
    {
        private static readonly SockIOPool _instance = new SockIOPool();
        private readonly object _locker = new object();
        private string[] _servers = new string[0];
        private string[] _active = new string[0];
        private Dictionary<string, Stack<SockIO>> _idle = new Dictionary<string, Stack<SockIO>>();

        public static SockIOPool GetInstance()
        {
            return _instance;
        }

        public int InitConnections { get; set; }
        public int MinConnections { get; set; }
        public int MaxConnections { get; set; }
        public int SocketConnectTimeout { get; set; }
        public int SocketTimeout { get; set; }
        public long MaintenanceSleep { get; set; }
        public bool Failover { get; set; }
        public bool Nagle { get; set; }

        public void SetServers(string[] servers)
        {
            _servers = (string[])servers.Clone();
        }

        /// <summary>
        /// Takes the servers last set into use and closes the connections to the old ones.
        /// </summary>
        public void Initialize()
        {
            lock (_locker)
            {
                foreach (Stack<SockIO> idle in _idle.Values)
                    foreach (SockIO one in idle)
                        one.Dispose();
                _idle = new Dictionary<string, Stack<SockIO>>();
                _active = _servers;
            }
        }

        internal string[] Servers
        {
            get { return _active; }
        }

        /// <summary>
        /// A connection to the server that the hash picks, or, with Failover, to the next one
        /// that answers.
        /// </summary>
        internal SockIO GetConnection(string key, int? hash)
        {
            string[] servers = _active;
            if (servers.Length == 0)
                throw new InvalidOperationException("SockIOPool has no servers; call Initialize first");
            uint start = (uint)(hash ?? keyHash(key)) % (uint)servers.Length;
            for (int i = 0; ; i++)
            {
                try
                {
                    return GetConnection(servers[(start + i) % servers.Length]);
                }
                catch (Exception)
                {
                    if (!Failover || i == servers.Length - 1)
                        throw;
                }
            }
        }

        internal SockIO GetConnection(string server)
        {
            lock (_locker)
            {
                Stack<SockIO> idle;
                if (_idle.TryGetValue(server, out idle) && idle.Count > 0)
                    return idle.Pop();
            }
            return new SockIO(server, SocketConnectTimeout, SocketTimeout, Nagle);
        }

        /// <summary>
        /// Keeps a connection that ended a command cleanly for the next one.
        /// </summary>
        internal void Release(SockIO sock)
        {
            lock (_locker)
            {
                Stack<SockIO> idle;
                if (Array.IndexOf(_active, sock.Server) < 0)
                {
                    sock.Dispose();
                    return;
                }
                if (!_idle.TryGetValue(sock.Server, out idle))
                    _idle[sock.Server] = idle = new Stack<SockIO>();
                if (idle.Count < MaxConnections)
                    idle.Push(sock);
                else
                    sock.Dispose();
            }
        }

        /// <summary>
        /// FNV-1a over the key's UTF-8 bytes, so every process maps a key to the same server.
        /// </summary>
        private static int keyHash(string key)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(key))
                hash = (hash ^ b) * 16777619;
            return (int)hash;
        }
    }
}
