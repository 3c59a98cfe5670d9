/*
 * Creates and caches one process-wide WCF channel to an update service, choosing the binding from
 * the scheme at the start of the address. The first channel created is kept, and later calls
 * return it whatever address they pass. The cached field is read without the lock and written
 * under it.
 */
using ZENSANIA.Data;
using ZENSANIA.Distributed;
using ZENSANIA.Loggers;
using ZENSANIA.Services;
using System;
using System.ServiceModel;

namespace UpdateServices
{
    internal static class UpdateServiceFactory
    {
    
        /// <summary>
        /// Guards writes of the cached channel, both in the property setter and in the creation
        /// check.
        /// </summary>
        static  object objForLock = new object();
        static IUpdateService sUpdateService = null;
        
        private static IUpdateService UpdateService
        {
            get
            {
                return sUpdateService;
            }
            set
            {
                lock (objForLock)
                {
                    sUpdateService = value;
                }
            }
        }

        
        
        public static IUpdateService CreateUpdateService(string uri)
        {
            // A cached channel is returned at once, so the uri argument is ignored once a channel
            // exists.
            if (UpdateService != null)
                return UpdateService;

            System.ServiceModel.Channels.Binding binding = null;

            // The lowercased uri is used for scheme matching; the endpoint address is the uri as
            // given.
            string lowerUri = uri.ToLower();

            if (lowerUri.StartsWith(Literals.tcp))
            {
                var netTcpBind = new NetTcpBinding();
                // Every binding raises the message size and the string and array reader quotas to
                // 67108864 bytes (64 MiB) and turns message security off.
                netTcpBind.MaxReceivedMessageSize = 67108864;
                netTcpBind.ReaderQuotas.MaxStringContentLength = 67108864;
                netTcpBind.ReaderQuotas.MaxArrayLength = 67108864;
                netTcpBind.Security.Mode = SecurityMode.None;

                binding = netTcpBind;
            }
            else if (lowerUri.StartsWith(Literals.http))
            {
                var httpBind = new BasicHttpBinding();
                httpBind.MaxReceivedMessageSize = 67108864;
                httpBind.ReaderQuotas.MaxStringContentLength = 67108864;
                httpBind.ReaderQuotas.MaxArrayLength = 67108864;
                httpBind.Security.Mode = BasicHttpSecurityMode.None;
                binding = httpBind;
            }
            else if (lowerUri.StartsWith(Literals.msmq))
            {
                var netMsmqBind = new NetMsmqBinding();
                netMsmqBind.MaxReceivedMessageSize = 67108864;
                netMsmqBind.ReaderQuotas.MaxStringContentLength = 67108864;
                netMsmqBind.ReaderQuotas.MaxArrayLength = 67108864;
                netMsmqBind.Security.Mode = NetMsmqSecurityMode.None;
                binding = netMsmqBind;
            }
            else if (lowerUri.StartsWith(Literals.msmqAlt))
            {
                // Second scheme prefix, mapped to the same queued binding as the branch above.
                var netMsmqBind = new NetMsmqBinding();
                netMsmqBind.MaxReceivedMessageSize = 67108864;
                netMsmqBind.ReaderQuotas.MaxStringContentLength = 67108864;
                netMsmqBind.ReaderQuotas.MaxArrayLength = 67108864;
                netMsmqBind.Security.Mode = NetMsmqSecurityMode.None;
                binding = netMsmqBind;
            }
            else
                throw new Exception(strings.NotSupportUri);

            // Any other scheme has already thrown by now, so nothing is cached for it.
            ChannelFactory<IUpdateService> cf = new ChannelFactory<IUpdateService>(binding, uri);

            // Concurrent first calls may each build a factory, but only the first makes a channel,
            // and every caller gets that one.
            lock (objForLock)
            {
                if (UpdateService == null)
                    UpdateService = cf.CreateChannel();
            }

            // Reads the field directly; by now it holds the channel from whichever call first got
            // the lock.
            return sUpdateService;
        }
    }
}
