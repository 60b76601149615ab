/*
 * Tests LogFactory<T> in the two modes picked by its settings switches. In the structured mode,
 * entries go through ILogger and are read back from CapturingLoggerProvider with their scopes. In
 * the old log4net mode, each test picks a LogType and finds the output in a different place: a
 * file under the app base directory, redirected standard error, the local SmtpListener, or a
 * MemoryAppender. Each test starts its own host first, then logs, then checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Base.Log;
using Base.Log.Enums;
using log4net.Appender;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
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
        /// <summary>
        /// The full names of these types show up as the logger name in the file, event and mail
        /// assertions.
        /// </summary>
        private class StructuredCaller { }
        private class SilentCaller { }
        private class FileCaller { }
        private class EventCaller { }
        private class DatabaseCaller { }
        private class EmailCaller { }

        [Fact]
        public void Log_writes_through_ILogger_with_the_callers_member_scope()
        {
            var logs = new CapturingLoggerProvider();
            TestHost.Start(TestHost.On("Serilog:EnableLogging"), logs);

            // The entries of the LogAdditionalData dictionary are expected as scope values, next
            // to the caller's MemberName.
            LogFactory<StructuredCaller>.Log(LogLevel.Warn, "hello", data: new LogAdditionalData(new Dictionary<string, object> { ["OrderId"] = 5 }));
            LogFactory<StructuredCaller>.LogException(new InvalidOperationException("outer", new Exception("inner")));

            var entry = logs.Single("hello");
            Assert.Equal(MsLogLevel.Warning, entry.Level);
            // MemberName is the name of the calling test method.
            Assert.Equal(nameof(Log_writes_through_ILogger_with_the_callers_member_scope), entry.Scope["MemberName"]);
            Assert.Equal(5, entry.Scope["OrderId"]);
            var error = logs.Single("Exception: outer");
            Assert.Equal(MsLogLevel.Error, error.Level);
            // LogException is expected to join the messages: "Exception: outer - InnerException:
            // inner".
            Assert.Equal("Exception: outer - InnerException: inner", error.Message);
        }

        [Fact]
        public void Log_writes_nothing_with_logging_switched_off()
        {
            var logs = new CapturingLoggerProvider();
            // Empty settings leave every switch off.
            TestHost.Start(new Dictionary<string, string>(), logs);

            LogFactory<SilentCaller>.Log(LogLevel.Error, "dropped");
            // WriteSerilogLog is expected to drop the entry as well.
            LogFactory<SilentCaller>.WriteSerilogLog(LogLevel.Error, "dropped");

            Assert.Empty(logs.Entries);
        }

        [Fact]
        public void Old_logging_writes_File_entries_to_the_rolling_file_from_appSettings()
        {
            TestHost.Start(TestHost.On("Serilog:EnableOldLogging"));
            // The file is expected in a logs folder under the app base directory.
            var file = Path.Combine(AppContext.BaseDirectory, "logs", "file-logger.log");

            LogFactory<FileCaller>.Log(LogLevel.Info, "to the file " + Guid.NewGuid());

            // The rendered line is expected to read as level, logger name, a dash and the message.
            Assert.Contains($"INFO {typeof(FileCaller).FullName} - to the file", File.ReadAllText(file));
            // File entries are expected to be written without an appender named FileAppender on
            // the root of the repository that LogFactory's assembly uses.
            Assert.DoesNotContain(((Hierarchy)LogManager.GetRepository(typeof(LogFactory<>).Assembly)).Root.Appenders.Cast<IAppender>(), appender => appender.Name == "FileAppender");
        }

        [Fact]
        public void Old_logging_writes_each_Event_entry_to_the_event_appender_once()
        {
            TestHost.Start(TestHost.On("Serilog:EnableOldLogging"));
            // Standard error is redirected for the event appender and restored in finally, so no
            // other test's output lands in this writer.
            var console = Console.Error;
            var output = new StringWriter();
            Console.SetError(output);
            try
            {
                LogFactory<EventCaller>.Log(LogLevel.Warn, "first event", LogType.Event);
                LogFactory<EventCaller>.Log(LogLevel.Error, "second event", LogType.Event);
            }
            finally
            {
                Console.SetError(console);
            }

            foreach (var message in new[] { "first event", "second event" })
                Assert.Single(output.ToString().Split($"Application [0] {typeof(EventCaller).FullName} \n{message}").Skip(1));
        }

        [Fact]
        public void Old_logging_mails_each_Email_entry_once_over_STARTTLS_to_the_configured_addresses()
        {
            TestHost.Start(TestHost.On("Serilog:EnableOldLogging"));
            // The test expects the mail appender to reach this port.
            using var smtp = new SmtpListener(55025);
            var trusted = ServicePointManager.ServerCertificateValidationCallback;
            // The listener's certificate is self-signed, so only a certificate whose hash matches
            // its thumbprint is accepted. The previous callback comes back in finally.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetCertHashString() == smtp.Certificate.Thumbprint;
            try
            {
                LogFactory<EmailCaller>.Log(LogLevel.Warn, "first mail", LogType.Email);
                LogFactory<EmailCaller>.Log(LogLevel.Warn, "second mail", LogType.Email);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = trusted;
            }

            // Two entries must give exactly two messages, which Zip then pairs in the order they
            // arrived.
            Assert.Equal(2, smtp.Messages.Count);
            foreach (var (message, mail) in new[] { "first mail", "second mail" }.Zip(smtp.Messages))
            {
                Assert.Equal("MAIL FROM:<logs@example.com>", mail.From);
                Assert.Equal("RCPT TO:<ops@example.com>", mail.To);
                // The body starts after the blank line that ends the headers. Its lines are joined
                // and Base64-decoded, then expected to hold the rendered line.
                var body = Convert.FromBase64String(string.Concat(mail.Data.Split('\n').SkipWhile(line => line != "")));
                Assert.Equal($"WARN {typeof(EmailCaller).FullName} - {message}\n", Encoding.UTF8.GetString(body));
            }
        }

        [Fact]
        public void Old_logging_writes_Database_entries_through_the_configured_appenders_when_DatabaseLog_is_true()
        {
            TestHost.Start(TestHost.On("Serilog:EnableOldLogging"));
            var memory = new MemoryAppender();
            // Adds a MemoryAppender so the test can read back the events the database path emits.
            BasicConfigurator.Configure(memory);

            var requestId = Guid.NewGuid();

            LogFactory<DatabaseCaller>.Log(LogLevel.Error, "to the database", LogType.Database, data: new LogAdditionalData { RequestID = requestId, VisitID = 501, EntityID = 7001 });
            LogFactory<DatabaseCaller>.Log(LogLevel.Error, "without a request", LogType.Database, data: new LogAdditionalData { EntityID = 7002 });

            // Delivery is not immediate, so the test waits up to five seconds for both events
            // under the caller's logger name.
            Assert.True(SpinWait.SpinUntil(() => memory.GetEvents().Count(e => e.LoggerName == typeof(DatabaseCaller).FullName) == 2, 5000));
            var first = memory.GetEvents().Single(e => e.RenderedMessage == "to the database");
            var second = memory.GetEvents().Single(e => e.RenderedMessage == "without a request");
            // Properties come back as strings ("501", "7001"). An entry logged without a request
            // or visit has null for those two.
            Assert.Equal(new object[] { requestId.ToString(), "501", "7001" }, new[] { "RequestID", "VisitID", "EntityID" }.Select(first.LookupProperty));
            Assert.Equal(new object[] { null, null, "7002" }, new[] { "RequestID", "VisitID", "EntityID" }.Select(second.LookupProperty));
        }
    }
}
