using ZENSANIA;
using ZENSANIA.Data;
using ZENSANIA.Loggers;
using ZENSANIA.Serialization;
using System;

namespace ExceptionHandling
{
    internal class ExceptionUnwrapper
    {
        public static Exception LogAndUnwrap(Exception exception)
        {
            // LicenseException is returned without being logged.
            if (!(exception is LicenseException))
                Logger.Error(exception);

            return Unwrap(exception);
        }

        public static Exception LogWithMessageAndUnwrap(Exception exception, string desc)
        {
            if (!(exception is LicenseException))
                Logger.Write(desc, exception);

            return Unwrap(exception);
        }

        /// <summary>
        /// Reflection wrapper exceptions are replaced by their inner exception so callers see the
        /// real cause; one without an inner exception, and any other exception, is returned
        /// unchanged.
        /// </summary>
        private static Exception Unwrap(Exception exception)
        {
            if (exception is System.Reflection.TargetInvocationException || exception is System.Reflection.TargetException || exception is System.Reflection.TargetParameterCountException)
                return exception.InnerException ?? exception;

            return exception;
        }
    }
}
