/*
 * Covers two logging helpers. SerilogSelfLogging.SelfLogError is checked against its daily file,
 * with only the file-logging switch on. The Here extension is checked for adding the caller's
 * member name as a scope, both through its using form and through its action form.
 */
using System;
using System.IO;
using System.Linq;
using Base.Log.Serilog;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Tests.Logging
{
    public class SelfLoggingTests
    {
        [Fact]
        public void SerilogSelfLogging_appends_errors_to_the_daily_file_when_file_logging_is_on()
        {
            // Only file logging is switched on.
            TestHost.Start(TestHost.On("Serilog:EnableFileLogging"));
            var message = "self log " + Guid.NewGuid();

            SerilogSelfLogging.SelfLogError<SelfLoggingTests>(message, new InvalidOperationException("broken"));

            // The search covers subdirectories and expects exactly one file matching the daily
            // name pattern.
            var file = Directory.GetFiles(AppContext.BaseDirectory, "serilog-logging-*.log", SearchOption.AllDirectories).Single();
            var text = File.ReadAllText(file);
            Assert.Contains(message, text);
            Assert.Contains("At SourceContext: " + typeof(SelfLoggingTests).FullName, text);
            Assert.Contains("Exception: broken", text);
        }

        [Fact]
        public void Here_scopes_entries_with_the_callers_member()
        {
            var logs = new CapturingLoggerProvider();
            // A plain logger factory with no TestHost; the factory hands its scope provider to the
            // capturing provider.
            var logger = LoggerFactory.Create(builder => builder.AddProvider(logs)).CreateLogger<SelfLoggingTests>();

            using (logger.Here())
                logger.LogInformation("inside");
            logger.Here(l => l.LogInformation("action"));
            logger.LogInformation("outside");

            Assert.Equal(nameof(Here_scopes_entries_with_the_callers_member), logs.Single("inside").Scope["MemberName"]);
            Assert.Equal(nameof(Here_scopes_entries_with_the_callers_member), logs.Single("action").Scope["MemberName"]);
            // After the scope is disposed, entries carry no scope values at all.
            Assert.Empty(logs.Single("outside").Scope);
        }
    }
}
