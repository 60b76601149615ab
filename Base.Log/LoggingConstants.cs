/*
 * Holds shared string keys for request headers and logging settings, plus a small family of metric
 * objects that carry a name, a fresh Guid and timing or count values. LogFactory reads the
 * EnableLogging and EnableOldLogging keys once, in its static constructor, to choose whether a
 * message goes to the ILoggerFactory logger, the log4net loggers, both or neither. Metrics are
 * built through CreateMetric, so each instance gets its name and id set in one step.
 */
using System;

namespace Base.Log
{
    public class LoggingConstants
    {
        /// <summary>
        /// Values whose names end in HeaderName or Header are HTTP header names, and HTTP matches
        /// those without regard to case.
        /// </summary>
        public static readonly string ResponseTimeKey = "ResponseTimeKey";
        public static readonly string RequestStartUtcTicks = "RequestStartTimeStamp";
        public static readonly string CorrelationIdHeaderName = "x-correlation-id";
        public static readonly string UIRequestTimestampHeaderName = "x-request-timestamp";
        public static readonly string ServiceCallPathHeaderName = "x-service-call-path";
        public static readonly string TraceLogsCounterHeaderName = "x-trace-logs-counter";
        public static readonly string RequestTotalTimeHeader = "x-request-total-time";
        public static readonly string ServiceCallTotalTimeHeader = "x-service-call-total-time";
        public static readonly string InterserviceCommunicationTimeHeader = "x-interservice-comm-time";
        public static readonly string ClientNameHeaderName = "client-name";
        public static readonly string ServiceOrderHeaderName = "log-TraceOrder";

        /// <summary>
        /// The colon is the section separator of Microsoft.Extensions.Configuration, so this reads
        /// EnableLogging inside a Serilog section; LogFactory reads it with GetValue&lt;bool&gt;,
        /// where a missing key gives false.
        /// </summary>
        public static readonly string EnableLogging_ConfigKey = "Serilog:EnableLogging";
        /// <summary>
        /// Gates the log4net path in LogFactory independently of EnableLogging, so with both on a
        /// single message reaches both paths.
        /// </summary>
        public static readonly string EnableOldLogging_ConfigKey = "Serilog:EnableOldLogging";
        public static readonly string EnableFileLogging_ConfigKey = "Serilog:EnableFileLogging";
        public static readonly string FileLoggingBasePath_ConfigKey = "Serilog:FileLoggingBasePath";
        public static readonly string HttpBodyMaxLength_ConfigKey = "Serilog:HttpBodyMaxLength";
        public static readonly string MinimumLevel_ConfigKey = "Serilog:MinimumLevel";
        public static readonly string MinimumLevels_ConfigKey = "Serilog:MinimumLevels";
        public static readonly string ElasticUrl_ConfigKey = "Serilog:ElasticUrl";
        public static readonly string ElasticMinimumLevel_ConfigKey = "Serilog:ElasticMinimumLevel";
        public static readonly string BufferSize_ConfigKey = "Serilog:BufferSize";
        public static readonly string CheckBufferPeriod_ConfigKey = "Serilog:CheckBufferPeriod";
        public static readonly string PoorSqlLoggerThresholdInMilliSec_ConfigKey = "Serilog:PoorSqlLoggerThresholdInMilliSec";
        public static readonly string UINetworkTimeThresholdInMilliSec_ConfigKey = "Serilog:UINetworkTimeThresholdInMilliSec";
        public static readonly string EnableSqlLogging_ConfigKey = "Serilog:EnableSqlLogging";

        public static readonly string EnableMetrics_ConfigKey = "Serilog:EnableMetrics";
        public static readonly string EnableCPUAndMemoryMetrics_ConfigKey = "Serilog:EnableCPUAndMemoryMetrics";
        public static readonly string CpuMemoryMetricsReadInterval_ConfigKey = "Serilog:CpuMemoryMetricsReadInterval";

