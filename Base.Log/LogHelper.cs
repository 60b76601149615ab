/*
 * Sends a message to log4net under a logger named for T, and supplies the path and address checks
 * that FileLogger and EmailLogger run before they fall back to configured values. EventLogger,
 * FileLogger and EmailLogger attach their appender to the log4net root just before calling Log and
 * remove it afterwards.
 */
using System;
using Base.Log.Enums;
using log4net;
using System.IO;
using System.Reflection;

namespace Base.Log
{
    internal sealed class LogHelper<T>
        where T : class
    {
        public static void Log(LogLevel logLevel, string message)
        {
            // Picks no appender; output goes to whatever the root holds when the call runs.
            ILog logger = LogManager.GetLogger(typeof(T));

            // With no default case, Undefined writes nothing.
            switch (logLevel)
            {

                case LogLevel.Debug:
                    logger.Debug(message);
                    break;
                case LogLevel.Info:
                    logger.Info(message);
                    break;
                case LogLevel.Warn:
                    logger.Warn(message);
                    break;
                case LogLevel.Error:
                    // log this exception
                    LogFactory<T>.LogExceptionManually(new SystemException(typeof(T).FullName + " " + message));
                    logger.Error(message);
                    break;
                case LogLevel.Fatal:
                    // log this exception
                    LogFactory<T>.LogExceptionManually(new SystemException(typeof(T).FullName + " " + message));
                    logger.Fatal(message);
                    break;
            }
        }

        public static bool CheckFileExists(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            // Example: with the assembly in C:\app\bin, Log\Log.log is checked as
            // C:\app\bin\Log\Log.log; blank input returns false without touching the disk.
            return File.Exists(GetDirectoryName(path));
        }
        public static bool ValidateEmail(string email)
        {
            string regexPattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regexPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(email);
        }

        private static string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(Assembly.GetAssembly(typeof(LogHelper<T>)).Location) + "\\" + path;
        }
    }
}
