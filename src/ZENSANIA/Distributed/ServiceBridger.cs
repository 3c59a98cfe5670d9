/*
 * Turns a local method call into a binary message, sends it to a remote service and returns the
 * value from the reply. Both InvokeMethod overloads reach InvokeMethodEx, which records the
 * service type, method name, declaring type, parameter types and arguments, times the call and
 * logs it when EnableLogging is set. SendMessage adds session, machine and user-token data, packs
 * the message, passes the bytes to remotingCall, unpacks the reply and rethrows any error it
 * carries. A user token received in one reply is kept on the instance and sent with later calls.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using ArgumentFormatting;
using ZENSANIA.Loggers;
using ZENSANIA.Security;
using ZENSANIA.Security.Cryptography;
using ZENSANIA.Services;
using ZENSANIA.Services.Locators;
using ZENSANIA.Sessions;

namespace ZENSANIA.Distributed
{
    public sealed class ServiceBridger : IServiceBridger
    {
        /// <summary>
        /// Set once by the static constructor and copied into ServiceName by each new instance.
        /// </summary>
        private static readonly string defaultServiceName;
        /// <summary>
        /// Not assigned anywhere in this class, so while it stays null remotingCall and GetHashCode
        /// resolve the service by ServiceName.
        /// </summary>
        private IServiceInfo serviceInfo;
        /// <summary>
        /// Set from the last reply that carried a token; while null, no user token goes out.
        /// </summary>
        private Token token;
        private string userToken;
        /// <summary>
        /// A new Guid per instance; SendMessage overwrites the message's copy whenever an
        /// application session exists.
        /// </summary>
        private Guid sessionID;
        private string serviceName;
        private bool enableLogging;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ServiceBridger()
        {
            this.userToken = string.Empty;
            this.sessionID = Guid.NewGuid();
            this.ServiceName = defaultServiceName;
        }

        public string ServiceName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.serviceName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.serviceName = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object InvokeMethod(MethodBase method, object[] args)
        {
            // The method's declaring type is used as the service type.
            return InvokeMethod(method.DeclaringType, method, args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object InvokeMethod(Type serviceType, MethodBase method, object[] args)
        {
            return InvokeMethodEx(serviceType, method, args);
        }

        public bool EnableLogging
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.enableLogging; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.enableLogging = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object InvokeMethodEx(Type serviceType, MethodBase method, object[] args)
        {
            // The formatted arguments stay null unless logging is on.
            object argsStr = null;
            // Arguments are formatted only for logging, so with logging off the reports carry a
            // null argument text.
            if (this.EnableLogging)
                argsStr = MethodArgumentFormatter.FormatMethodCall(method, args);

            string methodReport = string.Format(ResourceManager.StringTable.rPJwvgtCqq(18), serviceType.FullName, argsStr);

            if (this.EnableLogging)
                Logger.Write(ResourceManager.StringTable.rPJwvgtCqq(60), methodReport);

            // Timing spans building the message, the remote call and handling the reply.
            Stopwatch watch = new Stopwatch();

            watch.Start();

            Message message = new Message();
            // Types travel as bytes; parameter types are added in declaration order, one entry per
            // parameter, beside the raw argument array.
            message.ServiceType = serviceType.GetBytes();
            message.Method = method.Name;
            message.DeclaringType = method.DeclaringType.GetBytes();
            ParameterInfo[] parameters = method.GetParameters();
            message.Args = args;

            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo parameter = parameters[i];
                message.Parameters.Add(parameter.ParameterType.GetBytes());
            }

            message.SessionID = this.SessionID;

            ResultValue result = null;

            // The finally block logs elapsed time even when SendMessage throws, including for an
            // error returned by the remote side.
            try
            {
                result = SendMessage(message);
            }
            finally
            {
                watch.Stop();

                if (this.EnableLogging)
                {
                    string elapsedReport = string.Format(ResourceManager.StringTable.rPJwvgtCqq(86), serviceType.FullName, argsStr, watch.ElapsedMilliseconds);
                    Logger.Write(ResourceManager.StringTable.rPJwvgtCqq(144), elapsedReport);
                }
            }

            // Reached only when SendMessage returned, so result is set here.
            return result.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ResultValue SendMessage(Message message)
        {
            ISession session = null;

            // Session ID and data replace the instance values only when both an application
            // instance and its session exist.
            if (ZENSANIA.Application.Instance != null)
            {
                session = ZENSANIA.Application.Instance.Session;

                if (session != null)
                {
                    message.SessionID = session.ID;
                    message.DataSet = session.DataSet;
                }
            }

            message.Mac = ZENSANIA.Environment.GetMacAddress();
            message.IPAddress = ZENSANIA.Environment.GetIPAddress();

            // The check is on token but userToken is what is sent: until a reply carries a token,
            // userToken stays empty and is not attached.
            if (this.token != null)
                message.UserToken = this.userToken;

            byte[] result = MessageHelper.PackageBinary(message);
            result = remotingCall(result);

            ResultValue resultValue = MessageHelper.UnpackageBinary(result) as ResultValue;

            // A remote error is thrown here, so the caller of InvokeMethod sees it after the
            // timing is logged.
            if (resultValue.Error != null)
                throw resultValue.Error;

            if (resultValue.UserToken != null)
            {
                this.token = resultValue.UserToken;
                // The security code is decrypted and re-encrypted with the token's public key; the
                // result becomes the UserToken sent on later calls.
                string plainText = RSA.Decrypt(this.token.SecurityCode, this.token.PublicKey);
                this.userToken = RSA.Encrypt(plainText, this.token.PublicKey);
            }

            return resultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] remotingCall(byte[] messages)
        {
            IRMIService service = null;

            // A stored service description takes priority; otherwise the service is looked up by
            // its name.
            if (this.serviceInfo == null)
                service  = ServiceFactory.GetService<IRMIService>(this.ServiceName);
            else
                service = ServiceFactory.GetService<IRMIService>(this.serviceInfo);
                        
            try
            {
                return service.RemotingCall(messages);
            }
            catch (ProtocolException e)
            {
                Logger.Error(e);
                throw e;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {

        }

        public Guid SessionID { [MethodImpl(MethodImplOptions.NoInlining)] get { return sessionID; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Bridgers for the same service configuration get equal hashes; without stored info
            // each call looks the configuration up by ServiceName.
            if (serviceInfo != null)
                return serviceInfo.GetHashCode();

            IServiceInfo info = ServiceConfig.GetServiceInfo(ServiceName);

            return info.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ServiceBridger()
        {
            // The default service name comes from the string table, before any instance is built.
            defaultServiceName = ResourceManager.StringTable.rPJwvgtCqq(170);
        }
    }
}
