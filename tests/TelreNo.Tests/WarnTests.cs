/*
 * Exercises Warn against the alert service. The service is reached through the process-wide web
 * proxy that TestConfig installs, and alerts it receives land in TestConfig.WarnFile. A success
 * gives status 200 with Value "OK", a missing argument gives 103, and an unreachable service gives
 * 500 with a non-empty message.
 */
using System;
using System.IO;
using System.Net;
using Veldelix.API.Basic;
using Xunit;

namespace TelreNo.Tests
{
    public class WarnTests
    {
        public WarnTests()
        {
            TestConfig.Init();
        }

        [Fact]
        public void SetWarn_and_SetWarnText_post_to_the_alert_service()
        {
            // A fresh GUID makes the text unique, so Contains matches only this run's alerts in
            // the shared file.
            string text = Guid.NewGuid().ToString();
            Ret ret = Warn.SetWarnText("text-sys", text);
            Assert.Equal(200, ret.Status);
            Assert.Equal("OK", ret.Value);
            Assert.Equal(200, Warn.SetWarn("exception-sys", new Exception(text + " thrown")).Status);
            string alerts = File.ReadAllText(TestConfig.WarnFile);
            // Each alert is recorded as the system name, a newline, the text and a newline.
            Assert.Contains("text-sys\n" + text + "\n", alerts);
            // For SetWarn, the exception's message is what gets recorded.
            Assert.Contains("exception-sys\n" + text + " thrown\n", alerts);
        }

        [Fact]
        public void A_missing_argument_gives_103_and_an_unreachable_service_500()
        {
            Assert.Equal(103, Warn.SetWarn("sys", null).Status);
            Assert.Equal(103, Warn.SetWarn("", new Exception("e")).Status);
            Assert.Equal(103, Warn.SetWarnText("sys", "").Status);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The proxy is pointed at loopback port 1 so the post fails. It is restored in finally
            // because the setting is process-wide.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            try
            {
                Ret ret = Warn.SetWarnText("sys", "text");
                Assert.Equal(500, ret.Status);
                Assert.False(string.IsNullOrEmpty(ret.Value));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void JsonSerialize_writes_the_item_and_nothing_for_null()
        {
            Assert.Equal("{\"Item\":{\"Key\":\"sys\",\"Value\":\"text\"}}", Warn.JsonSerialize(new ItemBody<KeyValue<string, string>>(new KeyValue<string, string>("sys", "text"))));
            // A null argument gives an empty string, not "null".
            Assert.Equal("", Warn.JsonSerialize(null));
        }
    }
}
