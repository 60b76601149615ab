using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Base.Log;
using Base.Log.Enums;
using log4net.Appender;
using log4net.Config;
using Xunit;
using LogLevel = Base.Log.Enums.LogLevel;
using MsLogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace Tests.Logging
{
    /// <summary>
    /// LogFactory reads its switches once per caller type, so each test logs for a type of its own.
    /// </summary>
    public class LogFactoryTests
    {
        private class StructuredCaller { }
        private class SilentCaller { }
        private class FileCaller { }
        private class EventCaller { }
        private class DatabaseCaller { }

        [Fact]
        public void Log_writes_through_ILogger_with_the_callers_member_scope()
        {
            var logs = new CapturingLoggerProvider();
            TestHost.Start(TestHost.On("Serilog:EnableLogging"), logs);

            LogFactory<StructuredCaller>.Log(LogLevel.Warn, "hello", data: new LogAdditionalData(new Dictionary<string, object> { ["OrderId"] = 5 }));
            LogFactory<StructuredCaller>.LogException(new InvalidOperationException("outer", new Exception("inner")));

            var entry = logs.Single("hello");
            Assert.Equal(MsLogLevel.Warning, entry.Level);
            Assert.Equal(nameof(Log_writes_through_ILogger_with_the_callers_member_scope), entry.Scope["MemberName"]);
            Assert.Equal(5, entry.Scope["OrderId"]);
            var error = logs.Single("Exception: outer");
            Assert.Equal(MsLogLevel.Error, error.Level);
            Assert.Equal("Exception: outer - InnerException: inner", error.Message);
        }

        [Fact]
        public void Log_writes_nothing_with_logging_switched_off()
        {
            var logs = new CapturingLoggerProvider();
            TestHost.Start(new Dictionary<string, string>(), logs);

            LogFactory<SilentCaller>.Log(LogLevel.Error, "dropped");
            LogFactory<SilentCaller>.WriteSerilogLog(LogLevel.Error, "dropped");

            Assert.Empty(logs.Entries);
        }

        [Fact]
        public void Old_logging_writes_File_entries_to_the_rolling_file_from_appSettings()
        {
            TestHost.Start(TestHost.On("Serilog:EnableOldLogging"));
            var file = Path.Combine(AppContext.BaseDirectory, "logs", "file-logger.log");

            LogFactory<FileCaller>.Log(LogLevel.Info, "to the file " + Guid.NewGuid());

            Assert.Contains($"INFO {typeof(FileCaller).FullName} - to the file", File.ReadAllText(file));
        }

        [Fact]
        public void Old_logging_writes_Event_entries_to_the_console()
        {
            TestHost.Start(TestHost.On("Serilog:EnableOldLogging"));
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                LogFactory<EventCaller>.Log(LogLevel.Warn, "to the event log", LogType.Event);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains(typeof(EventCaller).FullName + " \nto the event log", output.ToString());
        }

        [Fact]
        public void Old_logging_writes_Database_entries_through_the_configured_appenders_when_DatabaseLog_is_true()
        {
            TestHost.Start(TestHost.On("Serilog:EnableOldLogging"));
            var memory = new MemoryAppender();
            BasicConfigurator.Configure(memory);

            LogFactory<DatabaseCaller>.Log(LogLevel.Error, "to the database", LogType.Database);

            Assert.True(SpinWait.SpinUntil(() => memory.GetEvents().Any(e => e.RenderedMessage == "to the database"), 5000));
        }
    }
}
