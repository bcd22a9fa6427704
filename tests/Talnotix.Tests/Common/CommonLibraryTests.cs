using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Talnotix.Common.Attributes;
using Talnotix.Common.Extensions;
using Talnotix.Common.IO;
using Talnotix.Common.Utilities;
using Xunit;

namespace Talnotix.Tests.Common
{
    public class CommonLibraryTests
    {
        [Fact]
        public void HashesAndHexGiveTheStandardValues()
        {
            Assert.Equal("cbf43926", "123456789".Crc32());
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".Md5());
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", "abc".Sha160());
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", "abc".Sha256());
            Assert.StartsWith("ddaf35a193617aba", "abc".Sha512());
            Assert.Equal("0a-ff", new byte[] { 10, 255 }.ToHex('-'));
            // RFC 6070, PBKDF2-HMAC-SHA1: "password", "salt", 2 iterations.
            Assert.Equal("ea6c014dc72d6f8ccd1ed92ace1d41f0d8de8957", "password".Pbkdf2("salt".ToUtf8(), 2).Take(20).ToArray().ToHex());
        }

        [Fact]
        public void SymmetricEncryptionsRoundTrip()
        {
            var plain = "secret message".ToUtf8();
            var key = "key".Sha256().Substring(0, 32).ToUtf8();

            var aes = plain.EncryptWithAes(key);
            Assert.NotEqual(plain, aes);
            Assert.Equal(aes.Length, CryptographyExtensions.CalculateAesEncryptedDataSize(plain.Length));
            Assert.Equal(plain, aes.DecryptWithAes(key));

            // RC4 test vector: key "Key", plaintext "Plaintext".
            Assert.Equal("bbf316e8d940af0ad3", "Plaintext".ToUtf8().EncryptWithRc4("Key".ToUtf8()).ToHex());
            Assert.Equal(plain, plain.EncryptWithRc4(key).DecryptWithRc4(key));

            var xor = (byte[])plain.Clone();
            xor.EncryptWithXor(new byte[] { 1, 2 });
            Assert.Equal((byte)(plain[1] ^ 2), xor[1]);
            xor.DecryptWithXor(new byte[] { 1, 2 });
            Assert.Equal(plain, xor);
            Assert.Throws<ArgumentException>(() => new byte[0].EncryptWithXor(key));
        }

        public class Account : ICloneable
        {
            public string Name { get; set; }

            [EncryptedProperty]
            public string Password { get; set; }

            public object Clone() => MemberwiseClone();
        }

        [Fact]
        public void EncryptedPropertiesAreEncryptedOnAClone()
        {
            var key = new byte[32];
            var account = new Account { Name = "user", Password = "pass" };

            var encrypted = account.EncryptProperties(key);
            Assert.Equal("pass", account.Password);
            Assert.Equal("user", encrypted.Name);
            Assert.NotEqual("pass", encrypted.Password);
            Assert.Equal("pass", encrypted.DecryptProperties(key).Password);
            // A value that does not decrypt (an IV and a broken block) becomes null.
            encrypted.Password = new byte[20].ToBase64();
            Assert.Null(encrypted.DecryptProperties(key).Password);
        }

