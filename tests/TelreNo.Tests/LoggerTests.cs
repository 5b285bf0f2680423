/*
 * Checks that Logger writes its levels to a log file under logs in the base directory, and that
 * only the messages given a domain reach the alert file. A message gets its domain either in the
 * call or from Logger.WarnDomain. A third test checks that DLLRES carries a Json.NET assembly
 * built for CLR 2.0. Each test puts a new GUID in its text, so it finds its own lines even when
 * the same log and alert files hold the lines of earlier tests and runs.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace TelreNo.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestConfig.Init runs before each one.
        /// </summary>
        public LoggerTests()
        {
            TestConfig.Init();
        }

        [Fact]
        public void Logger_writes_a_dated_file_in_log_out()
        {
            string text = "info " + Guid.NewGuid();
            Logger.Debug(text + " debug");
            Logger.Info(text);
            string log = TestConfig.LogOf(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"));
            // The level is padded to five characters, which is why INFO and WARN are followed by
            // two spaces in these expectations.
            Assert.Contains("DEBUG lanrirexStdLogger - " + text + " debug", log);
            Assert.Contains("INFO  lanrirexStdLogger - " + text, log);
        }

        [Fact]
        public void Warnings_reach_the_alert_service_only_with_a_domain()
        {
            string text = Guid.NewGuid().ToString();
            Logger.Warn(text + " local");
            Logger.Fatal("logger-domain", text);
            Logger.WarnDomain = "warn-domain";
            try
            {
                Logger.Error(text);
            }
            finally
            {
                // Resetting in finally keeps the domain from leaking into later tests, where it
                // would send their warnings to the alert file.
                Logger.WarnDomain = null;
            }
            string alerts = File.ReadAllText(TestConfig.WarnFile);
            // Each alert record is the domain on one line, then the level and the text on the
            // next.
            Assert.Contains("logger-domain\nFatal:" + text + "\n", alerts);
            Assert.Contains("warn-domain\nError:" + text + "\n", alerts);
            Assert.DoesNotContain(text + " local", alerts);
            Assert.Contains("WARN  lanrirexStdLogger - " + text + " local", TestConfig.LogOf(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs")));
        }

        [Fact]
        public void DLLRES_holds_the_net20_build_of_Json_NET()
        {
            Assembly json = Assembly.Load(DLLRES.Newtonsoft_Json_Net20);
            Assert.Equal("Newtonsoft.Json", json.GetName().Name);
            // v2.0.50727 is the runtime version string of CLR 2.0, so the embedded bytes are the
            // net20 build.
            Assert.Equal("v2.0.50727", json.ImageRuntimeVersion);
        }
    }
}
