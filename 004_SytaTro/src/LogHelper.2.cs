using System;
using log4net;
using log4net.Config;

namespace SytaTro
{
    /// <summary>
    /// Each method writes to the console as well as to log4net, so the message shows even when no
    /// appender is configured.
    /// </summary>
    public static class LogHelper
    {
        #region Méthodes d'extension de log
        public static void LogInfo(this ILog log, string message)
        {
            Console.WriteLine(message);
            log.Info(message);
        }

        public static void LogInfoFormat(this ILog log, string message, params object[] args)
        {
            // The message is a composite format string, so literal braces in it must be doubled or
            // both writers throw.
            Console.WriteLine(message, args);
            log.InfoFormat(message, args);
        }

        public static void LogWarning(this ILog log, string message)
        {
            Console.WriteLine("WARNING: " + message);
            log.Warn(message);
        }

        public static void LogWarningFormat(this ILog log, string message, params object[] args)
        {
            Console.WriteLine("WARNING: " + message, args);
            log.WarnFormat(message, args);
        }

        public static void LogError(this ILog log, Exception exception)
        {
            // Only the message reaches the console; the log4net entry keeps the full exception.
            Console.WriteLine("ERROR: " + exception.Message);
            log.Error(exception);
        }

        public static void LogError(this ILog log, string message)
        {
            Console.WriteLine("ERROR: " + message);
            log.Error(message);
        }

        public static void LogErrorFormat(this ILog log, string message, params object[] args)
        {
            Console.WriteLine("ERROR: " + message, args);
            log.ErrorFormat(message, args);
        }
        #endregion

    }
}
