/*
 * Constants for the address prefixes that choose the update service's binding, and the message for
 * an address that matches none of them.
 */
namespace UpdateServices
{
    /// <summary>
    /// Address prefixes that choose the update service's binding.
    /// </summary>
    internal static class Literals
    {
        internal const string tcp = "net.tcp://";
        internal const string http = "http://";
        internal const string msmq = "net.msmq://";
        internal const string msmqAlt = "msmq.formatname:";
    }

    internal static class strings
    {
        /// <summary>
        /// This text names the same four prefixes as Literals, so adding or removing a prefix there
        /// needs this message changed too.
        /// </summary>
        internal const string NotSupportUri = "The update service address must begin with net.tcp://, http://, net.msmq:// or msmq.formatname:.";
    }
}
