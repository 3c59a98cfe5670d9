using System;
using System.Collections.Generic;
using System.ServiceModel;
using ZENSANIA.Security;
using ZENSANIA.Serialization;

namespace ZENSANIA.Services
{
    /// <summary>
    /// One service call as it travels to the server; types travel as Type.GetBytes gives them.
    /// </summary>
    [Serializable]
    public class Message
    {
        public byte[] ServiceType { get; set; }

        public string Method { get; set; }

        public byte[] DeclaringType { get; set; }

        /// <summary>
        /// The method's parameter types, in declaration order.
        /// </summary>
        public List<byte[]> Parameters { get; } = new List<byte[]>();

        public object[] Args { get; set; }

        public Guid SessionID { get; set; }

        public object DataSet { get; set; }

        public string Mac { get; set; }

        public string IPAddress { get; set; }

        public string UserToken { get; set; }
    }

    /// <summary>
    /// The server's answer: the call's value or its error, and a token when one was issued.
    /// </summary>
    [Serializable]
    public class ResultValue
    {
        public object Value { get; set; }

        public Exception Error { get; set; }

        public Token UserToken { get; set; }
    }

    public static class MessageHelper
    {
        public static byte[] PackageBinary(Message message)
        {
            return SerializeHelper.Serialize(message);
        }

        public static object UnpackageBinary(byte[] data)
        {
            return SerializeHelper.Deserialize(data);
        }
    }

    public interface ICacheService
    {
        void Set(string key, byte[] value);

        byte[] Get(string key);

        void Remove(string key);

        bool Exist(string key);

        /// <summary>
        /// Bytes held by the cached values.
        /// </summary>
        double Memory();

        int Count();
    }

    [ServiceContract]
    public interface IStorageService
    {
        [OperationContract]
        bool FileIsExists(string organization, string directory, string fileName);

        [OperationContract]
        byte[] GetFile(string organization, string directory, string fileName);

        [OperationContract]
        void SaveFile(string organization, string directory, string fileName, byte[] data);

        [OperationContract]
        void DeleteFile(string organization, string directory, string fileName);
    }

    /// <summary>
    /// The remoting web service: a packed Message in, a packed ResultValue out.
    /// </summary>
    [ServiceContract]
    public interface IRMIService
    {
        [OperationContract]
        byte[] RemotingCall(byte[] message);
    }
}
