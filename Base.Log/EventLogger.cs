using log4net;
using log4net.Util;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Log4Net.Appenders.NetCore;
using log4net.Core;
using Base.Log.Enums;

namespace Base.Log
{
    /// <summary>
    /// sealed: You cannot derive from sealed classes. 
    /// </summary>
    /// <typeparam name="T">Any Class</typeparam>
    public sealed class EventLogger<T> : ILog<T>
        where T : class
    {
        private string _applicationName = "Application";
        private int _eventId = 0;

        /// <summary>
        /// To Work With Event Viewer
        /// </summary>
        /// <param name="applicationName">Application Name as it appear into event viewer</param>
        /// <param name="eventId">Event Number</param>
        public EventLogger(string applicationName = "Application", int eventId = 0)
        {
            _applicationName = applicationName;
            _eventId = eventId;
        }

        /// <summary>
        /// Log Into Event Viewer
        /// </summary>
        /// <param name="logLevel">Log Level.</param>
        /// <param name="message">The Message Need To Log it.</param>
        /// <param name="data">LogAdditionalData</param>
        public void Log(LogLevel logLevel, string message, LogAdditionalData data = null)
        {

            // Threshold Info means Debug messages never reach the event log through this appender.
            var appender = new EventLogAppender
            {
                Name = "EventLogAppender",
                Layout = new PatternLayout
                {
                    ConversionPattern = "%message%newline%exception"
                },
                Threshold = Level.Info,

                ApplicationName = _applicationName,
                EventId = _eventId,
            };

            // Activate Settings
            BasicConfigurator.Configure(appender);
            appender.ActivateOptions();
            LogLog.InternalDebugging = true;
            // The type name is put in front of the message so event log entries show which class
            // logged them.
            LogHelper<T>.Log(logLevel, typeof(T).FullName + " \n" + message);
            appender.Close();
            ((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(appender);
        }
    }
}
