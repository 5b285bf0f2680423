<%@ WebHandler Language="C#" Class="TelreNo.Example.Demo" %>
using System;
using System.Web;

namespace TelreNo.Example
{
    /// <summary>
    /// Counts visits in the session, stores and reads ?key=&amp;value= through Memcached, reads
    /// ?item= from the config centre, and throws for ?fail=.
    /// </summary>
    public class Demo : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            if (!string.IsNullOrEmpty(request["fail"]))
                throw new InvalidOperationException("the request failed", new ApplicationException(request["fail"]));
            Session session = Session.Current;
            int visits = (session["visits"] as int? ?? 0) + 1;
            session["visits"] = visits;
            context.Response.ContentType = "text/plain";
            context.Response.Write(string.Format("session={0}\nnew={1}\nvisits={2}\n", session.SessionID, session.IsNewSession, visits));
            if (!string.IsNullOrEmpty(request["key"]))
            {
                if (request["value"] != null)
                    Memcached.Set(request["key"], request["value"]);
                context.Response.Write(string.Format("{0}={1}\n", request["key"], Memcached.Get(request["key"])));
            }
            if (!string.IsNullOrEmpty(request["item"]))
                context.Response.Write(string.Format("item {0}={1}\n", request["item"], Source.GetItem(request["item"])));
        }
    }
}
