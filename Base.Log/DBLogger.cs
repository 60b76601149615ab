using log4net;
using System.Threading;
using Base.Support;
using Base.Log.Enums;

namespace Base.Log
{
    /// <summary>
    /// sealed: You cannot derive from sealed classes. 
    /// </summary>
    /// <typeparam name="T">Any Class</typeparam>
    public sealed class DBLogger<T> : ILog<T>
        where T : class
    {
        private string _connectionString = "";

        /// <summary>
        /// To Work With DB
        /// </summary>
        /// <param name="connectionString">optional*</param>
        public DBLogger(string connectionString = "")
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Log Into Database
        /// </summary>
        /// <param name="logLevel">Log Level.</param>
        /// <param name="message">The Message Need To Log it.</param>
        /// <param name="data">LogAdditionalData</param>
        public void Log(LogLevel logLevel, string message, LogAdditionalData data = null)
        {
            // The setting is read twice and compared case-insensitively; anything other than
            // "true" (missing, empty, "1") turns database logging off.
            if (string.IsNullOrEmpty(Configuration.GetConfig(ConfigKeys.DatabaseLog)) ||
                Configuration.GetConfig(ConfigKeys.DatabaseLog).ToLower() != "true")
                return;

            // Only the obsolete ID fields reach the log4net context here; LogProperties is not
            // copied.
            LogicalThreadContext.Properties["RequestID"] = data?.RequestID?.ToString();
            LogicalThreadContext.Properties["VisitID"] = data?.VisitID?.ToString();
            LogicalThreadContext.Properties["EntityID"] = data?.EntityID?.ToString();

            // The write runs on a pool thread, so Log returns before the entry is written and
            // errors from it are not seen by the caller.
            ThreadPool.QueueUserWorkItem(task => LogHelper<T>.Log(logLevel, message));
        }
    }
}