        /// <summary>
        /// These settings sit one level deeper, so their full keys carry two colons.
        /// </summary>
        public static readonly string LoggingKeys_EnableSqlStacktraceLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlStacktraceLogging";
        public static readonly string LoggingKeys_EnableSqlCommandTextLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlCommandTextLogging";
        public static readonly string LoggingKeys_EnableSqlElapsedTimeLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlElapsedTimeLogging";
        public static readonly string LoggingKeys_EnableSqlThresholdTimeLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlThresholdTimeLogging";
        public static readonly string LoggingKeys_EnableSqlCommandTimeoutLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlCommandTimeoutLogging";
        public static readonly string LoggingKeys_EnableSqlCommandTypeLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlCommandTypeLogging";
        public static readonly string LoggingKeys_EnableSqlCommandParametersLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlCommandParametersLogging";
        public static readonly string LoggingKeys_EnableSqlCommandParametersValuesLogging_ConfigKey = "Serilog:LoggingKeys:EnableSqlCommandParametersValuesLogging";
        public static readonly string LoggingKeys_EnableSqlCommandExceptionMessage_ConfigKey = "Serilog:LoggingKeys:EnableSqlCommandExceptionMessage";
        public static readonly string LoggingKeys_EnableHttpRequestBodyLogging_ConfigKey = "Serilog:LoggingKeys:EnableHttpRequestBodyLogging";
        public static readonly string LoggingKeys_EnableHttpRequestHeadersLogging_ConfigKey = "Serilog:LoggingKeys:EnableHttpRequestHeadersLogging";
        public static readonly string LoggingKeys_EnableAuthenticationTokenLogging_ConfigKey = "Serilog:LoggingKeys:EnableAuthenticationTokenLogging";
        public static readonly string LoggingKeys_EnableUserNameLogging_ConfigKey = "Serilog:LoggingKeys:EnableUserNameLogging";
        public static readonly string LoggingKeys_EnableUserFullInfoLogging_ConfigKey = "Serilog:LoggingKeys:EnableUserFullInfoLogging";
    }

    public static class LoggingMetricsCreator
    {
        /// <summary>
        /// T here is the metric type; the new() constraint lets it be built without arguments, e.g.
        /// CreateMetric&lt;SimpleLoggingMetric&lt;int&gt;&gt;("x") returns a
        /// SimpleLoggingMetric&lt;int&gt; named x.
        /// </summary>
        public static T CreateMetric<T>(string metricName)
            where T : LoggingMetricBase, new ()
        {
            var metric = new T();
            metric.MetricName = metricName;
            // A new Guid per call, so two metrics with the same name still get different ids.
            metric.MetricId = Guid.NewGuid();

            return metric;
        }
    }

    /// <summary>
    /// Shared shape of every metric; derived classes only add their own values.
    /// </summary>
    public abstract class LoggingMetricBase
    {
        public string MetricName { get; set; }
        public Guid MetricId { get; set; }
        /// <summary>
        /// Get-only and set by its initializer, so it is true on every metric and cannot be changed
        /// after construction.
        /// </summary>
        public bool IsMetric { get; } = true;
    }

    /// <summary>
    /// This T is the payload type, e.g. SimpleLoggingMetric&lt;int&gt; holds one int Value.
    /// </summary>
    public class SimpleLoggingMetric<T> : LoggingMetricBase
    {
        public T Value { get; set; }
    }

    public class SerivceLocatorLoggingMetric : LoggingMetricBase
    {
        public string CalledServiceName { get; set; }
        public string CalledActionName { get; set; }
        /// <summary>
        /// Nullable timings let an unmeasured step stay null instead of reading as 0.
        /// </summary>
        public int? ServiceCallTime { get; set; }
        public int? ServiceLocatorTime { get; set; }
        public int? SerializationTime { get; set; }
        public int? CalledServiceInternalTime { get; set; }
        public int? IntraServiceCommunicationTime { get; set; }
        public string CalledActionUrl { get; set; }
        /// <summary>
        /// Unlike the nullable timings, this is a plain int and is 0 until set.
        /// </summary>
        public int IsSuccessResponse { get; set; }
    }

    public class DatabaseLoggingMetric : LoggingMetricBase
    {
        public int? DatabaseTime { get; set; }
        public bool HasException { get; set; }
        public bool IsPoorSql { get; set; }
        public string SqlQueryId { get; set; }
    }

    /// <summary>
    /// Per-request totals; the two service-locator counters are plain ints starting at 0, while the
    /// database counts and every time are nullable and start as null.
    /// </summary>
    public class RequestLoggingTotalMetric : LoggingMetricBase
    {
        public int NumberOfSerLocCalls { get; set; }
        public int NumberOfSerLocErrorCalls { get; set; }
        public int? TotalRequestTime { get; set; }
        public int? IsSuccessResponse { get; set; }

        public int? TotalSerLocTime { get; set; }
        public int? TotalSerLocServiceCallTime { get; set; }
        public int? TotalSerLocSerializationTime { get; set; }
        public int? TotalIntraServiceCommunicationTime { get; set; }
        
        public int? TotalDatabaseTime { get; set; }
        public int? NumberOfDbErrorCalls { get; set; }
        public int? NumberOfDbCalls { get; set; }
        public int? NumberOfDbPoorSqlCalls { get; set; }

        public int? UINetworkTime { get; set; }
        public bool? IsPoorUINetworkTime { get; set; }

        /// <summary>
        /// The three Estimated values are float?, so they stay null unless a caller sets them.
        /// </summary>
        public float? EstimatedCPU { get; set; }
        public float? EstimatedMemory { get; set; }
        public float? EstimatedVirtualMemory { get; set; }
    }
}
