using System;
using System.Collections.Generic;
using System.Linq;
using Memcached.ClientLibrary;
using System.Collections;
using System.Text.RegularExpressions;
using TelreNo.Exceptions;

namespace TelreNo
{
    /// <summary>
    /// Memcached客户端静态工具类
    /// </summary>
    public class Memcached
    {
        private const string _CKEY_SERVERS = "memc-servers";
        /// <summary>
        /// Every overload without a range uses this scope. Those keys get the "SystemName$" prefix,
        /// so a "system" config entry must exist.
        /// </summary>
        private const DataConfine _DEFAULTRANGE = DataConfine.BalanceSystem;

        /// <summary>
        /// init runs again after each server-list change, so this flag keeps onSourceChanged from
        /// being subscribed more than once.
        /// </summary>
        private static bool _bindedSource = false;

        //默认的锁定原始内建对象，用于双检锁定控制再次对内建缓存服务器对象_mc的初始化。
        private static object _locker;
        //默认的内建缓存服务器链接池锁定控制
        private static MemcachedClient _mc;

        /// <summary>
        /// Any exception thrown by init escapes this static constructor. The type then fails with
        /// TypeInitializationException on every later use in the AppDomain and never retries.
        /// </summary>
        static Memcached()
        {
            _locker = new object();
            _mc = null;
            init();
        }

        /// <summary>
        /// 初始化连接池及memcached静态工具，配置文件中作为连接源
        /// </summary>
        private static void init()
        {
            // Set only when the list came from Source. It decides below whether later changes are
            // watched.
            bool loadFromSource = false;
            string[] serverlist=null;
            // The local config wins. Source is asked only when "memc-servers" is absent or empty
            // there.
            string serverline = globalConfig.GetProperty(_CKEY_SERVERS);
            if (string.IsNullOrEmpty(serverline))
            {
                //尝试从源头载入
                try
                {
                    serverline = Source.GetItem(_CKEY_SERVERS);
                    loadFromSource = true;
                }
                catch (Exception e)
                {
                    string msg = "无法设置Memcached服务器。未设置本地Memcached服务器列表，且未设置配置管理中心源。请请在<appSettings>节点下名为“telreno”的节中配置“memc-servers”或者配置“source”。\r\n" + e.Message;
                    Logger.Error(msg);
                    throw new Exception(msg);
                }
            }
            //验证服务器列表
            if (string.IsNullOrEmpty(serverline))
            {
                string msg = "无法设置Memcached服务器，所提供的memcached服务器列表为空";
                Logger.Error(msg);
                throw new Exception(msg);
            }
            // Entries are not trimmed. "h1:11211, h2:11211" fails the check below because of the
            // space before h2.
            serverlist = serverline.Split(',');
            foreach (string one in serverlist)
            {
                // Each entry must be host:port, where the host has no whitespace or colon and the
                // port is digits only. "h1:11211" passes; "h1" or "h1:abc" aborts init with an
                // exception.
                if (!Regex.IsMatch(one, @"^[^\s:]+?:\d+$", RegexOptions.Singleline|RegexOptions.IgnoreCase))
                {
                    // The message shows the whole configured line, not just the entry that failed.
                    string msg = string.Format("服务器地址{0}不是有效的Memcached服务器地址", serverline);
                    Logger.Error(msg);
                    throw new Exception(msg);
                }
            }
            // The pool is fetched from SockIOPool on every init rather than kept in a field, so a
            // rebuild reconfigures it again with the new server list.
            SockIOPool pool = SockIOPool.GetInstance();
            pool.SetServers(serverlist);
            pool.InitConnections = 10;
            pool.MinConnections = 30;
            pool.MaxConnections = 500;
            // Connect attempts give up after 5000 ms, that is 5 s.
            pool.SocketConnectTimeout = 5000;
            //一分钟后pool=>socket回收进入连接池的socket，使新的http请求重新获取socket
            pool.SocketTimeout = 1000 * 60;
            pool.MaintenanceSleep = 30;
            // With failover on, the client may use another listed server when the one a key maps
            // to cannot be reached.
            pool.Failover = true;
            // Nagle off, so small requests are sent at once instead of being held for batching.
            pool.Nagle = false;
            // All pool settings are assigned before Initialize; the client is created only after
            // the pool is initialised.
            pool.Initialize();
            _mc = new MemcachedClient();
            // Values are sent uncompressed.
            _mc.EnableCompression = false;
            // Subscribes only for a list loaded from Source. A locally configured list is never
            // reloaded while the process runs.
            if (loadFromSource && !_bindedSource)
            {
                Source.SourceItemChanged += new Source.SourceItemChangedHandler(onSourceChanged);
                _bindedSource = true;
            }
            Logger.Info(string.Format("初始化Memcached,服务器:{0}",serverline));
        }


