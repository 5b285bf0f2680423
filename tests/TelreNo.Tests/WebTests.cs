/*
 * Tests session handling and request error logging. SessionHost runs inside an ASP.NET application
 * domain and fakes successive requests by replacing HttpContext.Current. The host shows that
 * Session issues a Lanrirex_SessionId cookie and stores values in Memcached under "_session$" + id
 * + "$" + key. It also shows that a returned cookie restores the same session and that
 * unserializable values are refused. The second test makes a site on port 8088 fail, then checks
 * the site's log and the alert file for the request's details, with secret fields masked.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;
using TelreNo.Exceptions;
using Xunit;

namespace TelreNo.Tests
{
    public class WebTests
    {
        /// <summary>
        /// The class has no Serializable attribute, so storing it in a session has to fail.
        /// </summary>
        private class NotSerializable
        {
        }

        public WebTests()
        {
            TestConfig.Init();
        }

        /// <summary>
        /// Runs in an ASP.NET application domain, as a host makes one.
        /// </summary>
        public class SessionHost : MarshalByRefObject
        {
            /// <summary>
            /// SimpleWorkerRequest reports a request as not secure. Overriding IsSecure makes the
            /// context look like HTTPS.
            /// </summary>
            private class HttpsRequest : SimpleWorkerRequest
            {
                public HttpsRequest() : base("Default.ashx", "", new StringWriter()) { }

                public override bool IsSecure() { return true; }
            }

            private static HttpContext request(HttpCookie cookie)
            {
                HttpContext context = new HttpContext(new SimpleWorkerRequest("Default.ashx", "", new StringWriter()));
                if (cookie != null)
                    context.Request.Cookies.Add(cookie);
                // The context is made current before it is returned, so code that reads
                // HttpContext.Current sees this request.
                return HttpContext.Current = context;
            }

            public void Run()
            {
                // This runs in a separate application domain, so TestConfig's static setup has to
                // happen again here.
                TestConfig.Init();
                HttpContext first = request(null);
                Session session = Session.Current;
                Assert.True(session.IsNewSession);
                Assert.Same(session, Session.Current);
                HttpCookie cookie = first.Response.Cookies["Lanrirex_SessionId"];
                Assert.Equal(session.SessionID, cookie.Value);
                // Hidden from script; Secure only over HTTPS, where it still comes back.
                Assert.True(cookie.HttpOnly);
                // A plain SimpleWorkerRequest is not secure, so Secure is false here. The HTTPS
                // case is checked at the end.
                Assert.False(cookie.Secure);
                session["visits"] = 3;
                Assert.Equal(3, Memcached.Get(DataConfine.Global, "_session$" + session.SessionID + "$visits"));

                // The second request carries the first request's cookie, so it must resolve to the
                // same id and an existing session.
                request(new HttpCookie("Lanrirex_SessionId", session.SessionID));
                Assert.Equal(session.SessionID, Session.CurrentSessionID);
                Assert.False(Session.Current.IsNewSession);
                Assert.Equal(3, Session.Current["visits"]);
                // A failed store is wrapped in an outer Exception whose message starts with the
                // key. The serialization error is kept as its inner exception.
                var e = Assert.Throws<Exception>(() => Session.Current["bad"] = new NotSerializable());
                Assert.StartsWith("Session未能设置成功，Key=bad", e.Message);
                Assert.IsType<UnSerializableExcepiton>(e.InnerException);

                // An HTTPS request without a cookie starts a new session and gets a Secure cookie.
                HttpContext https = HttpContext.Current = new HttpContext(new HttpsRequest());
                Assert.True(Session.Current.IsNewSession);
                Assert.True(https.Response.Cookies["Lanrirex_SessionId"].Secure);
            }
        }

        [Fact]
        public void Session_keeps_its_id_and_values_across_requests()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webhost");
            ((SessionHost)ApplicationHost.CreateApplicationHost(typeof(SessionHost), "/", folder)).Run();
        }

        [Fact]
        public void Application_Error_logs_the_failed_request()
        {
            string message = Guid.NewGuid().ToString();
            // Proxy is null so this call skips the default proxy that TestConfig sets and goes
            // straight to the site.
            WebClient client = new WebClient { Proxy = null };
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            var e = Assert.Throws<WebException>(() => client.UploadString("http://127.0.0.1:8088/Default.ashx?fail=" + message + "&newPwd=123&blank=", "userPassword=secret&name=bob"));
            Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)e.Response).StatusCode);
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory to the folder that holds example/Global.asax.
            // TrimEnd matters: with a trailing slash, GetDirectoryName would return the same
            // directory and the loop would not climb.
            while (!File.Exists(Path.Combine(root, "example", "Global.asax")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string log = TestConfig.LogOf(Path.Combine(root, "example", "logs"));
            // newPwd and userPassword are masked and name stays readable. The empty blank
            // parameter is absent from the expected text, and the exception type and message close
            // the entry.
            string expected = message + "\n/Default.ashx\n[QUERY]\nfail=" + message + "\nnewPwd=******\n[FORM]\nuserPassword=******\nname=bob\nSystem.ApplicationException: " + message;
            Assert.Contains("ERROR lanrirexStdLogger - " + expected, log.Replace("\r\n", "\n"));
            // The alert carries the same text under system "example", prefixed with "Error:".
            Assert.Contains("example\nError:" + expected, File.ReadAllText(TestConfig.WarnFile).Replace("\r\n", "\n"));
        }
    }
}
