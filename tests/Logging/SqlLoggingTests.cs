/*
 * Runs the database logging interceptors against the repository test database and checks what gets
 * recorded under the PoorSqlLogger category. The first test turns on SQL logging and metrics. It
 * gives the accessor an HttpContext whose RequestServices is a request scope, then runs the same
 * count twice around a threshold change, followed by a failing command. The second test shows that
 * nothing is recorded without the SQL logging switch. It also shows that registering the
 * interceptors on a container with no IHttpContextAccessor does not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Log;
using Base.Repository.Interceptors;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Tests.Repository;
using Xunit;

namespace Tests.Logging
{
    public class SqlLoggingTests : IClassFixture<RepositoryDatabase>
    {
        public SqlLoggingTests(RepositoryDatabase database) { }

        /// <summary>
        /// Keeps only the interceptor's command entries: the category must be PoorSqlLogger's full
        /// name and the text must contain "Sql Command", which the normal, "Poor" and "Failed"
        /// prefixes all do.
        /// </summary>
        private static IEnumerable<CapturedEntry> SqlEntries(CapturingLoggerProvider logs) =>
            logs.Entries.Where(e => e.Category == typeof(PoorSqlLogger).FullName && e.Message.Contains("Sql Command"));

        [Fact]
        public void Each_command_logs_as_Normal_PoorSql_or_Exception_with_a_metric_for_the_request()
        {
            var logs = new CapturingLoggerProvider();
            var settings = TestHost.On("Serilog:EnableLogging", "Serilog:EnableSqlLogging", "Serilog:EnableMetrics", "Serilog:LoggingKeys:EnableSqlCommandTextLogging");
            // A threshold of 100000 ms keeps the first count below it, so that count logs as a
            // normal command at Information.
            settings["Serilog:PoorSqlLoggerThresholdInMilliSec"] = "100000";
            var services = TestHost.Start(settings, logs, s => s.AddDbLoggingInterceptors());
            new ApplicationBuilder(services).RegisterDbLoggingInterceptors();
            using var request = services.CreateScope();
            var accessor = services.GetRequiredService<IHttpContextAccessor>();
            // The metrics are read back at the end from request.ServiceProvider, so the
            // HttpContext must carry that scope as its RequestServices.
            accessor.HttpContext = new DefaultHttpContext { RequestServices = request.ServiceProvider };
            try
            {
                using var context = new RepositoryTestContext(services);
                context.Items.Count();
                // Setting the threshold to 0 in the live configuration puts the second identical
                // count at or above it, so the assertions expect a Warning entry and IsPoorSql on
                // its metric.
                services.GetRequiredService<IConfiguration>()["Serilog:PoorSqlLoggerThresholdInMilliSec"] = "0";
                context.Items.Count();
                // The table does not exist, so the command fails and is expected to log at Error
                // with its exception attached.
                Assert.ThrowsAny<Exception>(() => context.Database.ExecuteSqlRaw("select * from missing_table"));
            }
            finally
            {
                // Cleared in finally so the context is removed even when a command or assertion
                // above throws.
                accessor.HttpContext = null;
            }

            var entries = SqlEntries(logs).ToList();
            Assert.Equal(new[] { LogLevel.Information, LogLevel.Warning, LogLevel.Error }, entries.Select(e => e.Level));
            Assert.StartsWith("Sql Command Executed", entries[0].Message);
            Assert.StartsWith("Poor Sql Command Executed", entries[1].Message);
            Assert.StartsWith("Failed Sql Command Executed", entries[2].Message);
            Assert.NotNull(entries[2].Exception);
            var metrics = request.ServiceProvider.GetRequiredService<ILoggingPropagationInfo>().LoggingMetrics.OfType<DatabaseLoggingMetric>().ToList();
            Assert.Equal(3, metrics.Count);
            Assert.Single(metrics, m => m.HasException);
            Assert.Single(metrics, m => m.IsPoorSql);
        }

        [Fact]
        public void Nothing_is_logged_without_the_sql_logging_switch_and_a_host_without_an_http_context_accessor_starts()
        {
            var bare = new ServiceCollection();
            bare.AddDbLoggingInterceptors();
            new ApplicationBuilder(bare.BuildServiceProvider()).RegisterDbLoggingInterceptors();

            var logs = new CapturingLoggerProvider();
            var services = TestHost.Start(TestHost.On("Serilog:EnableLogging"), logs, s => s.AddDbLoggingInterceptors());

            using var context = new RepositoryTestContext(services);
            context.Items.Count();

            Assert.Empty(SqlEntries(logs));
        }
    }
}
