/*
 * Runs the Memcached wrapper against two local servers on ports 21211 and 21212: key scopes, the
 * Add, Replace and Set rules, expiry and delayed delete, batch reads, server choice by hash,
 * delete and flush, counters, stats, and the refusal of unserializable values and bad server
 * lists. The tests share the servers and run one after another in this class. So each test first
 * sets or deletes the keys it reads, rather than relying on what it finds there.
 */
using System;
using System.Threading;
using TelreNo.Exceptions;
using Xunit;

namespace TelreNo.Tests
{
    public class MemcachedTests
    {
        /// <summary>
        /// This class has no [Serializable] attribute, so it can't be serialized.
        /// </summary>
        private class NotSerializable
        {
        }

        public MemcachedTests()
        {
            TestConfig.Init();
        }

        [Fact]
        public void Scopes_store_under_their_own_keys()
        {
            Memcached.Set(DataConfine.Global, "scoped", "global");
            // A plain Set goes to the global space under the key with test$ in front, as the Get
            // at the next-but-one line shows. ProcessOnly keeps its own entry, so the three writes
            // to one name leave three separate values.
            Memcached.Set("scoped", "balance");
            Memcached.Set(DataConfine.ProcessOnly, "scoped", "process");
            Assert.Equal("global", Memcached.Get(DataConfine.Global, "scoped"));
            Assert.Equal("balance", Memcached.Get(DataConfine.Global, "test$scoped"));
            Assert.Equal("process", Memcached.Get(DataConfine.ProcessOnly, "scoped"));
            Assert.Equal("balance", Memcached.Get("scoped"));
        }

        [Fact]
        public void Add_needs_an_absent_key_Replace_a_present_one()
        {
            // Deleting first makes the key absent, whatever an earlier run left behind.
            Memcached.Delete("rules");
            Assert.False(Memcached.Replace("rules", 1));
            Assert.True(Memcached.Add("rules", 2));
            Assert.False(Memcached.Add("rules", 3));
            Assert.Equal(2, Memcached.Get("rules"));
            Assert.True(Memcached.Replace("rules", 4));
            Assert.True(Memcached.Set("rules", 5));
            Assert.Equal(5, Memcached.Get("rules"));
            // A null value is refused with false rather than stored.
            Assert.False(Memcached.Add("rules-null", null));
        }

        [Fact]
        public void Expiry_and_delayed_delete_end_entries_at_their_time()
        {
            // The TimeSpan overload counts from now, while the DateTime overload names an absolute
            // time.
            Assert.True(Memcached.Set("expiring", "v", TimeSpan.FromSeconds(1)));
            Assert.True(Memcached.Set("kept", "v", DateTime.Now.AddMinutes(1)));
            Assert.True(Memcached.Set("delayed", "v"));
            // A delete with a future time keeps the entry readable until then, as the KeyExists
            // two lines down shows.
            Assert.True(Memcached.Delete("delayed", DateTime.Now.AddSeconds(1)));
            Assert.True(Memcached.KeyExists("expiring"));
            Assert.True(Memcached.KeyExists("delayed"));
            // Waiting 2.5 seconds lets the one-second entries lapse, even after their time is
            // rounded up to whole seconds.
            Thread.Sleep(2500);
            Assert.False(Memcached.KeyExists("expiring"));
            Assert.False(Memcached.KeyExists("delayed"));
            Assert.True(Memcached.KeyExists("kept"));
        }

        [Fact]
        public void Batch_reads_answer_in_key_order()
        {
            Memcached.Set("batch1", "a");
            Memcached.Delete("batch-missing");
            Memcached.Set("batch2", "b");
            // Gets answers in the order of the keys, with null where a key is missing.
            Assert.Equal(new object[] { "a", null, "b" }, Memcached.Gets(new[] { "batch1", "batch-missing", "batch2" }));
            // GetsHashtable leaves out the misses and keys each hit by its full key, so it holds 2
            // entries and batch2 appears as test$batch2.
            var table = Memcached.GetsHashtable(new[] { "batch1", "batch-missing", "batch2" });
            Assert.Equal(2, table.Count);
            Assert.Equal("b", table["test$batch2"]);
        }

