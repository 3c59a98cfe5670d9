using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using ZENSANIA.Sessions;

namespace ZENSANIA
{
    /// <summary>
    /// The running application; when it has a session, that session's ID and data set travel with
    /// every remote call.
    /// </summary>
    public class Application
    {
        public static Application Instance { get; set; }

        public ISession Session { get; set; }
    }

    /// <summary>
    /// Facts about this machine that travel with every remote call; they are read once.
    /// </summary>
    public static class Environment
    {
        private static readonly NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        private static readonly string macAddress = nic == null ? string.Empty : nic.GetPhysicalAddress().ToString();

        private static readonly string ipAddress = nic == null ? string.Empty : nic.GetIPProperties().UnicastAddresses
            .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(a => a.Address.ToString()).FirstOrDefault() ?? string.Empty;

        public static string GetMacAddress()
        {
            return macAddress;
        }

        public static string GetIPAddress()
        {
            return ipAddress;
        }
    }

    [Serializable]
    public class LicenseException : Exception
    {
    }

    public static class TypeExtensions
    {
        /// <summary>
        /// The assembly-qualified name as UTF-8, the form in which a type travels in a message.
        /// </summary>
        public static byte[] GetBytes(this Type type)
        {
            return Encoding.UTF8.GetBytes(type.AssemblyQualifiedName);
        }

        public static string GetAssemblyName(this Type type)
        {
            return type.Assembly.GetName().Name;
        }
    }
}
