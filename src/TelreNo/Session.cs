/*
 * Cookie-keyed session store backed by the Memcached class. The session ID lives in an HttpOnly
 * cookie, which is created as a new GUID when the request carries none, and every value is stored
 * under a key that combines that ID with the caller's key. Current keeps one Session per request
 * in HttpContext.Items, so there the cookie is read once per request, while CurrentSessionID reads
 * it on each call without caching. Each write passes the configured number of minutes as the
 * value's expiry.
 */
using System;
using Veldelix.API.Basic;
using System.Web;

namespace TelreNo
{
    /// <summary>
    /// Session
    /// </summary>
    public class Session
    {
        /// <summary>
        /// 存放Session的Cookie名称
        /// </summary>
        private const string _COOK_SESSION_ID = "Lanrirex_SessionId";
        /// <summary>
        /// 配置项，Session在缓存中的超时时限（分钟），默认30分钟
        /// </summary>
        private const string _C_KEY_TIMEOUT = "sess-timeout";

        private static int _timeout_minu;
        private string _sessionID;
        private bool _isNewSession=false;
        static Session()
        {

            _timeout_minu = 30; //默认30分钟

            string timeout = globalConfig.GetProperty(_C_KEY_TIMEOUT);
            if (!string.IsNullOrEmpty(timeout))
            {
                // A non-numeric setting makes int.Parse throw inside the static constructor, and
                // then the type cannot be used.
                _timeout_minu = int.Parse(timeout);
            }
        }

        private Session()
        {
            _sessionID=getCurrentSessionID(out _isNewSession);
        }
        /// <summary>
        /// 获取当前Session的ID
        /// </summary>
        public string SessionID
        {
            get
            {
                return _sessionID;
            }
        }
        /// <summary>
        /// 当前Session是否是新Session
        /// </summary>
        public bool IsNewSession
        {
            get
            {
                return _isNewSession;
            }
        }
        /// <summary>
        /// 获取当前的Session
        /// </summary>
        public static Session Current
        {
            get
            {
                // This needs a live HttpContext, and the instance lives only for the current
                // request.
                Session ret = HttpContext.Current.Items["_session"] as Session;
                if (ret == null)
                {
                    ret = new Session();
                    HttpContext.Current.Items["_session"] = ret;
                }
                return ret;
            }
        }

        /// <summary>
        /// 获取全局SessionID（不创建Session对象）
        /// </summary>
        public static string CurrentSessionID
        {
            get
            {
                bool _this_req_is_new;
                return getCurrentSessionID(out _this_req_is_new);
            }
        }

        /// <summary>
        /// 获取或设置与指定键关联的值。
        /// </summary>
        /// <returns>
        /// 与指定键关联的 System.Object。
        /// </returns>
        public object this[string key]
        {
            get { return get(key); }
            set { set(key, value); }
        }

       
        /// <returns>sessionid</returns>
        private static string getCurrentSessionID(out bool isNew)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[_COOK_SESSION_ID];
            string ret;
            isNew = false;
            // The assignment inside the condition runs only when the cookie exists, and an empty
            // value is treated like a missing cookie and replaced.
            if (cookie == null || string.IsNullOrEmpty(ret=cookie.Value))
            {
                // No expiry is set, so the browser drops the cookie when it closes.
                ret = Guid.NewGuid().ToString();
                HttpCookie cook = new HttpCookie(_COOK_SESSION_ID, ret);
                // Hidden from page script; marked Secure when the request came over HTTPS.
                cook.HttpOnly = true;
                cook.Secure = HttpContext.Current.Request.IsSecureConnection;
                HttpContext.Current.Response.SetCookie(cook);
                isNew = true;
            }
            return ret;
        }
        private string getFullKey(string key)
        {
            // For ID "abc" and key "user" the stored key is "_session$abc$user".
            return string.Format("_session${0}${1}", _sessionID, key);
        }

        void set(string key, object value)
        {
            string mkey = getFullKey(key);
            try
            {
                // TimeSpan(0, minutes, 0) normalizes large counts, so 90 gives 1 h 30 min. A false
                // return or any exception reaches the caller as one Exception whose message
                // carries the key, the stored key and the value.
                if (!(Memcached.Set(DataConfine.Global, mkey, value, new TimeSpan(0, _timeout_minu, 0))))
                {
                    throw new Exception(string.Format("Session未能设置成功，Key={0},MemKey={1},Value={2}", key, mkey, value));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Session未能设置成功，Key={0},MemKey={1},Value={2},原因={3}", key, mkey, value, ex.Message), ex);
            }
        }
        object get(string key)
        {
            string mkey = getFullKey(key);
            return Memcached.Get(DataConfine.Global, mkey);
        }
    }
}
