/*
 * Extension methods on a log4net ILog that first echo each message to the console and then pass it
 * to the logger at the matching level. The console copy of warnings and errors gets a prefix, but
 * the logger receives the message without it.
 */
using System;
using log4net;

namespace SytaTro
{
    /// <summary>
    /// log méthode d'extension spécifique
    /// </summary>
    public static class LogHelper
    {
        public static void LogInfo(this ILog log, String message)
        {
            Console.WriteLine(message);
            log.Info(message);
        }

        public static void LogInfoFormat(this ILog log, String message, params object[] args)
        {
            // Both outputs treat message as a composite format string, so literal braces must be
            // doubled; for example "{0} of {1}" with 3 and 5 gives "3 of 5".
            Console.WriteLine(message, args);
            log.InfoFormat(message, args);
        }

        public static void LogWarning(this ILog log, String message)
        {
            Console.WriteLine("WARNING: " + message);
            log.Warn(message);
        }

        public static void LogWarningFormat(this ILog log, String message, params object[] args)
        {
            Console.WriteLine("WARNING: " + message, args);
            log.WarnFormat(message, args);
        }

        public static void LogError(this ILog log, Exception exception)
        {
            // The console shows only the exception's Message, while the logger receives the whole
            // exception object.
            Console.WriteLine("ERROR: " + exception.Message);
            log.Error(exception);
        }

        public static void LogError(this ILog log, String message)
        {
            Console.WriteLine("ERROR: " + message);
            log.Error(message);
        }

        public static void LogErrorFormat(this ILog log, String message, params object[] args)
        {
            Console.WriteLine("ERROR: " + message, args);
            log.ErrorFormat(message, args);
        }
    }
}
