/*
 * Builds the Serilog logger setup for a web host from configuration. It sets the global minimum
 * level, enrichers and fixed properties, then per-namespace level overrides whose handling of
 * Entity Framework Core depends on the SQL logging flag. After that it adds an optional daily
 * rolling compact JSON file sink and an optional batched HTTP sink. The setup is exposed as a
 * delegate that takes the host context and the logger configuration. Any exception is self-logged
 * and swallowed, which leaves the logger with whatever was applied before the failure.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Compact;

#pragma warning disable IDE0130
namespace Base.Log.Serilog;
#pragma warning restore IDE0130
public static class SerilogConfigurations
{
    public static Action<WebHostBuilderContext, LoggerConfiguration> ConfigureLogger => (hostingContext, loggerConfiguration) =>
    {
        try
        {
            // A missing key gives Verbose, so every event passes unless a namespace override
            // lowers it.
            var minimumLevel = hostingContext.Configuration.GetValue<LogEventLevel>(LoggingConstants.MinimumLevel_ConfigKey, LogEventLevel.Verbose);
            var isSqlLoggingEnableInConfigFile= hostingContext.Configuration.GetValue<bool>(LoggingConstants.EnableSqlLogging_ConfigKey, false);

            var env = hostingContext.HostingEnvironment;

            // Serilog applies the most specific matching override, so Microsoft.Hosting.Lifetime
            // still emits startup and shutdown Information events while the rest of Microsoft is
            // held at Warning.
            loggerConfiguration
                .MinimumLevel.Is(minimumLevel)
                .Enrich.With<EventTypeEnricher>()
                .Enrich.With<RequestAllInfoEnricher>()
                .Enrich.With<HostInfoEnricher>()
                .Enrich.WithProperty("ServiceName", env.ApplicationName)
                .Enrich.WithProperty("SolutionName", "Backoffice_HMIS")
                .Enrich.WithProperty("EnvironmentName", env.EnvironmentName)
                .Enrich.WithClientIp()
                .Enrich.WithClientAgent()

                .Enrich.FromLogContext()

                .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
                .MinimumLevel.Override("System.Net.Http.HttpClient", LogEventLevel.Warning)
                .MinimumLevel.Override("Microsoft.Hosting.Lifetime", LogEventLevel.Information)
                ;

            var isSqlLoggingEnabled = isSqlLoggingEnableInConfigFile && hostingContext.Configuration.GetValue<bool>(LoggingConstants.EnableSqlLogging_ConfigKey, false);

            // to stop logging EntityframeworkCore.*, I dont want to log all EFCore logs
            // because its too much info and its useles, and also its not enough to log just target Command. Then you get useles info like Open connection, creating a transaction...
            if (!isSqlLoggingEnabled)
            {
                // Fatal effectively silences EF Core, and the prefix filter below drops any
                // configured override under that namespace, so configuration cannot turn it back
                // on.
                loggerConfiguration.MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Fatal);
                // AsEnumerable returns full keys such as "Section:Namespace", and the Replace
                // strips the section prefix so that only the namespace is passed to Override.
                var minimumLevelsConfigSectionKVPairs = hostingContext.Configuration.GetSection(LoggingConstants.MinimumLevels_ConfigKey).AsEnumerable()
                    .Select(s => new { Key = s.Key.Replace(LoggingConstants.MinimumLevels_ConfigKey+":", ""), s.Value })
                    .Where(space => !space.Key.StartsWith("Microsoft.EntityFrameworkCore"))
                    .ToList();
                foreach (var kvPair in minimumLevelsConfigSectionKVPairs)
                {
                    // Parsing ignores case, so "warning" works; a value that doesn't parse falls
                    // back to the global minimum level.
                    if (!Enum.TryParse(kvPair.Value, ignoreCase: true, out LogEventLevel logEventLevel))
                        logEventLevel = minimumLevel;
                    loggerConfiguration.MinimumLevel.Override(kvPair.Key, logEventLevel);
                }
            }
            else
            {
                // for sqllogging
                loggerConfiguration.MinimumLevel.Override("Microsoft.EntityFrameworkCore", minimumLevel);
                // Executed commands are logged at Information.
                loggerConfiguration.MinimumLevel.Override("Microsoft.EntityFrameworkCore.Database.Command", LogEventLevel.Information); // queries with parameters and execution time.
                // These three namespaces are fixed here, and the exact-match skip list keeps
                // configuration from replacing them, while other EF Core sub-namespaces can still
                // be set from configuration.
                loggerConfiguration.MinimumLevel.Override("Microsoft.EntityFrameworkCore.Database.Transaction", LogEventLevel.Verbose); // when beginning, committing, or rolling back a transaction.
                // also EFCore Warning logs are catched with this too

                // skipping these namespaces because we already added
                List<string> toSkipNamespaces = new List<string>
                {
                    "Microsoft.EntityFrameworkCore", "Microsoft.EntityFrameworkCore.Database.Command", "Microsoft.EntityFrameworkCore.Database.Transaction"
                };

                var kvPairs = hostingContext.Configuration.GetSection(LoggingConstants.MinimumLevels_ConfigKey).AsEnumerable()
                    .Select(s => new { Key = s.Key.Replace(LoggingConstants.MinimumLevels_ConfigKey + ":", ""), s.Value })
                    .Where(space => !toSkipNamespaces.Contains(space.Key))
                    .ToList(); // one by one add them
                foreach (var kvPair in kvPairs)
                {
                    if (!Enum.TryParse(kvPair.Value, ignoreCase: true, out LogEventLevel logEventLevel))
                        logEventLevel = minimumLevel;
                    loggerConfiguration.MinimumLevel.Override(kvPair.Key, logEventLevel);
                }
            }

            // File Logging
            var isFileLoggingOnInConfigFile = hostingContext.Configuration.GetValue<bool>(LoggingConstants.EnableFileLogging_ConfigKey, false);
            var fileLoggingBasePath = hostingContext.Configuration.GetValue<string>(LoggingConstants.FileLoggingBasePath_ConfigKey);
            // With file logging on and no base path set, files go to a "logs" folder under the
            // content root.
            if (isFileLoggingOnInConfigFile && string.IsNullOrWhiteSpace(fileLoggingBasePath))
                fileLoggingBasePath = Path.Combine(env.ContentRootPath, "logs");

            // If the directory cannot be created, the file sink is left out without any error
            // being raised.
            if (isFileLoggingOnInConfigFile && EnsureFromThePath(fileLoggingBasePath!))
            {
                // Daily rolling makes the file sink add the date to this name, so each day gets
                // its own file.
                var filePath = Path.Combine(fileLoggingBasePath!, $"{env.ApplicationName}-logs.json");
                loggerConfiguration
                    .WriteTo.File(
                        new CompactJsonFormatter(),
                        filePath,
                        rollingInterval: RollingInterval.Day);
            }

            // Elastic Logging
            var elasticUrl = hostingContext.Configuration.GetValue<string>(LoggingConstants.ElasticUrl_ConfigKey);
            // The HTTP sink gets its own level, applied on top of the global and namespace levels;
            // it defaults to Verbose.
            var elasticMinimumLevel = hostingContext.Configuration.GetValue(LoggingConstants.ElasticMinimumLevel_ConfigKey, LogEventLevel.Verbose);
            Debug.WriteLine("elasticUrl= "+elasticUrl);
            Debug.WriteLine($"elasticMinimumLevel= {elasticMinimumLevel}");
            // Events are sent in batches of up to bufferSize (default 10) every checkBufferPeriod
            // seconds (default 5), with no byte limit set on the queue.
            var bufferSize = hostingContext.Configuration.GetValue<int>(LoggingConstants.BufferSize_ConfigKey, 10);
            var checkBufferPeriod = hostingContext.Configuration.GetValue<int>(LoggingConstants.CheckBufferPeriod_ConfigKey, 5);
            // A missing or empty URL means no HTTP sink is added.
            if (!string.IsNullOrEmpty(elasticUrl))
            {
                loggerConfiguration.WriteTo.Http(
                    requestUri: elasticUrl!,
                    queueLimitBytes: null,
                    logEventsInBatchLimit: bufferSize,
                    restrictedToMinimumLevel: elasticMinimumLevel,
                    period: TimeSpan.FromSeconds(checkBufferPeriod)
                );
            }
        }
        catch (System.Exception exception)
        {
            // The exception is self-logged instead of rethrown, so the host still starts with a
            // partly configured logger.
            SerilogSelfLogging.SelfLogError(typeof(SerilogConfigurations), "Error on SerilogConfiguration", exception);
        }
    };

    /// <summary>
    /// Returns false instead of throwing when the directory cannot be created. CreateDirectory also
    /// creates any missing parent folders.
    /// </summary>
    private static bool EnsureFromThePath(string path)
    {
        try
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return true;
        }
        catch (System.Exception)
        {
            return false;
        }

    }
}
