/*
 * Holds three compile-time string constants, each a fixed metric name value.
 */
namespace Base.Log
{
    public static class LoggingMetricsConstants
    {
        public const string SerLocMetricName = "SLC_Call";
        public const string DatabaseMetricName = "Database_Call";
        public const string SimpleMetricName = "Simple_Metric";
    }
}
