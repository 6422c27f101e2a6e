/*
 * Appends timestamped lines to one log file per day in the given folder, creating the folder as
 * needed.
 */
using System;
using System.IO;

namespace Utils
{
    public static class Logger
    {
        static object locker = new object();

        public static void LogMessage(string message, string logsFolder)
        {
            // The lock keeps concurrent calls in this process from interleaving their appends.
            lock (locker)
            {
                Directory.CreateDirectory(logsFolder);
                var now = DateTime.Now;
                File.AppendAllText(Path.Combine(logsFolder, "Log_" + now.ToString("yyyyMMdd") + ".txt"), now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }

        public static void LogException(Exception e, string logsFolder)
        {
            // ToString includes the type, message, stack trace and inner exceptions.
            LogMessage(e.ToString(), logsFolder);
        }
    }
}
