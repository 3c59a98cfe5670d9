using System;
using System.IO;
using System.Net.Sockets;
using ZENSANIA.Loggers;
using ZENSANIA.Services;
using ZENSANIA.Sockets.Messages;

namespace ZENSANIA.Sockets
{
    /// <summary>
    /// One TCP connection to the server. A message and its reply each travel as a frame: a 4-byte
    /// length, then the packed bytes.
    /// </summary>
    public class SocketTcp
    {
        private TcpClient client;

        public string IPAddress { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Send and receive timeout in milliseconds; 0 waits for ever.
        /// </summary>
        public int Timeout { get; set; }

        public LogWorker Logger { get; set; }

        public bool IsClosed
        {
            get { return client == null || !client.Connected; }
        }

        public void Connect()
        {
            client = new TcpClient();
            client.Connect(IPAddress, Port);
        }

        /// <summary>
        /// A failed exchange closes the connection, so the pool connects it again next time.
        /// </summary>
        public object Invoke(Message2 message)
        {
            try
            {
                client.SendTimeout = client.ReceiveTimeout = Timeout;
                NetworkStream stream = client.GetStream();
                WriteFrame(stream, MessageHelper.PackageBinary(message));
                return MessageHelper.UnpackageBinary(ReadFrame(stream));
            }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Write("Error", e);
                client.Close();
                throw;
            }
        }

        public static void WriteFrame(Stream stream, byte[] data)
        {
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Throws EndOfStreamException when the connection ends first.
        /// </summary>
        public static byte[] ReadFrame(Stream stream)
        {
            return ReadExactly(stream, BitConverter.ToInt32(ReadExactly(stream, 4), 0));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(data, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
            }
            return data;
        }
    }

    [Serializable]
    public class ConnectException : Exception
    {
        public ConnectException(string message)
            : base(message)
        {
        }
    }
}

namespace ZENSANIA.Sockets.Messages
{
    [Serializable]
    public class Message2 : Message
    {
        public Guid InvokeID { get; } = Guid.NewGuid();
    }

    [Serializable]
    public class ResultValue2 : ResultValue
    {
    }
}