        [Fact]
        public void A_hash_picks_the_server()
        {
            // With two servers, hash 0 and hash 1 pick different servers, so the same key holds
            // "first" on one and "second" on the other.
            Memcached.Set("hashed", "first", 0);
            Memcached.Set("hashed", "second", 1);
            Assert.Equal("first", Memcached.Get("hashed", 0));
            // Each hash goes with the key at the same position, so the answer follows the order of
            // the hashes: 1 gives "second", 0 gives "first".
            Assert.Equal(new object[] { "second", "first" }, Memcached.Gets(new[] { "hashed", "hashed" }, new[] { 1, 0 }));
            // A time that is not in the future deletes the entry at once, and only on the server
            // that hash 1 picks. The entry under hash 0 survives.
            Assert.True(Memcached.Delete("hashed", DateTime.Now, 1));
            Assert.Null(Memcached.Get("hashed", 1));
            Assert.Equal("first", Memcached.Get("hashed", 0));
        }

        [Fact]
        public void Delete_and_FlushAll_remove_entries()
        {
            Memcached.Set("deleted", 1);
            Assert.True(Memcached.Delete("deleted"));
            Assert.False(Memcached.KeyExists("deleted"));
            // A second delete of the same key fails because nothing is left to delete.
            Assert.False(Memcached.Delete("deleted"));
            Memcached.Set("flushed", 1, 0);
            Memcached.Set("flushed", 2, 1);
            // FlushAll is true only when every server confirms, and it empties both servers, so
            // neither hash finds the entry afterwards.
            Assert.True(Memcached.FlushAll());
            Assert.Equal(new object[] { null, null }, Memcached.Gets(new[] { "flushed", "flushed" }, new[] { 0, 1 }));
        }

        [Fact]
        public void Counters_count_and_stop_at_zero()
        {
            Assert.True(Memcached.SetCounter("counter", 10));
            Assert.Equal(15, Memcached.Increment("counter", 5));
            Assert.Equal(12, Memcached.Decrement("counter", 3));
            Assert.Equal(12, Memcached.GetCounter("counter"));
            // memcached's decr never goes below zero: 12 minus 20 gives 0, not -8.
            Assert.Equal(0, Memcached.Decrement("counter", 20));
        }

        [Fact]
        public void Stats_cover_every_server()
        {
            var stats = Memcached.Stats();
            // Stats is keyed by server address; the SortedSet makes the comparison independent of
            // the table's order.
            Assert.Equal(new[] { "127.0.0.1:21211", "127.0.0.1:21212" }, new System.Collections.Generic.SortedSet<string>(stats.Keys));
            Assert.True(stats["127.0.0.1:21212"].ContainsKey("pid"));
        }

        [Fact]
        public void A_value_that_is_not_serializable_is_refused()
        {
            Assert.Throws<UnSerializableExcepiton>(() => Memcached.Set("bad", new NotSerializable()));
            // The refusal holds for a scoped Add with a TimeSpan as well as for a plain Set.
            Assert.Throws<UnSerializableExcepiton>(() => Memcached.Add(DataConfine.Global, "bad", new NotSerializable(), TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void A_bad_server_list_is_refused()
        {
            // h2 has no port, so the list is rejected. Because the failure happens in the type's
            // static initializer, the caller sees it as a TypeInitializationException, and the
            // message is on the inner exception.
            TestConfig.InDomain("system=t;memc-servers=127.0.0.1:21211,h2;log-out=logs", () =>
            {
                var e = Assert.Throws<TypeInitializationException>(() => Memcached.Get("x"));
                Assert.Contains("127.0.0.1:21211,h2不是有效的Memcached服务器地址", e.InnerException.Message);
            });
            // No local list, and the config centre can't be reached.
            TestConfig.InDomain("system=t;source=127.0.0.1:1;log-out=logs", () =>
            {
                var e = Assert.Throws<TypeInitializationException>(() => Memcached.Get("x"));
                Assert.Contains("列表为空", e.InnerException.Message);
            });
        }
    }
}
