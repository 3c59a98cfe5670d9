/*
 * Tests UpdateServiceFactory over HTTP and net.tcp, and the SOAP client in its own AppDomain.
 * Before each test the factory's static cached channel is cleared. Two files are then written with
 * fixed timestamps, and the assertions read them back as the update time, file counts, config text
 * and file bytes. The factory keeps the first channel it creates, so an unsupported address fails
 * only while no channel is cached.
 */
using System;
using System.IO;
using System.Reflection;
using UpdateServices;
using Xunit;

namespace ZENSANIA.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// WriteAllText does not create directories, so this folder must already exist.
        /// </summary>
        private static readonly string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates");

        public UpdateTests()
        {
            TestServer.Start();
            // The factory keeps its first channel for the process: each test starts without one.
            typeof(UpdateServiceFactory).GetField("sUpdateService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            File.WriteAllText(Path.Combine(folder, "update.config"), "<update version=\"2\" />");
            File.WriteAllBytes(Path.Combine(folder, "app.bin"), new byte[] { 7, 8 });
            // The config file is given the older timestamp and app.bin the newer one; the update
            // time reported is app.bin's.
            File.SetLastWriteTime(Path.Combine(folder, "update.config"), new DateTime(2026, 1, 1));
            File.SetLastWriteTime(Path.Combine(folder, "app.bin"), new DateTime(2026, 6, 1));
        }

        [Fact]
        public void TheUpdateServiceAnswersOverHttp()
        {
            var service = UpdateServiceFactory.CreateUpdateService("http://127.0.0.1:18733/update");

            Assert.Equal(new DateTime(2026, 6, 1), service.GetSmartUpdateTime());
            // A time between the two timestamps counts only app.bin, the newer file.
            Assert.Equal(1, service.GetSmartFileCount(new DateTime(2026, 3, 1)));
            Assert.Equal("<update version=\"2\" />", service.GetSmartUpdateConfig());
            Assert.Equal(new byte[] { 7, 8 }, service.DownloadSmartFile("app.bin"));
        }

        [Fact]
        public void NetTcpAnswersTooAndTheFirstChannelIsKept()
        {
            // The upper-case scheme is still accepted; from the earliest possible time, both files
            // count.
            var service = UpdateServiceFactory.CreateUpdateService("NET.TCP://127.0.0.1:18734/update");

            Assert.Equal(2, service.GetSmartFileCount(DateTime.MinValue));
            // The cached channel is returned even for a scheme the factory otherwise refuses.
            Assert.Same(service, UpdateServiceFactory.CreateUpdateService("ftp://127.0.0.1/update"));
        }

        [Fact]
        public void TheSoapClientConstructsAndKeepsItsAddressAndCredentials()
        {
            // Under Mono the SOAP client starts System.Web's runtime, which takes over the test host's
            // configuration, so it runs in a domain of its own.
            var domain = AppDomain.CreateDomain("soap", null, AppDomain.CurrentDomain.SetupInformation);
            // The domain is unloaded even when the callback fails.
            try { domain.DoCallBack(UseTheSoapClient); }
            finally { AppDomain.Unload(domain); }
        }

        private static void UseTheSoapClient()
        {
            var client = new SmartUpdate.SmartUpdateClient();
            // A new client starts with an empty URL and without default credentials.
            Assert.Equal(string.Empty, client.GetServiceUrl());
            Assert.False(client.IsUsingDefaultCredentials());

            client.SetServiceUrl("http://127.0.0.1:18733/update");
            client.SetUseDefaultCredentials(true);
            Assert.Equal("http://127.0.0.1:18733/update", client.GetServiceUrl());
            Assert.True(client.IsUsingDefaultCredentials());
        }

        [Fact]
        public void AnAddressOfNoKnownSchemeIsRefused()
        {
            // With no cached channel, an unknown scheme throws plain Exception carrying the
            // NotSupportUri resource text.
            Assert.Equal(strings.NotSupportUri, Assert.Throws<Exception>(() => UpdateServiceFactory.CreateUpdateService("ftp://127.0.0.1/update")).Message);
        }
    }
}
