using System;
using System.IO;
using System.Net;
using Xunit;

// The tests share static configuration, the proxy setting and the stand-in's files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelreNo.Tests
{
    /// <summary>
    /// What example/start.sh starts: memcached on 21211 and 21212, the stand-in on 18080.
    /// </summary>
    internal static class TestConfig
    {
        public const string StandIn = "127.0.0.1:18080";
        public const string RunDir = "/tmp/telreno-run";
        public static readonly string SourceFile = Path.Combine(RunDir, "source.txt");
        public static readonly string WarnFile = Path.Combine(RunDir, "warn.txt");
        public const string Config = "system=test;memc-servers=127.0.0.1:21211,127.0.0.1:21212;source=" + StandIn + ";log-out=logs;sess-timeout=5";

        static TestConfig()
        {
            Util.Init(Config);
            // Warn's address is fixed; the stand-in answers it as a proxy.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + StandIn);
        }

        public static void Init()
        {
        }

        /// <summary>
        /// Runs a callback in an AppDomain of its own, configured with config.
        /// </summary>
        public static void InDomain(string config, CrossAppDomainDelegate callback)
        {
            AppDomain domain = AppDomain.CreateDomain("t" + Guid.NewGuid(), null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("config", config);
                domain.DoCallBack(() => Util.Init((string)AppDomain.CurrentDomain.GetData("config")));
                domain.DoCallBack(callback);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public static string LogOf(string folder)
        {
            return File.ReadAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
        }
    }
}
