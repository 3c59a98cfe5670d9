/*
 * Runs the library's service bridgers end to end against the application server that
 * TestServer.Start brings up, over efir sockets (SocketBridger, CachedClient) and over the
 * remoting service (ServiceBridger). ServiceContainer.GetService returns a proxy for an interface,
 * and each call on it travels through the given bridger to the server, where the session's token
 * is checked and the call is run. The Theory tests take both transports from Bridgers(), so each
 * check runs once per transport. TestServer.UseSession sets the session and dataset that calls
 * made inside its using block carry.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using SocketPooling;
using ZENSANIA.Distributed;
using ZENSANIA.Services;
using ZENSANIA.Sockets;
using Xunit;

namespace ZENSANIA.Tests
{
    public class BridgeTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so this runs before each test.
        /// </summary>
        public BridgeTests()
        {
            TestServer.Start();
        }

        [Fact]
        public void CachedClientKeepsValuesOnTheServer()
        {
            // The server's cache outlives a single test and other tests put keys in it, so the
            // count is taken first and the later check is relative to it.
            var client = new CachedClient { Url = TestServer.SocketUrl, Timeout = 5000 };
            int count = client.Count();

            client.Set("cache.bytes", new byte[] { 1, 2, 3 });
            client.SetString("cache.text", "zensania");
            client.SetObject("cache.object", new List<int> { 4, 5 });
            client.Set<DateTime>("cache.xml", new DateTime(2026, 12, 13));

            Assert.Equal(new byte[] { 1, 2, 3 }, client.Get("cache.bytes"));
            Assert.Equal("zensania", client.GetString("cache.text"));
            Assert.Equal(new List<int> { 4, 5 }, client.GetObject("cache.object"));
            Assert.Equal(new DateTime(2026, 12, 13), client.Get<DateTime>("cache.xml"));
            Assert.Equal(count + 4, client.Count());
            // 11 is the 3 raw bytes plus the 8 characters of "zensania"; the other two values can
            // only add to it.
            Assert.True(client.Memory() >= 11);

            // Removing one key leaves the others, as the next two checks show.
            client.Remove("cache.bytes");
            Assert.False(client.Exist("cache.bytes"));
            Assert.True(client.Exist("cache.text"));
        }

        [Fact]
        public void ServiceBridgerReachesTheCacheThroughTheRemotingService()
        {
            // The bridger finds its endpoint by the configured name "Remoting", so these calls go
            // through the server's remoting service, not a socket.
            var cache = ServiceContainer.GetService<ICacheService>(new ServiceBridger { ServiceName = "Remoting" });

            cache.Set("remoting.key", new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, cache.Get("remoting.key"));
            Assert.True(cache.Exist("remoting.key"));
        }

        /// <summary>
        /// Each array is one argument set for a Theory, so every test that uses this member runs
        /// once with "socket" and once with "remoting".
        /// </summary>
        public static IEnumerable<object[]> Bridgers()
        {
            yield return new object[] { "socket" };
            yield return new object[] { "remoting" };
        }

        /// <summary>
        /// Logging is off unless asked for, so only the logging test writes to Trace.
        /// </summary>
        private static IServiceBridger Bridger(string kind, bool logging = false)
        {
            if (kind == "socket")
                return new SocketBridger { Url = TestServer.SocketUrl, EnableLogging = logging };
            return new ServiceBridger { ServiceName = "Remoting", EnableLogging = logging };
        }

        [Theory]
        [MemberData(nameof(Bridgers))]
        public void TheSessionTravelsWithEachCall(string kind)
        {
            var bridger = Bridger(kind);
            var probe = ServiceContainer.GetService<IProbe>(bridger);
            Guid own = kind == "socket" ? ((SocketBridger)bridger).SessionID : ((ServiceBridger)bridger).SessionID;

            // With no session set, the call carries the bridger's own SessionID and no dataset, so
            // the probe reports that id and null.
            Assert.Equal(own, probe.SessionID());
            Assert.Null(probe.DataSet());

            Guid id = Guid.NewGuid();
            using (TestServer.UseSession(id, "org1"))
            {
                // A fresh bridger made inside the block sends the session and dataset set there
                // instead of its own.
                probe = ServiceContainer.GetService<IProbe>(Bridger(kind));
                Assert.Equal(id, probe.SessionID());
                Assert.Equal("org1", probe.DataSet());
            }
        }

        [Theory]
        [MemberData(nameof(Bridgers))]
        public void TheIssuedTokenIsSentBackAndChecked(string kind)
        {
            // The probe is made once, outside both sessions, so its bridger keeps the token from
            // its first answered call.
            var probe = ServiceContainer.GetService<IProbe>(Bridger(kind));

            using (TestServer.UseSession(Guid.NewGuid(), null))
            {
                // The first call sends no token, so the server issues one for this session; the
                // second sends it back and is accepted because it decrypts to this session's code.
                Assert.Equal("first", probe.Echo("first"));
                Assert.Equal("second", probe.Echo("second"));
            }

            // The bridger still sends the token that the first session was issued.
            using (TestServer.UseSession(Guid.NewGuid(), null))
                Assert.Throws<SecurityException>(() => probe.Echo("third"));
        }

        [Theory]
        [MemberData(nameof(Bridgers))]
        public void LoggingWritesTheInvokingAndInvokedLines(string kind)
        {
            // The listener joins the global Trace.Listeners and is removed in finally, so a
            // failing call cannot leave it collecting later tests' output.
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                ServiceContainer.GetService<IProbe>(Bridger(kind, logging: true)).Echo("hi");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            string[] lines = log.ToString().Split(new[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries drops the empty piece after the last newline, leaving one
            // Invoking line written before the call and one Invoked line after it.
            Assert.Equal(2, lines.Length);
            // The remoting bridger's lines are made of hidden strings, so they stay empty here.
            if (kind == "socket")
            {
                Assert.StartsWith("Info: Invoking ZENSANIA.Tests.IProbe: Echo(hi)", lines[0]);
                Assert.StartsWith("Info: Invoked ZENSANIA.Tests.IProbe: Echo(hi)", lines[1]);
            }
        }

        [Theory]
        [MemberData(nameof(Bridgers))]
        public void AServiceExceptionReachesTheCallerAsItsOwnType(string kind)
        {
            var probe = ServiceContainer.GetService<IProbe>(Bridger(kind));

            // Assert.Throws demands the exact type, so the server's ArgumentException must come
            // back as itself with its message, not wrapped.
            Assert.Equal("refused", Assert.Throws<ArgumentException>(() => probe.Fail("refused")).Message);
        }

        [Theory]
        [InlineData("http://127.0.0.1:18730/cache@app", Strings.ServiceNotRecognized)]
        [InlineData("efir://127.0.0.1/cache@app", Strings.ServiceEmptyAddress)]
        [InlineData("efir://127.0.0.1:port/cache@app", Strings.ServiceInvalidPort)]
        public void AWrongUrlIsRefused(string url, string message)
        {
            // The cases are a scheme other than efir, an efir address with no port and a port that
            // is not a number; Assert.Throws<Exception> requires exactly System.Exception with the
            // matching message.
            var probe = ServiceContainer.GetService<IProbe>(new SocketBridger { Url = url });

            Assert.Equal(message, Assert.Throws<Exception>(() => probe.Echo("x")).Message);
        }

        [Fact]
        public void ACallThatTheLocalServiceCannotTakeKeepsItsCause()
        {
            var probe = ServiceContainer.GetService<IProbe>(new DirectServiceBridger());

            // The TargetException from running the call locally must reach the caller as itself,
            // not wrapped in another exception.
            Assert.Throws<TargetException>(() => ((ICacheService)probe).Count());
        }

        [Fact]
        public void AServerThatIsNotListeningCannotBeReached()
        {
            // Every address shares one socket pool (its key is a hidden string): take out the open
            // sockets, so that this call connects.
            while (!SocketPool.GetInstance().AcquireSocket(string.Empty, 0).IsClosed)
            {
            }
            // With the pool emptied, the bridger has to open a new connection to this port, where
            // nothing listens, and the failure comes back as a ConnectException.
            var probe = ServiceContainer.GetService<IProbe>(new SocketBridger { Url = "efir://127.0.0.1:18739/cache@app" });

            Assert.Equal(Strings.AppServiceUnobtainable, Assert.Throws<ConnectException>(() => probe.Echo("x")).Message);
        }

        [Fact]
        public void ServiceBridgersToOneServiceHashAlikeAndAnUnknownNameIsRefused()
        {
            // Two separate bridgers with the same ServiceName hash alike, so the hash follows
            // their settings, not their identity.
            Assert.Equal(new ServiceBridger { ServiceName = "Remoting" }.GetHashCode(), new ServiceBridger { ServiceName = "Remoting" }.GetHashCode());

            // GetService does not check the name; the first call fails with a
            // ConfigurationErrorsException whose message names the missing service.
            var probe = ServiceContainer.GetService<IProbe>(new ServiceBridger { ServiceName = "Nowhere" });
            Assert.Contains("Nowhere", Assert.Throws<ConfigurationErrorsException>(() => probe.Echo("x")).Message);
        }
    }
}
