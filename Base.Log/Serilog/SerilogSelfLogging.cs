/*
 * Writes diagnostics about logging failures to a plain text file, apart from Serilog itself. The
 * static constructor reads the file-logging switch from configuration once and, if it is on,
 * ensures a serilog-logs folder under the application base directory and fixes a file name stamped
 * with the current day. Every write method checks that switch and appends lines to that one file.
 * Setup and writes catch all exceptions, so failures here do not reach the caller.
 */
using Base.Support;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Base.Log.Serilog
{
    public class SerilogSelfLogging
    {
        static string serilogSelfLogFile;

        static bool IsLoggingEnabled;
        static SerilogSelfLogging()
        {
            // Starts off, so any failure below, such as a missing scope or configuration value,
            // leaves every write method a no-op.
            IsLoggingEnabled = false;
            try
            {
                using (var scope = ServiceActivator.GetScope())
                {
                    var _configuration = (IConfiguration)scope.ServiceProvider.GetService(typeof(IConfiguration));
                    IsLoggingEnabled = _configuration.GetValue<bool>(LoggingConstants.EnableFileLogging_ConfigKey);
                }

                if (!IsLoggingEnabled) return;

                // The folder path is built by plain concatenation with a backslash; Create also
                // makes any missing parent folders.
                var celsiusSelfLogDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "serilog-logs\\");
                if (!celsiusSelfLogDir.Exists)
                {
                    celsiusSelfLogDir.Create();
                }
                // The date is taken only once, at type initialization, so a process running past
                // midnight keeps appending to the first day's dd-MM-yyyy file.
                serilogSelfLogFile = Path.Combine(celsiusSelfLogDir.FullName, "serilog-logging-" + DateTime.Today.ToString("dd-MM-yyyy") + ".log");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The context value itself is ignored and only its type T names the source; caller details
        /// are forwarded explicitly so they record this method's caller.
        /// </summary>
        public static void SelfLogError<T>(T context, string message, Exception ex, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (!IsLoggingEnabled) return;
            SelfLogError<T>(message, ex, memberName, sourceFilePath, sourceLineNumber);
        }
        public static void SelfLogError<T>(string message, Exception ex, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                if (!IsLoggingEnabled) return;

                // Each call appends one block: a timestamped message, the source type, the caller
                // location, exception details and a blank separator line.
                File.AppendAllLines(serilogSelfLogFile, new[]
                {
                    $"[{DateTime.Now}]: {message}",
                    "Error At Assembly:  " + typeof(T).Assembly?.FullName,
                    "At SourceContext: " + typeof(T).FullName,
                    "At MemberName: " + memberName,
                    "At Sourcefile: " + sourceFilePath,
                    $"At line number: {sourceLineNumber}",
                    "Exception: " + ex.Message,
                    "Exception.Source: " + ex.Source,
                    "Exception.HelpLink: " + ex.HelpLink,
                    "Exception.StackTrace: " + ex.StackTrace,
                    $"Exception.TargetSite: {ex.TargetSite}",
                    "Exception.InnerException: " + ex.InnerException?.Message,
                    string.Empty
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes the same block as the generic overload, for callers that hold a Type instead of a
        /// type parameter.
        /// </summary>
        public static void SelfLogError(Type type, string message, Exception ex, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            try
            {
                if (!IsLoggingEnabled) return;

                File.AppendAllLines(serilogSelfLogFile, new[]
                {
                    $"[{DateTime.Now}]: {message}",
                    "Error At Assembly:  " + type.Assembly?.FullName,
                    "At SourceContext: " + type.FullName,
                    "At MemberName: " + memberName,
                    "At Sourcefile: " + sourceFilePath,
                    $"At line number: {sourceLineNumber}",
                    "Exception: " + ex.Message,
                    "Exception.Source: " + ex.Source,
                    "Exception.HelpLink: " + ex.HelpLink,
                    "Exception.StackTrace: " + ex.StackTrace,
                    $"Exception.TargetSite: {ex.TargetSite}",
                    "Exception.InnerException: " + ex.InnerException?.Message,
                    string.Empty
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes only the timestamped message and a blank line; T does not appear in the output.
        /// </summary>
        public static void LogInfo<T>(string message)
        {
            try
            {
                if (!IsLoggingEnabled) return;

                File.AppendAllLines(serilogSelfLogFile, new[]
                {
                    $"[{DateTime.Now}]: {message}",
                    string.Empty
                });
            }
            catch (Exception) { }
        }
    }
}
