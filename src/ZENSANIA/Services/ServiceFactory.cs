/*
 * Turns a service name into a WCF client. ServiceConfig reads the service's address from
 * appSettings; ServiceFactory chooses a binding from that address's scheme and opens a channel to
 * it. Every GetService call builds a new ChannelFactory and a new channel.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace ZENSANIA.Services.Locators
{
    public interface IServiceInfo
    {
        string Url { get; }
    }

    public static class ServiceConfig
    {
        /// <summary>
        /// The service's address is the appSettings value under its name.
        /// </summary>
        public static IServiceInfo GetServiceInfo(string name)
        {
            string url = ConfigurationManager.AppSettings[name];
            // Null and empty both throw, so a missing key and a key with an empty value fail
            // alike, before any binding or channel is built.
            if (string.IsNullOrEmpty(url))
                throw new ConfigurationErrorsException(string.Format("appSettings give no address for the service '{0}'.", name));
            return new ServiceInfo(url);
        }

        private class ServiceInfo : IServiceInfo
        {
            public ServiceInfo(string url)
            {
                Url = url;
            }

            public string Url { get; private set; }

            /// <summary>
            /// Two infos are equal when their addresses match, whichever service name they were
            /// read under.
            /// </summary>
            public override bool Equals(object obj)
            {
                ServiceInfo other = obj as ServiceInfo;
                return other != null && other.Url == Url;
            }

            public override int GetHashCode()
            {
                // Url is never null here, because GetServiceInfo rejects a null or empty address
                // before building a ServiceInfo.
                return Url.GetHashCode();
            }
        }
    }

    /// <summary>
    /// WCF channels to the server's services.
    /// </summary>
    public static class ServiceFactory
    {
        public static T GetService<T>(string name)
        {
            return GetService<T>(ServiceConfig.GetServiceInfo(name));
        }

        public static T GetService<T>(IServiceInfo info)
        {
            // The same URL both chooses the binding and becomes the channel's endpoint address.
            return new ChannelFactory<T>(CreateBinding(info.Url), info.Url).CreateChannel();
        }

        /// <summary>
        /// NetTcpBinding for net.tcp:// addresses, BasicHttpBinding otherwise; security off and
        /// 64 MB quotas, on both ends.
        /// </summary>
        public static Binding CreateBinding(string url)
        {
            // The quotas let a single string or array inside a message reach the same size as the
            // whole message, so one large byte array, such as a file, fits.
            XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = 67108864, MaxArrayLength = 67108864 };
            if (url.StartsWith("net.tcp://", StringComparison.OrdinalIgnoreCase))
                return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 67108864, ReaderQuotas = quotas };
            return new BasicHttpBinding(BasicHttpSecurityMode.None) { MaxReceivedMessageSize = 67108864, ReaderQuotas = quotas };
        }
    }
}
