/*
 * Sends every log line through one shared LogWorker to System.Diagnostics.Trace, with the category
 * passed on as Trace's category; Error logs an exception under "Error".
 */
using System;
using System.Diagnostics;

namespace ZENSANIA.Loggers
{
    /// <summary>
    /// The library's log: every line goes to System.Diagnostics.Trace through one worker.
    /// </summary>
    public static class Logger
    {
        private static readonly LogWorker worker = new LogWorker();

        public static LogWorker GetWorker()
        {
            return worker;
        }

        public static void Write(string category, object message)
        {
            worker.Write(category, message);
        }

        public static void Error(Exception exception)
        {
            worker.Write("Error", exception);
        }
    }

    public class LogWorker
    {
        public void Write(string category, object message)
        {
            // Trace writes the category, a colon, then the message's ToString(), so an exception
            // is logged with its type, message and stack trace.
            Trace.WriteLine(message, category);
        }
    }
}