        /// <summary>
        /// 全局唯一的memcached客户端<see cref="MemcachedClient"/>
        /// </summary>
        public static MemcachedClient Instance
        {
            // After onSourceChanged clears _mc, the next access rebuilds the client here.
            get
            {
                // Read once, so a client cleared by onSourceChanged after the check is not
                // returned as null.
                MemcachedClient mc = _mc;
                //双检锁定线程安全的单件模式
                if (null == mc)
                {
                    lock (_locker)
                    {
                        // Checked again inside the lock so callers that waited on it do not run
                        // init a second time.
                        if (null == _mc)
                            init();
                        mc = _mc;
                    }
                }
                return mc;
            }
        }

        private static void onSourceChanged(object sender, Source.SourceItemChangedEventArgs e)
        {
            // Only the server-list item matters; changes to other source items are ignored.
            if (e.Key == _CKEY_SERVERS)
            {
                lock (_locker)
                {
                    // Only clears the client. The rebuild is deferred to the next Instance access,
                    // so the handler itself opens no connections.
                    _mc = null;
                    Logger.Info(string.Format("Memcached服务器列表发生变化，重设Memcached。原服务器列表：{0}，当前服务器列表：{1}", e.OrgValue, e.NewValue));
                }
            }
        }


        /// <summary>
        /// Builds the key that is actually stored, with "$" as separator. For system "shop" and key
        /// "u1": Global gives "u1", BalanceSystem gives "shop$u1", and ProcessOnly gives
        /// "&lt;MachineMark&gt;$shop$&lt;pid&gt;$u1". Any other range value yields null.
        /// </summary>
        private static string getFullKey(DataConfine range, string key)
        {
            switch (range)
            {
                case DataConfine.Global:
                    return key;
                case DataConfine.BalanceSystem:
                    return string.Format("{0}${1}", globalConfig.SystemName, key);
                case DataConfine.ProcessOnly:
                    // Machine mark and process id are part of the key. Another process, or the
                    // same program after a restart, never reads these entries.
                    return string.Format("{0}${1}${2}${3}", globalConfig.MachineMark, globalConfig.SystemName, globalConfig.ProcessID,key);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The result has the same length and order as keys. A null keys array throws.
        /// </summary>
        private static string[] getFullKeys(DataConfine range, string[] keys)
        {
            string[] nkeys = new string[keys.Length];
            for (int i = 0; i < nkeys.Length; i++)
            {
                nkeys[i] = getFullKey(range, keys[i]);
            }
            return nkeys;
        }

        /// <summary>
        /// Only the runtime type's serializable flag is checked, not the objects it references. A
        /// null value passes without error.
        /// </summary>
        private static void checkSerializable(object obj)
        {
            if (obj == null)
            {
                return;
            }
            Type t = obj.GetType();
            if (!t.IsSerializable)
                throw new UnSerializableExcepiton(t);
        }

        /// <summary>
        /// 添加一个数据;对于不可序列化的对象引发异常
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(DataConfine range, string key, object value)
        {
            // A null value is rejected locally with false and never reaches the server.
            if (value == null)
                return false;
            checkSerializable(value);
            // Add stores only when the key is absent on the server; an existing key makes it
            // return false.
            return Instance.Add(getFullKey(range, key), value);
        }
        /// <summary>
        /// 添加一个数据；使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(string key, object value)
        {
            return Add(_DEFAULTRANGE, key, value);
        }

        /// <summary>
        /// 添加一个数据使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(DataConfine range, string key, object value, int hash)
        {
            if (value == null)
                return false;
            checkSerializable(value);
            // hash chooses the server instead of the key's own hash. The same hash must be passed
            // to Get, Delete or Replace to reach this entry.
            return Instance.Add(getFullKey(range, key), value, hash);
        }
        /// <summary>
        /// 添加一个数据使用指定哈希表，使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(string key, object value, int hash)
        {
            return Add(_DEFAULTRANGE, key, value, hash);
        }

        /// <summary>
        /// 添加一个指定过期时间的数据
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(DataConfine range, string key, object value, TimeSpan expiry)
        {
            if (value == null)
                return false;
            checkSerializable(value);
            // A relative expiry becomes an absolute local time. 10 minutes requested at 12:00
            // expires at 12:10.
            return Instance.Add(getFullKey(range, key), value, DateTime.Now.Add(expiry));
        }
        /// <summary>
        /// 添加一个指定过期时间的数据，使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(string key, object value, TimeSpan expiry)
        {
            return Add(_DEFAULTRANGE, key, value, expiry);
        }

        /// <summary>
        /// 添加一个指定过期时间的数据使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(DataConfine range, string key, object value, int hash, TimeSpan expiry)
        {
            if (value == null)
                return false;
            checkSerializable(value);
            // The client takes expiry before hash, which is the reverse of this method's parameter
            // order.
            return Instance.Add(getFullKey(range, key), value, DateTime.Now.Add(expiry), hash);
        }
        /// <summary>
        /// 添加一个指定过期时间的数据使用指定哈希表，使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(string key, object value, int hash, TimeSpan expiry)
        {
            return Add(_DEFAULTRANGE, key, value, hash, expiry);
        }

        /// <summary>
        /// 添加一个指定过期时间点的数据
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(DataConfine range, string key, object value, DateTime expiry)
        {
            if (value == null)
                return false;
            return Instance.Add(getFullKey(range, key), value, expiry);
        }
        /// <summary>
        /// 添加一个指定过期时间点的数据，使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(string key, object value, DateTime expiry)
        {
            return Add(_DEFAULTRANGE, key, value, expiry);
        }

        /// <summary>
        /// 添加一个指定过期时间点的数据使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(DataConfine range, string key, object value, int hash, DateTime expiry)
        {
            if (value == null)
                return false;
            return Instance.Add(getFullKey(range, key), value, expiry, hash);
        }
        /// <summary>
        /// 添加一个指定过期时间点的数据使用指定哈希表，使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否添加成功</returns>
        public static bool Add(string key, object value, int hash, DateTime expiry)
        {
            return Add(_DEFAULTRANGE, key, value, hash, expiry);
        }



        /// <summary>
        /// 设置一个数据;不存在时创建
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(DataConfine range, string key, object value)
        {
            checkSerializable(value);
            // Set overwrites an existing value or creates a new one.
            return Instance.Set(getFullKey(range, key), value);
        }
        /// <summary>
        /// 设置一个数据;不存在时创建;使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(string key, object value)
        {
            return Set(_DEFAULTRANGE, key, value);
        }

        /// <summary>
        /// 设置一个数据;不存在时创建;使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(DataConfine range, string key, object value, int hash)
        {
            checkSerializable(value);
            return Instance.Set(getFullKey(range, key), value, hash);
        }
        /// <summary>
        /// 设置一个数据;不存在时创建;使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(string key, object value, int hash)
        {
            return Set(_DEFAULTRANGE, key, value, hash);
        }

        /// <summary>
        /// 设置一个指定期限的数据；不存在时创建
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(DataConfine range, string key, object value, TimeSpan expiry)
        {
            checkSerializable(value);
            return Instance.Set(getFullKey(range, key), value, DateTime.Now.Add(expiry));
        }
        /// <summary>
        /// 设置一个指定期限的数据；不存在时创建，使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(string key, object value, TimeSpan expiry)
        {
            return Set(_DEFAULTRANGE, key, value, expiry);
        }

        /// <summary>
        /// 设置一个指定期限的数据；不存在时创建，使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(DataConfine range, string key, object value, int hash, TimeSpan expiry)
        {
            checkSerializable(value);
            return Instance.Set(getFullKey(range, key), value, DateTime.Now.Add(expiry), hash);
        }
        /// <summary>
        /// 设置一个指定期限的数据；不存在时创建，使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(string key, object value, int hash, TimeSpan expiry)
        {
            return Set(_DEFAULTRANGE, key, value, hash, expiry);
        }

        /// <summary>
        /// 设置一个指定过期点的数据；不存在时创建
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(DataConfine range, string key, object value, DateTime expiry)
        {
            return Instance.Set(getFullKey(range, key), value, expiry);
        }
        /// <summary>
        /// 设置一个指定过期点的数据；不存在时创建，使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(string key, object value, DateTime expiry)
        {
            return Set(_DEFAULTRANGE, key, value, expiry);
        }

        /// <summary>
        /// 设置一个指定过期点的数据；不存在时创建，使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(DataConfine range, string key, object value, int hash, DateTime expiry)
        {
            return Instance.Set(getFullKey(range, key), value, expiry, hash);
        }
        /// <summary>
        /// 设置一个指定过期点的数据；不存在时创建，使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="value">存贮数据的Value</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>是否设置成功</returns>
        public static bool Set(string key, object value, int hash, DateTime expiry)
        {
            return Set(_DEFAULTRANGE, key, value, hash, expiry);
        }



        /// <summary>
        /// 获取一个指定Key的值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <returns>Key的对应值</returns>
        public static object Get(DataConfine range, string key)
        {
            return Instance.Get(getFullKey(range, key));
        }
        /// <summary>
        /// 获取一个指定Key的值；使用默认范围
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <returns>Key的对应值</returns>
        public static object Get(string key)
        {
            return Get(_DEFAULTRANGE, key);
        }

        /// <summary>
        /// 获取一个指定Key的值；使用指定的服务器Hash
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="hash">哈希值</param>
        /// <returns>Key的对应值</returns>
        public static object Get(DataConfine range, string key, int hash)
        {
            return Instance.Get(getFullKey(range, key), hash);
        }
        /// <summary>
        ///  获取一个指定Key的值；使用默认范围、指定的服务器Hash
        /// </summary>
        /// <param name="key">存贮数据的Key</param>
        /// <param name="hash">哈希值</param>
        /// <returns>Key的对应值</returns>
        public static object Get(string key, int hash)
        {
            return Get(_DEFAULTRANGE, key, hash);
        }

        /// <summary>
        /// 获取一组指定Key的值集合；批量获取
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="keys">存贮数据的Key</param>
        /// <returns>Key的对应值集合</returns>
        public static object[] Gets(DataConfine range, string[] keys)
        {
            return Instance.GetMultipleArray(getFullKeys(range, keys));
        }
        /// <summary>
        /// 获取一组指定Key的值集合；批量获取；使用默认范围
        /// </summary>
        /// <param name="keys">存贮数据的Key</param>
        /// <returns>Key的对应值集合</returns>
        public static object[] Gets(string[] keys)
        {
            return Gets(_DEFAULTRANGE, keys);
        }

        /// <summary>
        /// 获取一组指定Key的值集合；批量获取；使用指定的服务器Hash
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="keys">存贮数据的Key</param>
        /// <param name="hashs">哈希值</param>
        /// <returns>Key的对应值集合</returns>
        public static object[] Gets(DataConfine range, string[] keys, int[] hashs)
        {
            // hashs is paired with keys by position, so both arrays should have the same length.
            return Instance.GetMultipleArray(getFullKeys(range, keys), hashs);
        }
        /// <summary>
        /// 获取一组指定Key的值集合；批量获取；使用默认范围、指定的服务器Hash
        /// </summary>
        /// <param name="keys">存贮数据的Key</param>
        /// <param name="hashs">哈希值</param>
        /// <returns>Key的对应值集合</returns>
        public static object[] Gets(string[] keys, int[] hashs)
        {
            return Gets(_DEFAULTRANGE, keys, hashs);
        }

        /// <summary>
        /// 获取一组指定Key的值集合；批量获取
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="keys">存贮数据的Key</param>
        /// <returns>Key的对应值集合，为Hashtable形式</returns>
        public static Hashtable GetsHashtable(DataConfine range, string[] keys)
        {
            // The returned Hashtable is keyed by the full scoped keys, not by the caller's keys.
            // With the default range, "u1" comes back under "shop$u1".
            return Instance.GetMultiple(getFullKeys(range, keys));
        }
        /// <summary>
        /// 获取一组指定Key的值集合；批量获取；使用默认范围
        /// </summary>
        /// <param name="keys">存贮数据的Key</param>
        /// <returns>Key的对应值集合，为Hashtable形式</returns>
        public static Hashtable GetsHashtable(string[] keys)
        {
            return GetsHashtable(_DEFAULTRANGE, keys);
        }

        /// <summary>
        /// 获取一组指定Key的值集合；批量获取；使用指定的服务器Hash
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="keys">存贮数据的Key</param>
        /// <param name="hashs">哈希值</param>
        /// <returns>Key的对应值集合，为Hashtable形式</returns>
        public static Hashtable GetsHashtable(DataConfine range, string[] keys, int[] hashs)
        {
            return Instance.GetMultiple(getFullKeys(range, keys), hashs);
        }
        /// <summary>
        /// 获取一组指定Key的值集合；批量获取；使用默认范围、指定的服务器Hash
        /// </summary>
        /// <param name="keys">存贮数据的Key</param>
        /// <param name="hashs">哈希值</param>
        /// <returns>Key的对应值集合，为Hashtable形式</returns>
        public static Hashtable GetsHashtable(string[] keys, int[] hashs)
        {
            return GetsHashtable(_DEFAULTRANGE, keys, hashs);
        }



        /// <summary>
        /// 删除一个kay对应的值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <returns>操作是否成功</returns>
        public static bool Delete(DataConfine range, string key)
        {
            return Instance.Delete(getFullKey(range, key));
        }
        /// <summary>
        /// 删除一个kay对应的值；使用默认范围
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>操作是否成功</returns>
        public static bool Delete(string key)
        {
            return Delete(_DEFAULTRANGE, key);
        }

        /// <summary>
        /// 在指定时间点删除一个kay对应的值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="delay">删除操作执行时间点</param>
        /// <returns>操作是否成功</returns>
        public static bool Delete(DataConfine range, string key, DateTime delay)
        {
            // delay is an absolute point in time, not a duration.
            return Instance.Delete(getFullKey(range, key), delay);
        }
        /// <summary>
        /// 在指定时间点删除一个kay对应的值,使用默认范围
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="delay">删除操作执行时间点</param>
        /// <returns>操作是否成功</returns>
        public static bool Delete(string key, DateTime delay)
        {
            return Delete(_DEFAULTRANGE, key, delay);
        }

        /// <summary>
        /// 在指定的服务器上，在指定时间点删除一个kay对应的值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="delay">删除操作执行时间点</param>
        /// <param name="hash">哈希值</param>
        /// <returns>操作是否成功</returns>
        public static bool Delete(DataConfine range, string key, DateTime delay, int hash)
        {
            // The client takes hash before delay, which is the reverse of this method's parameter
            // order.
            return Instance.Delete(getFullKey(range, key), hash, delay);
        }
        /// <summary>
        /// 在指定的服务器上，在指定时间点删除一个kay对应的值,使用默认范围
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="delay">删除操作执行时间点</param>
        /// <param name="hash">哈希值</param>
        /// <returns>操作是否成功</returns>
        public static bool Delete(string key, DateTime delay, int hash)
        {
            return Delete(_DEFAULTRANGE, key, delay, hash);
        }



        /// <summary>
        /// 刷新缓存中的对象
        /// </summary>
        /// <returns>操作是否成功</returns>
        public static bool FlushAll()
        {
            // No range applies here. This clears every key on every server in the pool, including
            // entries written by other systems or processes.
            return Instance.FlushAll();
        }



        /// <summary>
        /// 替换一个指定Key的值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(DataConfine range, string key, object value)
        {
            checkSerializable(value);
            // Replace succeeds only when the key already exists on the server.
            return Instance.Replace(getFullKey(range, key), value);
        }
        /// <summary>
        ///  替换一个指定Key的值，使用默认范围
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(string key, object value)
        {
            return Replace(_DEFAULTRANGE, key, value);
        }

        /// <summary>
        /// 替换一个指定Key的值,使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(DataConfine range, string key, object value, int hash)
        {
            checkSerializable(value);
            return Instance.Replace(getFullKey(range, key), value, hash);
        }
        /// <summary>
        ///  替换一个指定Key的值,使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(string key, object value, int hash)
        {
            return Replace(_DEFAULTRANGE, key, value, hash);
        }

        /// <summary>
        /// 替换一个指定Key的值，设定显式的有效期
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(DataConfine range, string key, object value, TimeSpan expiry)
        {
            checkSerializable(value);
            return Instance.Replace(getFullKey(range, key), value, DateTime.Now.Add(expiry));
        }
        /// <summary>
        /// 替换一个指定Key的值，使用默认范围，设定显式的有效期
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(string key, object value, TimeSpan expiry)
        {
            return Replace(_DEFAULTRANGE, key, value, expiry);
        }

        /// <summary>
        /// 替换一个指定Key的值，使用指定哈希表，设定显式的有效期
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(DataConfine range, string key, object value, int hash, TimeSpan expiry)
        {
            checkSerializable(value);
            return Instance.Replace(getFullKey(range, key), value, DateTime.Now.Add(expiry), hash);
        }
        /// <summary>
        /// 替换一个指定Key的值，使用默认范围，使用指定哈希表，设定显式的有效期
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间(从调用时刻算起)</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(string key, object value, int hash, TimeSpan expiry)
        {
            return Replace(_DEFAULTRANGE, key, value, hash, expiry);
        }

        /// <summary>
        /// 替换一个指定Key的值，设定显式的过期点
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(DataConfine range, string key, object value, DateTime expiry)
        {
            return Instance.Replace(getFullKey(range, key), value, expiry);
        }
        /// <summary>
        /// 替换一个指定Key的值，使用默认范围，设定显式的过期点
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(string key, object value, DateTime expiry)
        {
            return Replace(_DEFAULTRANGE, key, value, expiry);
        }

        /// <summary>
        /// 替换一个指定Key的值，使用指定哈希表，设定显式的过期点
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(DataConfine range, string key, object value, int hash, DateTime expiry)
        {
            return Instance.Replace(getFullKey(range, key), value, expiry, hash);
        }
        /// <summary>
        /// 替换一个指定Key的值，使用默认范围，使用指定哈希表，设定显式的过期点
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">值</param>
        /// <param name="hash">哈希值</param>
        /// <param name="expiry">过期时间点</param>
        /// <returns>操作是否成功</returns>
        public static bool Replace(string key, object value, int hash, DateTime expiry)
        {
            return Replace(_DEFAULTRANGE, key, value, hash, expiry);
        }



        /// <summary>
        /// 设置一个计数器项的数据
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">计数器的值</param>
        /// <returns>操作是否成功</returns>
        public static bool SetCounter(DataConfine range, string key, long value)
        {
            // Stored through StoreCounter so that Increment, Decrement and GetCounter can work on
            // the value.
            return Instance.StoreCounter(getFullKey(range, key), value);
        }
        /// <summary>
        /// 设置一个计数器项的数据；使用默认范围
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">计数器的值</param>
        /// <returns>操作是否成功</returns>
        public static bool SetCounter(string key, long value)
        {
            return SetCounter(_DEFAULTRANGE, key, value);
        }

        /// <summary>
        /// 设置一个计数器项的数据，使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">计数器的值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>操作是否成功</returns>
        public static bool SetCounter(DataConfine range, string key, long value, int hash)
        {
            return Instance.StoreCounter(getFullKey(range, key), value, hash);
        }
        /// <summary>
        /// 设置一个计数器项的数据，使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">计数器的值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>操作是否成功</returns>
        public static bool SetCounter(string key, long value, int hash)
        {
            return SetCounter(_DEFAULTRANGE, key, value, hash);
        }



        /// <summary>
        /// 获取一个计数器项的值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <returns>计数器值</returns>
        public static long GetCounter(DataConfine range, string key)
        {
            return Instance.GetCounter(getFullKey(range, key));
        }
        /// <summary>
        /// 获取一个计数器项的值，使用默认范围
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <returns>计数器值</returns>
        public static long GetCounter(string key)
        {
            return GetCounter(_DEFAULTRANGE, key);
        }

        /// <summary>
        /// 获取一个计数器项的值,使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <param name="hash">哈希值</param>
        /// <returns>计数器值</returns>
        public static long GetCounter(DataConfine range, string key, int hash)
        {
            return Instance.GetCounter(getFullKey(range, key), hash);
        }
        /// <summary>
        /// 获取一个计数器项的值,使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <param name="hash">哈希值</param>
        /// <returns>计数器值</returns>
        public static long GetCounter(string key, int hash)
        {
            return GetCounter(_DEFAULTRANGE, key, hash);
        }



        /// <summary>
        /// 在指定计数器上加上指定值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要加的值</param>
        /// <returns>计数器值</returns>
        public static long Increment(DataConfine range, string key, long value)
        {
            return Instance.Increment(getFullKey(range, key), value);
        }
        /// <summary>
        /// 在指定计数器上加上指定值,使用默认范围
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要加的值</param>
        /// <returns>计数器值</returns>
        public static long Increment(string key, long value)
        {
            return Increment(_DEFAULTRANGE, key, value);
        }

        /// <summary>
        /// 在指定计数器上加上指定值,使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要加的值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>计数器值</returns>
        public static long Increment(DataConfine range, string key, long value, int hash)
        {
            return Instance.Increment(getFullKey(range, key), value, hash);
        }
        /// <summary>
        /// 在指定计数器上加上指定值,使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要加的值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>计数器值</returns>
        public static long Increment(string key, long value, int hash)
        {
            return Increment(_DEFAULTRANGE, key, value, hash);
        }



        /// <summary>
        /// 在指定计数器上减去指定值
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要减的值</param>
        /// <returns>计数器值</returns>
        public static long Decrement(DataConfine range, string key, long value)
        {
            // Under memcached decrement rules, a counter does not go below 0. Decrementing 3 by 5
            // leaves 0.
            return Instance.Decrement(getFullKey(range, key), value);
        }
        /// <summary>
        /// 在指定计数器上减去指定值,使用默认范围
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要减的值</param>
        /// <returns>计数器值</returns>
        public static long Decrement(string key, long value)
        {
            return Decrement(_DEFAULTRANGE, key, value);
        }

        /// <summary>
        /// 在指定计数器上减去指定值,使用指定哈希表
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要减的值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>计数器值</returns>
        public static long Decrement(DataConfine range, string key, long value, int hash)
        {
            return Instance.Decrement(getFullKey(range, key), value, hash);
        }
        /// <summary>
        /// 在指定计数器上减去指定值,使用默认范围、指定哈希表
        /// </summary>
        /// <param name="key">计数器的Key</param>
        /// <param name="value">要减的值</param>
        /// <param name="hash">哈希值</param>
        /// <returns>计数器值</returns>
        public static long Decrement(string key, long value, int hash)
        {
            return Decrement(_DEFAULTRANGE, key, value, hash);
        }

        /// <summary>
        /// 获得memcached服务器的运行信息:使用键值字典
        /// </summary>
        /// <returns>映射了srv=>info的字典</returns>
        public static Dictionary<string, Dictionary<string, string>> Stats()
        {
            // The client returns one entry per server, each holding a Hashtable of that server's
            // statistics.
            Hashtable ht = Instance.Stats();
            Dictionary<string, Dictionary<string, string>> keyvalues =
                       new Dictionary<string, Dictionary<string, string>>(ht.Count);
            foreach (DictionaryEntry one in ht)
            {
                // Servers that returned no statistics are left out of the result.
                if (one.Value != null)
                {
                    Dictionary<string, string> kv = new Dictionary<string, string>();
                    foreach (DictionaryEntry inner in (Hashtable)one.Value)
                    {
                        // Every statistic is flattened to its string form.
                        kv.Add(inner.Key.ToString(), inner.Value.ToString());
                    }
                    keyvalues.Add(one.Key.ToString(), kv);
                }
            }
            return keyvalues;
        }

        /// <summary>
        /// 判断一个键是否存在
        /// </summary>
        /// <param name="range">使用范围</param>
        /// <param name="key">key</param>
        /// <returns>是否存在</returns>
        public static bool KeyExists(DataConfine range, string key)
        {
            return Instance.KeyExists(getFullKey(range, key));
        }
        /// <summary>
        /// 判断一个键是否存在，使用默认范围
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>是否存在</returns>
        public static bool KeyExists(string key)
        {
            return KeyExists(_DEFAULTRANGE, key);
        }
    }
}
