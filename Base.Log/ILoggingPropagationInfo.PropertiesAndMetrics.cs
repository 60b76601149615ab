using System.Collections.Generic;

namespace Base.Log
{
    public partial interface ILoggingPropagationInfo
    {
        int ServiceCallDepth { get; }
        /// <summary>
        /// Every entry is copied onto each log event by RequestAllInfoEnricher.
        /// </summary>
        IReadOnlyDictionary<string, object> LoggingProperties { get; }
        IReadOnlyList<LoggingMetricBase> LoggingMetrics { get; }
        IReadOnlyDictionary<string, object> ServicePropagationProperties { get; }

        void SetClientName(string value);

        void SetCorrelationId(string value);

        void SetServiceCallPath(string value, string serviceName);

        void AddOrUpdateProperty(string key, object value);

        void AddLoggingMetric(LoggingMetricBase loggingMetric);
        /// <summary>
        /// Returns the new count, and the enricher stamps it as TraceLogCounter on each event.
        /// </summary>
        int IncTraceLogsCount();

        void AddOrUpdateServicePropagationProperty(string key, object value);
    }
}
