/*
 * Checks that Source reads items from the config centre set up in TestConfig, and that it notices
 * edits to TestConfig.SourceFile while the tests run. withSource rewrites that file and always
 * writes the original text back. Change detection is asynchronous, so waitFor polls until an
 * expected state appears. The last test runs in an AppDomain of its own whose config has no
 * memc-servers entry, so Memcached has to take its server list from the config centre.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace TelreNo.Tests
{
    public class SourceTests
    {
        public SourceTests()
        {
            // Init has an empty body; calling it forces TestConfig's static constructor to run, so
            // Util is initialised and the web proxy is set before any test body.
            TestConfig.Init();
        }

        /// <summary>
        /// Runs action with the stand-in's file changed by change, then puts the file back.
        /// </summary>
        private static void withSource(Func<string, string> change, Action action)
        {
            string original = File.ReadAllText(TestConfig.SourceFile);
            try
            {
                File.WriteAllText(TestConfig.SourceFile, change(original));
                action();
            }
            finally
            {
                // The restore sits in finally so that a failed assertion does not leave the edited
                // file behind for later tests.
                File.WriteAllText(TestConfig.SourceFile, original);
            }
        }

        private static void waitFor(Func<bool> done)
        {
            // Polls at most 50 times, 500 ms apart, which is about 25 seconds. It stops as soon as
            // done returns true.
            for (int i = 0; i < 50 && !done(); i++)
                Thread.Sleep(500);
            // done is checked once more after the loop, so a timeout fails the test instead of
            // returning quietly.
            Assert.True(done());
        }

        [Fact]
        public void GetItem_reads_a_trimmed_key_and_refuses_a_blank_one()
        {
            Assert.Equal("hello from the config centre", Source.GetItem(" greeting "));
            // An empty answer must not hold on to its connection.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Three misses in a row make a stall on each miss add up past the ten-second bound.
            for (int i = 0; i < 3; i++)
                Assert.Null(Source.GetItem("no-such-item"));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            Assert.Throws<ArgumentException>(() => Source.GetItem(null));
            Assert.Throws<ArgumentException>(() => Source.GetItem("  "));
        }

        [Fact]
        public void A_changed_item_raises_SourceItemChanged()
        {
            Source.SourceItemChangedEventArgs seen = null;
            // The handler ignores other keys, because rewriting the file may raise events for them
            // too.
            Source.SourceItemChangedHandler handler = (sender, e) => { if (e.Key == "changing") seen = e; };
            withSource(text => text + "\nchanging=one\n", () =>
            {
                // This read confirms the appended line is visible before the handler is attached,
                // so the awaited event can only come from the edit below.
                Assert.Equal("one", Source.GetItem("changing"));
                Source.SourceItemChanged += handler;
                try
                {
                    File.WriteAllText(TestConfig.SourceFile, File.ReadAllText(TestConfig.SourceFile).Replace("changing=one", "changing=two"));
                    waitFor(() => seen != null);
                }
                finally
                {
                    // The event is static, so the handler is removed in finally; otherwise it
                    // would keep receiving events in later tests.
                    Source.SourceItemChanged -= handler;
                }
            });
            // seen was captured before withSource restored the file. Any event caused by that
            // restore arrives after the handler is gone.
            Assert.Equal("one", seen.OrgValue);
            Assert.Equal("two", seen.NewValue);
            Assert.Equal("two", Source.GetItem("changing"));
        }

        [Fact]
        public void Without_a_local_list_the_servers_come_from_the_config_centre()
        {
            // The new domain starts with fresh statics, so Util.Init with this config does not
            // collide with the shared test configuration.
            TestConfig.InDomain("system=central;source=" + TestConfig.StandIn + ";log-out=logs", () =>
            {
                Assert.True(Memcached.Set("central", "v"));
                // A Set under system "central" with key "central" is read back under the global
                // confine as "central$central".
                Assert.Equal("v", Memcached.Get(DataConfine.Global, "central$central"));
                Assert.Equal(new[] { "127.0.0.1:21211" }, Memcached.Stats().Keys);
                // The test adds 21212 to the source's server list, then waits until Stats reports
                // two servers, which shows the list is refreshed while running.
                withSource(text => text.Replace("memc-servers=127.0.0.1:21211", "memc-servers=127.0.0.1:21212,127.0.0.1:21211"),
                    () => waitFor(() => Memcached.Stats().Count == 2));
            });
        }
    }
}
