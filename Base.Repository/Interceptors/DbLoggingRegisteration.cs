/*
 * Hooks an Entity Framework command interceptor into the service container and the context options
 * so that executed and failed SQL commands are logged with their timing. AddDbLoggingInterceptors
 * registers a singleton factory for PoorSqlLogger. AddLoggingConfigurations attaches that
 * singleton to a context's options only when logging and SQL logging are both switched on in
 * configuration. RegisterDbLoggingInterceptors resolves it at application start. Inside
 * PoorSqlLogger, each executed or failed command funnels into Executed, which sorts it as failed,
 * slow or normal against a configured millisecond threshold, logs it at error, warning or
 * information level with the fields configuration allows, then records a database metric.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Base.Log;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Base.Log.Serilog;

namespace Base.Repository.Interceptors;

public static class DbLoggingRegisteration
{
    /// <summary>
    /// The factory returns null when an HTTP context accessor, logger factory or configuration is
    /// not registered, so later lookups of PoorSqlLogger also yield null rather than throwing.
    /// </summary>
    public static void AddDbLoggingInterceptors(this IServiceCollection services)
    {
        services.AddSingleton(provider =>
        {
            var httpContextAccessor = provider.GetService<IHttpContextAccessor>();
            if (httpContextAccessor == null) return null;
            var loggerFactory = provider.GetService<ILoggerFactory>();
            var configuration = provider.GetService<IConfiguration>();
            if (loggerFactory == null || configuration == null) return null;

            return new PoorSqlLogger(loggerFactory, configuration, httpContextAccessor);
        });
    }

    public static void AddLoggingConfigurations(this DbContextOptionsBuilder builder, IServiceProvider services)
    {
        var loggerFactory = services?.GetService<ILoggerFactory>();
        var configuration = services?.GetService<IConfiguration>();
        if (loggerFactory == null || configuration == null) return;
        // Both keys must be true, each defaulting to false, before the interceptor is attached; if
        // either is false or missing, the options are left untouched.
        var loggingEnabled = configuration.GetValue(LoggingConstants.EnableLogging_ConfigKey, false) &&
                             configuration.GetValue(LoggingConstants.EnableSqlLogging_ConfigKey, false);
        if (!loggingEnabled) return;

        // A null here means the singleton factory above found a service missing, in which case no
        // interceptor, logger factory or detailed errors are configured.
        var poorSqlLogger = services.GetService<PoorSqlLogger>();
        if (poorSqlLogger == null) return;
        builder
            .AddInterceptors(poorSqlLogger)
            .UseLoggerFactory(loggerFactory)
            .EnableDetailedErrors(true);

        // Parameter values reach EF's own logs only when both parameter logging and parameter
        // value logging are enabled; GetValue<bool> reads a missing key as false.
        var sensitiveDataLogging =
            configuration.GetValue<bool>(LoggingConstants.LoggingKeys_EnableSqlCommandParametersLogging_ConfigKey) &&
            configuration.GetValue<bool>(LoggingConstants
                .LoggingKeys_EnableSqlCommandParametersValuesLogging_ConfigKey);
        if (sensitiveDataLogging) builder.EnableSensitiveDataLogging();
    }

    /// <summary>
    /// Resolving the singleton here builds it at startup rather than on the first query; without
    /// an HTTP context accessor, logger factory or configuration it is null, as above.
    /// </summary>
    public static IApplicationBuilder RegisterDbLoggingInterceptors(this IApplicationBuilder builder)
    {
        builder.ApplicationServices.GetService<PoorSqlLogger>();
        return builder;
    }
}

public class PoorSqlLogger : DbCommandInterceptor
{
    private readonly ILoggerFactory loggerFactory;
    private readonly IConfiguration configuration;
    private readonly IHttpContextAccessor httpContextAccessor;
    /// <summary>
    /// Not readonly because Executed re-reads it from configuration for each command; 1000 ms is
    /// the default when the key is absent.
    /// </summary>
    private int poorSqlLoggerThresholdInMilliSec;

    private readonly ILogger<PoorSqlLogger> logger;

    public PoorSqlLogger(ILoggerFactory loggerFactory, IConfiguration configuration,
        IHttpContextAccessor httpContextAccessor)
    {
        this.loggerFactory = loggerFactory;
        this.configuration = configuration;
        this.httpContextAccessor = httpContextAccessor;
        this.poorSqlLoggerThresholdInMilliSec = configuration.GetValue(LoggingConstants.PoorSqlLoggerThresholdInMilliSec_ConfigKey, 1000);
        logger = loggerFactory.CreateLogger<PoorSqlLogger>();
    }

    void Executing<T>(string method, DbCommand command, CommandEventData eventData, T result)
    {
    }

    void Executed<T>(string method, DbCommand command, CommandEventData eventData, T result, Exception ex = null)
    {
        poorSqlLoggerThresholdInMilliSec = configuration.GetValue(LoggingConstants.PoorSqlLoggerThresholdInMilliSec_ConfigKey, 1000);
        // The cast holds for every caller shown: both CommandExecutedEventData and
        // CommandErrorEventData derive from CommandEndEventData, which carries the measured
        // Duration.
        var extendedEventData = (CommandEndEventData)eventData;
        Debug.WriteLine("================ interceptor executed called ================ ");
        var stopWatchElapsed = extendedEventData.Duration;
        Debug.WriteLine($"elabsed= {stopWatchElapsed.TotalMilliseconds}");
        // Truncates to whole milliseconds: a duration of 1234.9 ms becomes 1234.
        var elapsed = (int)stopWatchElapsed.TotalMilliseconds;
        // Inclusive comparison: with the default threshold of 1000, a command taking exactly 1000
        // ms counts as poor and one taking 999 ms does not.
        var isPoorSql = elapsed >= poorSqlLoggerThresholdInMilliSec;
        // A new id for each command ties its log entry to the metric that AddMetricsInfo writes
        // with the same id.
        var sqlId = Guid.NewGuid().ToString();

        using (var scope = LoggingScope
                   .BeginScope((Dictionary<string, object>)null)
                   .EnrichIfConfigKeysEnabled(LoggingConstants.EnableSqlLogging_ConfigKey)
              )
        {
            Debug.WriteLine("scope.IsLoggingEnabled= " + scope.IsLoggingEnabled);

            // When the scope reports logging as disabled for SQL, nothing is logged and no metric
            // is recorded for this command.
            if (scope.IsLoggingEnabled == false)
            {
                return;
            }

            try
            {
                // Reading the ambient transaction information can throw, so it is guarded and only
                // a warning is written; the rest of the entry is still logged.
                scope.PushProperty("TransactionInfo", System.Transactions.Transaction.Current?.TransactionInformation, true);
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception,
                    "error in poorsql logger while getting transaction information Transaction.Current.TransactionInformation");
            }

            scope.PushProperty("SqlQueryId", sqlId);
            // The stack trace is passed as a delegate and is attached only for failed or slow
            // commands, and only when its own configuration key is enabled.
            scope
                .ProperyBuilder("Stacktrace", () => Environment.StackTrace)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlStacktraceLogging_ConfigKey)
                .EnrichOnCondition(v => ex != null || isPoorSql)
                .PushProperty("Stacktrace= {key}");

            scope.ProperyBuilder("commandText", command.CommandText)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlCommandTextLogging_ConfigKey)
                .PushProperty("CommandText= {key}");

            scope.ProperyBuilder("elapsed", elapsed)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlElapsedTimeLogging_ConfigKey)
                .PushProperty("Elapsed ({key})");

            scope.ProperyBuilder("threshold", poorSqlLoggerThresholdInMilliSec)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlThresholdTimeLogging_ConfigKey)
                .PushProperty("ThresholdTime= ({key} ms)");

            scope.ProperyBuilder("commandTimeout", command.CommandTimeout)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlCommandTimeoutLogging_ConfigKey)
                .PushProperty("CommandTimeout= {key}");

            scope.ProperyBuilder("commandType", command.CommandType)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlCommandTypeLogging_ConfigKey)
                .PushProperty("CommandType= {key}");

            // Parameters go through FormatParameters, which masks each value unless value logging
            // is enabled separately.
            scope.ProperyBuilder("parameters", command.Parameters)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlCommandParametersLogging_ConfigKey)
                .FormatValue(FormatParameters)
                .PushProperty("CommandParameters= {key}");

            // For successful commands ex is null, and this field is dropped rather than logged as
            // empty.
            scope.ProperyBuilder("commandExceptionMessage", ex?.Message)
                .EnrichIfConfigKeysEnabled(LoggingConstants.LoggingKeys_EnableSqlCommandExceptionMessage_ConfigKey)
                .IgnoreIfValueIsNull()
                .PushProperty("CommandExceptionMessage= {key}");

            // Exceptions take priority: a failed command is logged as an error even if it was also
            // slower than the threshold, and only successful commands are split into poor and
            // normal.
            if (ex != null)
            {
                scope.PushProperty("SqlLogType", "Exception");
                // Each line comes from the template registered for that key above, in a fixed
                // order; the failure message adds the exception message line that the other two
                // omit.
                var logText = $"Failed Sql Command Executed :DbCommand {scope.GetTemplateMessage("elapsed")}\r\n" +
                               $"{scope.GetTemplateMessage("commandType")}\r\n" +
                               $"{scope.GetTemplateMessage("commandTimeout")}\r\n" +
                               $"{scope.GetTemplateMessage("parameters")}\r\n" +
                               $"{scope.GetTemplateMessage("commandText")}\r\n" +
                               $"{scope.GetTemplateMessage("commandExceptionMessage")}\r\n" +
                               $"{scope.GetTemplateMessage("threshold")}";

                logger.LogError(ex, logText);
            }
            else if (isPoorSql)
            {
                scope.PushProperty("SqlLogType", "PoorSql");
                var logText = $"Poor Sql Command Executed :DbCommand {scope.GetTemplateMessage("elapsed")}\r\n" +
                               $"{scope.GetTemplateMessage("commandType")}\r\n" +
                               $"{scope.GetTemplateMessage("commandTimeout")}\r\n" +
                               $"{scope.GetTemplateMessage("parameters")}\r\n" +
                               $"{scope.GetTemplateMessage("commandText")}\r\n" +
                               $"{scope.GetTemplateMessage("threshold")}";

                logger.LogWarning(logText);
            }
            else
            {
                scope.PushProperty("SqlLogType", "Normal");
                var logText = $"Sql Command Executed :DbCommand {scope.GetTemplateMessage("elapsed")}\r\n" +
                               $"{scope.GetTemplateMessage("commandType")}\r\n" +
                               $"{scope.GetTemplateMessage("commandTimeout")}\r\n" +
                               $"{scope.GetTemplateMessage("parameters")}\r\n" +
                               $"{scope.GetTemplateMessage("commandText")}\r\n" +
                               $"{scope.GetTemplateMessage("threshold")}";

                logger.LogInformation(logText);
            }

            // Runs for every command that reached this point, failed, slow or normal, after its
            // log entry is written.
            AddMetricsInfo(sqlId, elapsed, ex != null, isPoorSql);
        }
    }


    private string FormatParameters(DbParameterCollection collection)
    {
        // Read on each call, so the choice between real values and a '?' mask follows the
        // configuration in effect for this command.
        var parameterValueEnabled = configuration.GetValue(
            LoggingConstants.LoggingKeys_EnableSqlCommandParametersValuesLogging_ConfigKey, false);

        List<string> commandParameters = new List<string>();
        if (collection != null)
        {
            foreach (IDataParameter item in collection)
            {
                Debug.WriteLine("==========    Parameters ======================");
                Debug.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(item));
                // Each parameter becomes, for example, @p0 Int32 = 5 with values enabled or @p0
                // Int32 = '?' without, and the entries are joined with a comma and a space.
                var commandParameterValue = $"{item.ParameterName} {item.DbType} = {(parameterValueEnabled ? item.Value : "'?'")}";
                Debug.WriteLine(commandParameterValue);
                commandParameters.Add(commandParameterValue);
            }
        }

        return string.Join(", ", commandParameters);
    }

    private void AddMetricsInfo(string sqlQueryId, int databaseTime, bool hasException, bool isPoor)
    {
        try
        {
            // Metrics are off unless the key is true; a missing key reads as false.
            if (!this.configuration.GetValue<bool>(LoggingConstants.EnableMetrics_ConfigKey))
                return;

            var databaseCall = LoggingMetricsCreator.CreateMetric<DatabaseLoggingMetric>(LoggingMetricsConstants.DatabaseMetricName);
            databaseCall.DatabaseTime = databaseTime;
            databaseCall.HasException = hasException;
            // A failed command is never counted as poor: one that failed after 1500 ms has
            // HasException true and IsPoorSql false.
            databaseCall.IsPoorSql = hasException == false && isPoor == true;
            databaseCall.SqlQueryId = sqlQueryId;
            logger.LogInformation("Database Call Metric: {@Metric}", databaseCall);

            // Outside a request there is no HttpContext, so the metric is only logged above and is
            // not added to the request's propagation info.
            var loggingPropagation = this.httpContextAccessor.HttpContext?.RequestServices?
                .GetService<ILoggingPropagationInfo>();
            loggingPropagation?.AddLoggingMetric(databaseCall);
        }
        catch (Exception e)
        {
            // Errors while building or recording the metric are logged at information level and
            // swallowed, so they never reach the intercepted command.
            logger.LogInformation("Database Call Metric Exception: {Exception}", e);
        }
    }

    void LogInfo(string method, string command, string commandText)
    {
        Debug.WriteLine("Intercepted on: {0} \n {1} \n {2}", method, command, commandText);
    }

    void LogInfo(string method, string command, string commandText, string exception)
    {
        Debug.WriteLine("Intercepted on: {0} \n {1} \n {2} \n {3}", method, command, commandText, exception);
    }

    /// <summary>
    /// The executing hooks pass straight through to the base; timing is only read after execution,
    /// from the event data.
    /// </summary>
    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command,
        CommandEventData eventData, InterceptionResult<DbDataReader> result)
    {
        return base.ReaderExecuting(command, eventData, result);
    }

    public override InterceptionResult<object> ScalarExecuting(DbCommand command,
        CommandEventData eventData, InterceptionResult<object> result)
    {
        return base.ScalarExecuting(command, eventData, result);
    }

    public override InterceptionResult<int> NonQueryExecuting(DbCommand command,
        CommandEventData eventData, InterceptionResult<int> result)
    {
        return base.NonQueryExecuting(command, eventData, result);
    }

    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command,
        CommandEventData eventData, InterceptionResult<DbDataReader> result,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
    }

    public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command,
        CommandEventData eventData, InterceptionResult<object> result,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        return base.ScalarExecutingAsync(command, eventData, result, cancellationToken);
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command,
        CommandEventData eventData, InterceptionResult<int> result,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        return base.NonQueryExecutingAsync(command, eventData, result, cancellationToken);
    }

    #region ExecuteReader

    /// <summary>
    /// Each executed hook logs the command through Executed, then returns the result unchanged
    /// through the base implementation.
    /// </summary>
    public override DbDataReader ReaderExecuted(DbCommand command, CommandExecutedEventData eventData,
        DbDataReader result)
    {
        Executed("ReaderExecuted", command, eventData, result);
        return base.ReaderExecuted(command, eventData, result);
    }

    #endregion

    #region ExecuteScalar

    public override object ScalarExecuted(DbCommand command, CommandExecutedEventData eventData, object result)
    {
        Executed("ScalarExecuted", command, eventData, result);
        return base.ScalarExecuted(command, eventData, result);
    }

    #endregion

    #region ExecuteNonQuery

    public override int NonQueryExecuted(DbCommand command, CommandExecutedEventData eventData, int result)
    {
        Executed("NonQueryExecuted", command, eventData, result);
        return base.NonQueryExecuted(command, eventData, result);
    }

    #endregion

    #region ExecuteDbDataReaderAsync

    /// <summary>
    /// The async hooks call Executed synchronously and then return the base result unchanged.
    /// </summary>
    public override ValueTask<DbDataReader> ReaderExecutedAsync(DbCommand command,
        CommandExecutedEventData eventData, DbDataReader result,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        Executed("ReaderExecutedAsync", command, eventData, result);
        return base.ReaderExecutedAsync(command, eventData, result, cancellationToken);
    }

    #endregion

    #region ExecuteScalarAsync

    public override ValueTask<object> ScalarExecutedAsync(DbCommand command,
        CommandExecutedEventData eventData, object result,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        Executed("ScalarExecutedAsync", command, eventData, result);
        return base.ScalarExecutedAsync(command, eventData, result, cancellationToken);
    }

    #endregion

    #region ExecuteNonQueryAsync

    public override ValueTask<int> NonQueryExecutedAsync(DbCommand command,
        CommandExecutedEventData eventData, int result,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        Executed("NonQueryExecutedAsync", command, eventData, result);
        return base.NonQueryExecutedAsync(command, eventData, result, cancellationToken);
    }

    #endregion


    #region Cancellation

    /// <summary>
    /// Cancelled commands are not passed to Executed, so they produce no log entry or metric here.
    /// </summary>
    public override void CommandCanceled(DbCommand command, CommandEndEventData eventData)
    {
        base.CommandCanceled(command, eventData);
    }

    public override Task CommandCanceledAsync(DbCommand command, CommandEndEventData eventData,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        return base.CommandCanceledAsync(command, eventData, cancellationToken);
    }

    #endregion

    #region Failure

    /// <summary>
    /// Failures go through Executed with the exception, which selects the error branch; the
    /// exception message is passed in the result position.
    /// </summary>
    public override void CommandFailed(DbCommand command, CommandErrorEventData eventData)
    {
        Executed("NonQueryExecutedAsync", command, eventData,
            eventData.Exception.Message,
            eventData.Exception);
        base.CommandFailed(command, eventData);
    }

    public override Task CommandFailedAsync(DbCommand command, CommandErrorEventData eventData,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        Executed("NonQueryExecutedAsync", command, eventData,
            eventData.Exception.Message,
            eventData.Exception);
        return base.CommandFailedAsync(command, eventData, cancellationToken);
    }

    #endregion
}