        [Fact]
        public void DatesConvertBothWaysInEveryCulture()
        {
            var date = new DateTime(2020, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
            Assert.Equal(1577934245678, date.ToTimestampInMilliseconds());
            Assert.Equal(date, 1577934245678L.ToTimestampDate());
            Assert.Throws<ArgumentException>(() => DateTime.Now.ToTimestampInMilliseconds());

            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                Assert.Equal("2020-01-02T03:04:05Z", date.ToRfc8601());
                Assert.Equal("2020-01-02T03:04:05.678Z", date.ToRfc8601(true));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(date, "2020-01-02T03:04:05.678Z".ToDateFromRfc8601());
            Assert.Equal(date.AddMilliseconds(-678), "2020-01-02T03:04:05Z".ToDateFromRfc8601());
        }

        [Fact]
        public void CloudPathsNormaliseNavigateAndMatch()
        {
            Assert.Equal("/a/b", EntryPath.NormalizePath("a\\b/"));
            Assert.Equal("/", (string)new EntryPath("//").GetParent());
            Assert.Equal("/", EntryPath.NormalizePath("\\\\"));
            Assert.Equal("/a", (string)new EntryPath("/a/b").GetParent());
            Assert.True(new EntryPath("/").IsRoot());
            Assert.Equal(new[] { "/", "/a" }, EntryPath.GetAllParents("/a/b").OrderBy(p => p.Length));
            Assert.Equal("/a/b", EntryPath.Combine("/a", "b"));
            Assert.Throws<ArgumentException>(() => EntryPath.ToPathNames(""));

            var match = EntryPath.MakeMatchByMask("*.txt|a?c");
            Assert.True(match("x.TXT"));
            Assert.True(match("ABC"));
            Assert.False(match("abcd"));
            Assert.True(EntryPath.MakeMatchByMask("*")("anything"));
            Assert.False(EntryPath.MakeMatchByMask("name")("other"));
        }

        [Fact]
        public void RestJsonSettingsUseCamelCaseAndDropNulls()
        {
            var json = JsonConvert.SerializeObject(new { FolderId = "1", Name = (string)null }, JsonHelper.RestSettings);

            Assert.Equal("{\"folderId\":\"1\"}", json);
            Assert.Equal("1", json.FromJson<Dictionary<string, string>>(JsonHelper.RestSettings)["folderId"]);
        }

        [Fact]
        public void PoolReusesReturnedItemsUntilTheyExpire()
        {
            var created = 0;
            var disposed = new List<int>();
            using (var pool = new LimitedPool<object>(() => ++created, v => disposed.Add((int)v)))
            {
                var first = pool.Get();
                first.Dispose();
                Assert.Equal(1, pool.IdleCount);

                var again = pool.Get();
                Assert.Same(first.Value, again.Value);
                again.Expire();
                again.Dispose();

                Assert.Equal(2, pool.Get().Value);
                Assert.Equal(new[] { 1 }, disposed);

                // An item disposed twice goes back once, so no two callers get one value.
                var twice = pool.Get();
                twice.Dispose();
                twice.Dispose();
                Assert.Equal(1, pool.IdleCount);
            }
        }

        [Fact]
        public void ThrottlerRefusesPastTheThresholdUntilIdle()
        {
            using (var throttler = new TimeThrottler(TimeSpan.FromMilliseconds(100), 2))
            {
                Assert.False(throttler.ShouldThrottle("a"));
                Assert.False(throttler.ShouldThrottle("a"));
                Assert.True(throttler.ShouldThrottle("a"));
                Assert.False(throttler.ShouldThrottle("b"));

                Thread.Sleep(1500);
                Assert.False(throttler.ShouldThrottle("a"));
            }
        }

        [Fact]
        public void BackgroundTaskStopsOnCancelAndReportsFailures()
        {
            var started = new ManualResetEventSlim();
            var stopped = false;
            using (var task = new BackgroundTask(async token =>
                   {
                       started.Set();
                       try { await Task.Delay(Timeout.Infinite, token); }
                       finally { stopped = true; }
                   }, e => throw e, TimeSpan.Zero, TimeSpan.FromSeconds(5), CancellationToken.None))
            {
                Assert.True(started.Wait(5000));
                task.Cancel();
                Assert.True(stopped);
            }

            Exception reported = null;
            using (var failing = new BackgroundTask(_ => throw new IOException("x"), e => reported = e, TimeSpan.Zero, TimeSpan.FromSeconds(5), CancellationToken.None))
                failing.Wait();
            Assert.IsType<IOException>(reported);
        }

        [Fact]
        public void AssembledStreamReadsItsStreamsInOrder()
        {
            var streams = new[] { new MemoryStream("ab".ToUtf8()), new MemoryStream(new byte[0]), new MemoryStream("cd".ToUtf8()) };
            using (var assembled = new AssembledStream(streams))
            using (var reader = new StreamReader(assembled))
            {
                Assert.Equal("abcd", reader.ReadToEnd());
                Assert.Equal(4, assembled.Position);
            }
            Assert.Throws<ObjectDisposedException>(() => streams[0].ReadByte());
        }

        [Fact]
        public void RetriesRepeatUntilSuccessAndRethrowTheLastFailure()
        {
            var calls = 0;
            Assert.Equal(3, FuncExtensions.TryMultipleTimes(() => ++calls < 3 ? throw new IOException() : calls, TimeSpan.Zero, 3));

            calls = 0;
            var logged = new List<Exception>();
            Assert.ThrowsAsync<IOException>(() => FuncExtensions.TryMultipleTimesAsync(() => { calls++; throw new IOException(); }, TimeSpan.Zero, logged.Add, 2)).Wait();
            Assert.Equal(3, calls);
        }

        [Fact]
        public void UserAgentParsesBackWhatWasBuilt()
        {
            var agent = UserAgentHelper.GenerateDriveUserAgent(3, 2, "1.2.3");

            Assert.True(UserAgentHelper.ParseUserAgent(agent, out _, out var bits, out var osCulture, out var appName,
                out var componentName, out var componentVersion, out var dotNet, out var culture));
            Assert.Equal("Windows/3.2", appName);
            Assert.Equal(Environment.Is64BitProcess ? "x64" : "x86", bits);
            Assert.Equal(CultureInfo.InstalledUICulture.Name, osCulture);
            Assert.StartsWith("CLR ", dotNet);
            Assert.Equal(CultureInfo.CurrentCulture.Name, culture);
            Assert.Equal("clr", componentName);
            Assert.Equal("1.2.3", componentVersion);

            Assert.True(UserAgentHelper.ParseUserAgent("windows/1.0;Windows NT 6.1;x64;de-DE;CLR 4.8;NDP 528040.0;de-CH;Drive;clr/4.5.6",
                out var os, out _, out _, out _, out componentName, out _, out dotNet, out culture));
            Assert.Equal("Windows 7", os);
            Assert.Equal("CLR 4.8;NDP 528040.0", dotNet);
            Assert.Equal("de-CH", culture);
            Assert.Equal("clr", componentName);
            Assert.False(UserAgentHelper.ParseUserAgent(" ", out _, out _, out _, out _, out _, out _, out _, out _));
        }

        [Fact]
        public void ExceptionHelpersUnwrapAndDescribe()
        {
            var inner = new IOException("disk");
            var aggregate = new AggregateException(new AggregateException(inner));

            Assert.Same(inner, aggregate.UnwrapAggregatedException());
            Assert.True(new AggregateException(new TaskCanceledException()).IsOperationCancelledException());
            Assert.False(aggregate.IsOperationCancelledException());
            Assert.Equal("top >>(System.Exception) a-->" + Environment.NewLine + " (System.IO.IOException) disk",
                new Exception("a", inner).ToStringWithoutStackTrace("top"));
            Assert.Contains(nameof(ExceptionHelpersUnwrapAndDescribe), Assert.Throws<IOException>(() => Rethrow(inner)).StackTrace);
        }

        private static void Rethrow(Exception e)
        {
            try { throw e; }
            catch (Exception caught) { caught.Throw(); }
        }

        [Fact]
        public void TreesFlattenBreadthFirst()
        {
            var children = new Dictionary<int, int[]> { { 1, new[] { 2, 3 } }, { 2, new[] { 4 } }, { 3, new int[0] }, { 4, new int[0] } };

            Assert.Equal(new[] { 1, 2, 3, 4 }, 1.FlattenBfs(n => children[n]));
            Assert.Equal(new[] { 2, 3, 4 }, new[] { 2, 3 }.FlattenBfs(n => children[n]));
        }
    }
}
