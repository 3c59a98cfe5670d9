// AppServer: a stand-in for the framework's application server, which is not in this repository.
// It registers its services with ServiceContainer.AddService, runs every received call through
// DirectServiceBridger, and issues and checks a token per session.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using ZENSANIA.Data.Access;
using ZENSANIA.Data.ORM;
using ZENSANIA.Distributed;
using ZENSANIA.Objects;
using ZENSANIA.Security;
using ZENSANIA.Serialization;
using ZENSANIA.Services;
using ZENSANIA.Services.Locators;
using ZENSANIA.Sockets;
using ZENSANIA.Sockets.Messages;
using Rsa = ZENSANIA.Security.Cryptography.RSA;

namespace AppServer
{
    /// <summary>
    /// The running server, started from appSettings: Socket, Remoting, Storage, Update and
    /// UpdateTcp name where it listens; DataFolder, UpdateFolder, UpdateConfig and Database name its
    /// files, relative to the program's folder.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private TcpListener listener;

        public static Server Start()
        {
            Func<string, string> setting = name => ConfigurationManager.AppSettings[name];
            Func<string, string> file = name => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, setting(name));

            ServiceContainer.AddService<ICacheService>(new CacheService());
            ServiceContainer.AddService<IDataAccessor>(new SqliteAccessor(file("Database")));
            ServiceContainer.AddService<IOrmAccessor>(new MemoryOrm());

            Server server = new Server();
            Dispatcher dispatcher = new Dispatcher();
            string[] socket = setting("Socket").Split(':');
            server.listener = new TcpListener(IPAddress.Parse(socket[0]), int.Parse(socket[1]));
            server.listener.Start();
            new Thread(() => server.Accept(dispatcher)) { IsBackground = true }.Start();
            Console.WriteLine("efir://{0}", setting("Socket"));

            UpdateService update = new UpdateService(file("UpdateFolder"), setting("UpdateConfig"));
            server.Host<IRMIService>(new RemotingService(dispatcher), setting("Remoting"));
            server.Host<IStorageService>(new StorageService(file("DataFolder")), setting("Storage"));
            server.Host<IUpdateService>(update, setting("Update"));
            server.Host<IUpdateService>(update, setting("UpdateTcp"));
            return server;
        }

        private void Host<T>(object service, string url)
        {
            ServiceHost host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(T), ServiceFactory.CreateBinding(url), url);
            host.Open();
            hosts.Add(host);
            Console.WriteLine(url);
        }

        private void Accept(Dispatcher dispatcher)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, dispatcher)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Answers each Message2 frame with a ResultValue2 frame until the client goes away.
        /// </summary>
        private static void Serve(TcpClient client, Dispatcher dispatcher)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        Message2 message = (Message2)MessageHelper.UnpackageBinary(SocketTcp.ReadFrame(stream));
                        ResultValue2 result = new ResultValue2();
                        dispatcher.Handle(message, result);
                        SocketTcp.WriteFrame(stream, Dispatcher.Pack(result));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
            foreach (ServiceHost host in hosts)
                host.Abort();
        }
    }

    /// <summary>
    /// Checks a message's token and runs its call through DirectServiceBridger. A session that sends
    /// no token gets one: the session's security code encrypted under the server's RSA key, whose XML
    /// travels as its PublicKey. A token that does not decrypt to that code is refused.
    /// </summary>
    public class Dispatcher
    {
        [ThreadStatic]
        private static Message current;

        private readonly ConcurrentDictionary<Guid, string> codes = new ConcurrentDictionary<Guid, string>();
        private readonly string key;

        public Dispatcher()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                key = rsa.ToXmlString(true);
        }

        /// <summary>
        /// The message whose call runs on this thread, for services that read the caller's session.
        /// </summary>
        public static Message Current
        {
            get { return current; }
        }

        public void Handle(Message message, ResultValue result)
        {
            current = message;
            try
            {
                if (string.IsNullOrEmpty(message.UserToken))
                {
                    string code = codes.GetOrAdd(message.SessionID, id => Guid.NewGuid().ToString("N"));
                    result.UserToken = new Token { SecurityCode = Rsa.Encrypt(code, key), PublicKey = key };
                }
                else if (!IsIssued(message.SessionID, message.UserToken))
                {
                    throw new SecurityException("The user token is not the one issued to this session.");
                }

                MethodInfo method = TypeOf(message.DeclaringType).GetMethod(message.Method, message.Parameters.Select(TypeOf).ToArray());
                result.Value = new DirectServiceBridger().InvokeMethod(TypeOf(message.ServiceType), method, message.Args);
            }
            catch (Exception e)
            {
                result.Error = e;
            }
            finally
            {
                current = null;
            }
        }

        private bool IsIssued(Guid sessionID, string userToken)
        {
            string code;
            if (!codes.TryGetValue(sessionID, out code))
                return false;
            try
            {
                return Rsa.Decrypt(userToken, key) == code;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static Type TypeOf(byte[] name)
        {
            return ClassProvider.GetType(Encoding.UTF8.GetString(name));
        }

        /// <summary>
        /// A value or error that cannot be serialized comes back as a SerializationException.
        /// </summary>
        public static byte[] Pack(ResultValue result)
        {
            try
            {
                return SerializeHelper.Serialize(result);
            }
            catch (SerializationException e)
            {
                result.Value = null;
                result.Error = new SerializationException(e.Message);
                return SerializeHelper.Serialize(result);
            }
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RemotingService : IRMIService
    {
        private readonly Dispatcher dispatcher;

        public RemotingService(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public byte[] RemotingCall(byte[] message)
        {
            ResultValue result = new ResultValue();
            dispatcher.Handle((Message)MessageHelper.UnpackageBinary(message), result);
            return Dispatcher.Pack(result);
        }
    }
}
