/*
 * Keeps one static log writer, opened in append mode under the application cache path, and offers
 * plain and timestamped line writers. Every write is skipped while the writer is not open, so
 * logging before LoggerInitialize or after LoggerDispose does nothing.
 */
using System;
using System.IO;

namespace TorviVio.Internal
{
    internal class Logger
    {
        private static StreamWriter s_logger;

        public static void LoggerInitialize()
        {
            // Repeated calls keep the first writer. The file is opened for appending, so lines
            // from earlier runs remain.
            if (s_logger == null)
            {
                string logFilePath = Path.Combine(Configurator.GetSingleton().AppCachePath, "Statis.log");
                s_logger = new StreamWriter(logFilePath, true);
            }
        }

        public static void LoggerDispose()
        { 
            if(s_logger != null)
            {
                // Disposing the writer flushes any buffered lines to the file. The field is
                // cleared so that a later LoggerInitialize can reopen the file.
                s_logger.Dispose();
                s_logger = null;
            }
        }

        public static void LogTimedMessageEx(string format, params object[] args)
        {
            if (s_logger != null)
            {
                // The caller's format is applied first and the timestamp prefix second. This gives
                // a line of the form [yyyy/MM/dd HH:mm:ss]message with no space after the bracket.
                string message = string.Format(format, args);
                string formattedMessage = string.Format("[{0}]{1}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), message);
                s_logger.WriteLine(formattedMessage);
            }
        }

        public static void LogTimedMessage(string message)
        {
            if (s_logger != null)
            {
                string formattedMessage = string.Format("[{0}]{1}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), message);
                s_logger.WriteLine(formattedMessage);
            }
        }

        public static void LogMessageEx(string format, params object[] args)
        {
            if (s_logger != null)
            {
                s_logger.WriteLine(format, args);
            }
        }

        public static void LogMessage(string message)
        {
            if (s_logger != null)
            {
                s_logger.WriteLine(message);
            }
        }
    }
}
