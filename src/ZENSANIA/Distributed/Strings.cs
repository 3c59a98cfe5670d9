/*
 * Constant texts for the info log category, call tracing and the errors raised for a bad or
 * unreachable service address.
 */
namespace ZENSANIA.Distributed
{
    internal static class Strings
    {
        internal const string LOG_INFO = "Info";
        internal const string EMBED_SERVICE_TRACE_INVOKING_TOKEN = "Invoking {0}: {1} [{2}]";
        /// <summary>
        /// Unlike the invoking form, this one takes a fourth argument, the elapsed milliseconds, so
        /// callers must pass four values.
        /// </summary>
        internal const string EMBED_SERVICE_TRACE_INVOKED_TOKEN2 = "Invoked {0}: {1} [{2}] in {3} ms";
        internal const string AppServiceUnobtainable = "The application server cannot be reached.";
        internal const string ServiceNotRecognized = "The service address is not an efir:// address.";
        internal const string ServiceEmptyAddress = "The service address names no host and port.";
        internal const string ServiceInvalidPort = "The service address's port is not a number.";
    }
}
