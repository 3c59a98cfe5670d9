using System;
using ZENSANIA.Services;
using ZENSANIA.Sessions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENSANIA.Tests
{
    /// <summary>
    /// AppServer, started once in the tests' process from their App.config, whose appSettings also
    /// name its services for the library.
    /// </summary>
    internal static class TestServer
    {
        private static readonly Lazy<AppServer.Server> server = new Lazy<AppServer.Server>(AppServer.Server.Start);

        public const string SocketUrl = "efir://127.0.0.1:18730";

        public static void Start()
        {
            ServiceContainer.AddService<IProbe>(new Probe());
            GC.KeepAlive(server.Value);
        }

        /// <summary>
        /// Sets Application.Instance with a session until the result is disposed.
        /// </summary>
        public static IDisposable UseSession(Guid id, object dataSet)
        {
            Application.Instance = new Application { Session = new Session { ID = id, DataSet = dataSet } };
            return new Unset();
        }

        private class Session : ISession
        {
            public Guid ID { get; set; }

            public object DataSet { get; set; }
        }

        private class Unset : IDisposable
        {
            public void Dispose()
            {
                Application.Instance = null;
            }
        }
    }

    /// <summary>
    /// A service of the tests', run by AppServer, that answers with what reached it.
    /// </summary>
    public interface IProbe
    {
        Guid SessionID();

        object DataSet();

        string Echo(string text);

        void Fail(string message);
    }

    public class Probe : IProbe
    {
        public Guid SessionID()
        {
            return AppServer.Dispatcher.Current.SessionID;
        }

        public object DataSet()
        {
            return AppServer.Dispatcher.Current.DataSet;
        }

        public string Echo(string text)
        {
            return text;
        }

        public void Fail(string message)
        {
            throw new ArgumentException(message);
        }
    }
}
