// Stand-in for Log4Net.Appenders.NetCore, which no registry here serves. Its EventLogAppender
// writes to the Windows Event Log; this one has the members that EventLogger sets and writes the
// rendered event to standard error.
using System;
using log4net.Appender;
using log4net.Core;

namespace Log4Net.Appenders.NetCore
{
    /// <summary>
    /// Event log appender: each event goes to standard error under its application name and id.
    /// </summary>
    public class EventLogAppender : AppenderSkeleton
    {
        /// <summary>
        /// The event source name.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// The event number.
        /// </summary>
        public int EventId { get; set; }

        protected override void Append(LoggingEvent loggingEvent)
        {
            Console.Error.Write($"{ApplicationName} [{EventId}] {RenderLoggingEvent(loggingEvent)}");
        }
    }
}
