/*
 * Client cache for string settings fetched over HTTP from the configured source. GetItem serves
 * cached values; otherwise it asks the source for one key and caches any non-empty answer. A timer
 * started by the static constructor fires at once and then every 10 seconds, refetches all cached
 * keys in one request and raises SourceItemChanged for each value that differs. The _items
 * dictionary is shared by request threads and the timer thread and is touched only under _locker,
 * while network calls and event raising happen outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Web;
using System.Net;
using System.IO;

namespace TelreNo
{
	/// <summary>
	/// Source获取工具
	/// </summary>
	public class Source
	{
		/// <summary>
		/// 当源上项目发生改变时调用的委托
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void SourceItemChangedHandler(object sender, SourceItemChangedEventArgs e);
		/// <summary>
		/// Raised on the timer thread with a null sender, once per changed key per poll.
		/// </summary>
		public static event SourceItemChangedHandler SourceItemChanged;

		/// <summary>
		/// SourceItemChanged的事件参数
		/// </summary>
		public class SourceItemChangedEventArgs : EventArgs
		{
			private string _key;
			private string _orgvalue;
			private string _newvalue;

			public SourceItemChangedEventArgs(string key, string orgv, string newv)
			{
				_key = key;
				_orgvalue = orgv;
				_newvalue = newv;
			}
			/// <summary>
			/// 发生改变的Key
			/// </summary>
			public string Key
			{
				get
				{
					return _key;
				}
			}
			/// <summary>
			/// 发生改变之前的值
			/// </summary>
			public string OrgValue
			{
				get
				{
					return _orgvalue;
				}
			}
			/// <summary>
			/// 发生改变之后的值
			/// </summary>
			public string NewValue
			{
				get
				{
					return _newvalue;
				}
			}
		}

		static Source()
		{
			// Keeping the timer in a static field keeps it referenced, since an unreferenced Timer
			// can be collected and stop firing.
			_timer = new Timer(checkChanged, null, 0, 10000);

			// Five fields are joined by '|': machine name, MachineMark, system name (empty when
			// not set), process ID and app path. Only the machine name, system name and app path
			// are URL-encoded.
			_localInfo = string.Format("{0}|{1}|{2}|{3}|{4}", HttpUtility.UrlEncode(Environment.MachineName, Encoding.UTF8), globalConfig.MachineMark, HttpUtility.UrlEncode(globalConfig.GetProperty("system"), Encoding.UTF8), globalConfig.ProcessID, HttpUtility.UrlEncode(globalConfig.AppPath, Encoding.UTF8));
		}

		private static void onSourceItemChanged(SourceItemChangedEventArgs e)
		{
			if (SourceItemChanged != null)
				SourceItemChanged(null, e);
		}

		private static object _locker = new object();
		private static Dictionary<string, string> _items = new Dictionary<string, string>();
		private static void checkChanged(object state)
		{
			try
			{
				// Keys are copied under the lock so that the slow server call runs without holding
				// it.
				string[] keys;
				lock (_locker)
				{
					if (_items.Count == 0)
						return;

					keys = new string[_items.Count];
					_items.Keys.CopyTo(keys, 0);
				}
                
                // Values are matched to keys by position. When the fetch fails it returns null,
                // and indexing that result throws into the empty catch, which ends the pass with
                // no events.
                string[] tempVals = getFromServer(keys);
                List<SourceItemChangedEventArgs> items = new List<SourceItemChangedEventArgs>();
				for (int i = 0; i < keys.Length; i++)
				{
                    string orgv;
                    bool cached;
                    lock (_locker)
                        cached = _items.TryGetValue(keys[i], out orgv);
                    if (cached)
                        if (tempVals[i] == null)
                        {
                            lock (_locker)
                            {
                                if (_items.Remove(keys[i]))
                                    items.Add(new SourceItemChangedEventArgs(keys[i], orgv, tempVals[i]));
                            }
                            continue;
                        }
                        else
                        {
                            // Timer callbacks can overlap when a pass runs longer than 10 seconds,
                            // so the entry is checked again under the lock; the string comparison
                            // here is by value.
                            if (orgv != tempVals[i])
                                lock (_locker)
                                {
                                    if (_items.ContainsKey(keys[i]))
                                    {
                                        _items[keys[i]] = tempVals[i];
                                        items.Add(new SourceItemChangedEventArgs(keys[i], orgv, tempVals[i]));
                                    }
                                }
                        }
				}

				// Handlers run after all comparisons and outside the lock, so a handler that calls
				// GetItem already sees the updated value.
				if (items.Count > 0)
				{
					foreach (var item in items)
					{
						onSourceItemChanged(item);
					}
				}
			}
			catch (Exception)
			{ }
		}

		private static string _localInfo;
		private static Timer _timer;
        

        private static string[] getFromServer(params string[] keys)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < keys.Length; i++)
            {
                if (i > 0)
                    sb.Append("&");
                // Keys ["db", "log level"] give "key=db&key=log+level".
                sb.AppendFormat("key={0}", HttpUtility.UrlEncode(keys[i], Encoding.UTF8));
            }
            // _localInfo is placed after local= exactly as the static constructor built it, with
            // its '|' separators left unescaped.
            string url = string.Format("http://{0}/?_action=getconfigs&local={1}&{2}", globalConfig.Source, _localInfo,sb);
            string ret = null;
            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022)";
                req.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/vnd.ms-excel, application/msword, application/x-shockwave-flash, */*";
                req.Headers["Accept-Language"]="zh-cn";
                req.Headers["UA-CPU"]="X86";
                HttpWebResponse rsp = req.GetResponse() as HttpWebResponse;
                if (rsp.StatusCode == HttpStatusCode.OK)
                {
                    // A body is read only when Content-Length is positive, so a response without
                    // that header, such as a chunked one, yields null just like an empty body.
                    if (rsp.ContentLength > 0)
                    {
                        using (StreamReader reader = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                        {
                            ret = reader.ReadToEnd();
                            reader.Close();
                        }
                    }
                }
                else
                {
                    Logger.Warn(string.Format("ConfigCenter从源{0}获取数据失败，响应码={1}", globalConfig.Source,rsp.StatusCode));
                }
                // An unread response (an empty body) would keep its connection, and the third
                // request to the source would then wait for the timeout.
                rsp.Close();

            }
            catch (WebException e)
            {
                // A non-OK status comes here with its response, which holds the connection until closed.
                if (e.Response != null)
                    e.Response.Close();
                // Failures are logged rather than thrown, so callers see null.
                Logger.Error(string.Format("ConfigCenter访问源{0}获取数据失败，响应码={1}，异常信息：{2}", globalConfig.Source, e.Status, e.ToString()));
            }

            if (ret != null)
            {
                // Only the whole body is trimmed, so " a *|* b\n" becomes ["a ", " b"].
                ret = ret.Trim();
                if (ret.Length > 0)
                    return ret.Split(new string[] { "*|*" }, StringSplitOptions.None);
            }
            return null;
        }
        private static string getSingleFromServer(string key)
        {
            string[] rets = getFromServer(new string[] { key });
            // A null result from the server reaches the caller as null, and an empty first part is
            // returned as "".
            if (rets == null || rets.Length == 0)
                return null;
            return rets[0];
        }
        /// <summary>
		/// 获取项目
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static string GetItem(string key)
		{
			// Keys are trimmed first, so " db " and "db" share one cache entry; null or blank keys
			// throw ArgumentException.
			if (key == null || (key = key.Trim()).Length == 0)
				throw new ArgumentException("key不能为null或空字符串");
			string value;
			lock (_locker)
			{
				if (_items.TryGetValue(key, out value))
				{
					return value;
				}
			}
            // Concurrent misses on one key may each query the source, and the ContainsKey check
            // keeps the first value stored.
            value = getSingleFromServer(key);
			// Null or empty answers are not cached, so each later call asks the source again.
			if (value != null && value.Length > 0)
			{
                
                lock (_locker)
                {
                    if (!_items.ContainsKey(key))
                        _items.Add(key, value);
                }
			}
			// Once cached, a value changes only through the timer poll.
			return value;
		}
	}
}
