/*
 * Posts warning texts for a system key as JSON to a fixed endpoint and reports the outcome as a
 * Ret instead of throwing. SetWarn sends an exception's message and SetWarnText sends plain text;
 * both build the same key-value body, serialize it with JsonSerialize and pass it to Request,
 * which makes the HTTP call. Status 103 marks rejected arguments, and 500 marks any failure, with
 * the exception message in Value.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace Veldelix.API.Basic
{
    public class Warn
    {
        static string _url = "http://warn.example/";

        public static Ret SetWarn(string sysKey, Exception exception)
        {
            Ret ret = new Ret();
            // An empty key or a null exception returns status 103 without any network call; only
            // the exception's Message is sent, not its stack trace.
            if (string.IsNullOrEmpty(sysKey) || exception == null)
            {
                ret.Status = 103;
                return ret;
            }
            try
            {
                var o = new ItemBody<KeyValue<string, string>>(new KeyValue<string, string>(sysKey, exception.Message));
                ret = Request(_url + "warn/syskey/post", "POST", "application/json", Encoding.UTF8, 20000, "zh-cn", JsonSerialize(o));
            }
            catch (Exception ex)
            {
                // Request catches its own errors, so this catch covers building and serializing
                // the body.
                ret.Status = 500;
                ret.Value = ex.Message;
            }
            return ret;
        }
        public static Ret SetWarnText(string sysKey, string text)
        {
            Ret ret = new Ret();
            if (string.IsNullOrEmpty(sysKey) || string.IsNullOrEmpty(text))
            {
                ret.Status = 103;
                return ret;
            }
            try
            {
                var o = new ItemBody<KeyValue<string, string>>(new KeyValue<string, string>(sysKey, text));
                ret = Request(_url + "warn/syskey/post", "POST", "application/json", Encoding.UTF8, 20000, "zh-cn", JsonSerialize(o));
            }
            catch (Exception ex)
            {
                ret.Status = 500;
                ret.Value = ex.Message;
            }
            return ret;
        }


       

        private static Ret Request(string url, string method, string contentType, Encoding encoding, int timeout, string acceptLanguage, string sendData)
        {
            Ret ret = new Ret();
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // Callers pass 20000 ms, which gives a 20-second limit.
                req.Timeout = timeout;
                req.Accept = "*/*";
                req.Headers.Set(HttpRequestHeader.AcceptLanguage, acceptLanguage);
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; SLCC1; .NET CLR 2.0.50727; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET CLR 3.0.30618)";
                req.Method = method;
                // An empty body, which is what JsonSerialize gives for null, sends the request
                // without a Content-Type or body.
                if (!string.IsNullOrEmpty(sendData))
                {
                    req.ContentType = contentType;
                    byte[] sendBuffer = encoding.GetBytes(sendData);
                    // Content-Length is the encoded byte count, so multi-byte UTF-8 text makes it
                    // larger than the character count.
                    req.ContentLength = sendBuffer.Length;
                    using (Stream res = req.GetRequestStream())
                    {
                        res.Write(sendBuffer, 0, sendBuffer.Length);
                    }
                }
                using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
                {
                    // Status is the numeric HTTP code, such as 200; error statuses throw from
                    // GetResponse and end in the catch as 500.
                    ret.Status = (int)rsp.StatusCode;
                    using (StreamReader sr = new StreamReader(rsp.GetResponseStream(), encoding))
                    {
                        ret.Value = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                ret.Status = 500;
                ret.Value = ex.Message;
            }
            return ret;
        }
        public static string JsonSerialize(object instance)
        {
            string sendData = "";
            if (instance != null)
            {
                sendData = Newtonsoft.Json.JsonConvert.SerializeObject(instance);
            }
            return sendData;
        }
    }
}
