/*
 * Carries per-request logging state across service-to-service HTTP calls and summarizes the
 * metrics collected during a request. AppendLoggingInfoToHttpRequestHeaders reads the current
 * request's ILoggingPropagationInfo and configuration through the HTTP context. It copies the
 * correlation id, client name, call path, log counter and propagation properties into outgoing
 * headers. ExtractTraceLogCounter reads the counter back from the response and keeps the larger
 * value. AddSimpleLoggingMetric and AddRequestTotalsMetrics both append to the same LoggingMetrics
 * list that the totals and GetRequestTotalsMetric read from, so simple metrics must be added
 * before the totals are built.
 */
using Base.Log.Serilog;
using Base.Support;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace Base.Log
{
    public static class LoggingPropagationInfoExtensions
    {
        public static void AppendLoggingInfoToHttpRequestHeaders(this HttpRequestHeaders requestHeaders)
        {
            // Every exception is swallowed, so a failure while gathering logging info leaves the
            // outgoing request unchanged, or with whatever headers were added before the failure.
            try
            {
                //get http context accessor
                IConfiguration configuration;
                IHttpContextAccessor contextAccessor;
                // The scope only resolves IHttpContextAccessor and is disposed at once; the
                // per-request services are then taken from HttpContext.RequestServices, so the
                // values belong to the current request.
                using (var scope = ServiceActivator.GetScope())
                {
                    if (scope == null || scope.ServiceProvider == null)
                        return;

                    contextAccessor = (IHttpContextAccessor)scope.ServiceProvider.GetService(typeof(IHttpContextAccessor));
                }

                if (contextAccessor == null)
                    return;

                //get logging info from IHttpContextAccessor HttpContext RequestServices
                var loggingInfo = contextAccessor.HttpContext.RequestServices.GetService<ILoggingPropagationInfo>();
                configuration = contextAccessor.HttpContext.RequestServices.GetService<IConfiguration>();


                // Headers are only written when the enable-logging key reads true; a missing key
                // gives false and nothing is added.
                var isEnabled = configuration.GetValue<bool>(LoggingConstants.EnableLogging_ConfigKey);
                if (isEnabled)
                {
                    // Empty or whitespace values are left out rather than sent as empty headers.
                    if (!string.IsNullOrWhiteSpace(loggingInfo.CorrelationId))
                        requestHeaders.Add(LoggingConstants.CorrelationIdHeaderName, loggingInfo.CorrelationId);

                    if (!string.IsNullOrWhiteSpace(loggingInfo.ClientName))
                        requestHeaders.Add(LoggingConstants.ClientNameHeaderName, loggingInfo.ClientName);

                    // Sends the path including this service, so the next service receives it as
                    // the path before itself.
                    if (!string.IsNullOrWhiteSpace(loggingInfo.ServiceCallPathWithCurrentService))
                        requestHeaders.Add(LoggingConstants.ServiceCallPathHeaderName, loggingInfo.ServiceCallPathWithCurrentService);
                    
                    // The counter sent is the local count plus 20; for example, 5 logs so far
                    // gives the header value 25.
                    requestHeaders.Add(LoggingConstants.TraceLogsCounterHeaderName, (loggingInfo.RequestLogsCount + 20).ToString());

                    // Each propagation property becomes a header named with the prefix log-, so
                    // key X is sent as header log-X.
                    foreach (var item in loggingInfo.ServicePropagationProperties)
                    {
                        requestHeaders.Add("log-" + item.Key, item.Value?.ToString());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void ExtractTraceLogCounter(this HttpResponseMessage response, ILoggingPropagationInfo loggingInfo,
            IConfiguration configuration)
        {
            try
            {
                // Does nothing when the logging info or response is missing or logging is
                // disabled; any exception below is swallowed.
                if (loggingInfo == null || response == null || !configuration.GetValue<bool>(LoggingConstants.EnableLogging_ConfigKey))
                    return;

                // A missing header yields a default pair whose Value is null, so the
                // null-conditional chain and the ?? fall back to 0.
                var traceLogCount = response.Headers.FirstOrDefault(k => k.Key == LoggingConstants.TraceLogsCounterHeaderName)
                    .Value?.FirstOrDefault()?.ParseToIntOrNull() ?? 0;
                // The count only moves upward: with 30 locally, a header of 45 sets 45, while a
                // header of 10 leaves 30.
                if (loggingInfo != null && traceLogCount > loggingInfo.RequestLogsCount)
                    loggingInfo.SetTraceLogCount(traceLogCount);
            }
            catch (Exception)
            {
            }
        }

        #region helers

        /// <summary>
        /// This is temporary solution when metrics are on single service, because in this case we don't have Middleware
        /// </summary>
        /// <param name="loggingInfo"></param>
        public static void AddRequestTotalsMetrics(this ILoggingPropagationInfo loggingInfo)
        {
            var allMetrics = loggingInfo.LoggingMetrics;
            // Service-locator and database metrics are gathered by runtime type, while the
            // single-value metrics below are found by name.
            var serlocTimeMetrics = allMetrics.Where(l => l is SerivceLocatorLoggingMetric)
                .Cast<SerivceLocatorLoggingMetric>().ToList();
            var dbMetrics = allMetrics.Where(l => l is DatabaseLoggingMetric).Cast<DatabaseLoggingMetric>().ToList();

            // The as cast gives null when a metric with this name holds a different value type,
            // for example a RequestTotalTime added as long, and the total then gets null.
            var requestTime = allMetrics.FirstOrDefault(v => v.MetricName == "RequestTotalTime") as SimpleLoggingMetric<int>;
            var isSuccessResponse = allMetrics.FirstOrDefault(v => v.MetricName == "IsSuccessResponse") as SimpleLoggingMetric<int>;
            Debug.WriteLine($"request time: {requestTime?.Value}");

            var uiNetworkTime = allMetrics.FirstOrDefault(v => v.MetricName == "UINetworkTime") as SimpleLoggingMetric<int>;
            var uiPoorNetworkTime = allMetrics.FirstOrDefault(v => v.MetricName == "IsPoorUINetworkTime") as SimpleLoggingMetric<bool>;
            var estimatedCPU = allMetrics.FirstOrDefault(v => v.MetricName == "EstimatedCPU") as SimpleLoggingMetric<float>;
            var esitmatedMemory = allMetrics.FirstOrDefault(v => v.MetricName == "EstimatedMemory") as SimpleLoggingMetric<float>;
            var esitmatedVirtualMemory = allMetrics.FirstOrDefault(v => v.MetricName == "EstimatedVirtualMemory") as SimpleLoggingMetric<float>;

            Debug.WriteLine($"ui Network time: {uiNetworkTime?.Value}");

            var totalMetric = LoggingMetricsCreator.CreateMetric<RequestLoggingTotalMetric>("RequestTotalsMetrics");
            totalMetric.NumberOfSerLocCalls = serlocTimeMetrics.Count();
            // A service-locator call counts as an error only when its IsSuccessResponse equals 0.
            totalMetric.NumberOfSerLocErrorCalls = serlocTimeMetrics.Count(m => m.IsSuccessResponse == 0);
            totalMetric.TotalRequestTime = requestTime?.Value;
            totalMetric.IsSuccessResponse = isSuccessResponse?.Value;
            // A missing time counts as 0 in each sum.
            totalMetric.TotalSerLocServiceCallTime = serlocTimeMetrics.Sum(s => s.ServiceCallTime ?? 0);

            totalMetric.TotalSerLocTime = serlocTimeMetrics.Sum(s => s.ServiceLocatorTime ?? 0);
            totalMetric.TotalIntraServiceCommunicationTime = serlocTimeMetrics.Sum(s => s.IntraServiceCommunicationTime ?? 0);

            totalMetric.TotalSerLocSerializationTime = serlocTimeMetrics.Sum(s => s.SerializationTime ?? 0);


            totalMetric.TotalDatabaseTime = dbMetrics.Sum(s => s.DatabaseTime ?? 0);
            totalMetric.NumberOfDbCalls = dbMetrics.Count();
            totalMetric.NumberOfDbErrorCalls = dbMetrics.Count(m => m.HasException);
            // A failed database call is never also counted as poor SQL.
            totalMetric.NumberOfDbPoorSqlCalls = dbMetrics.Count(m => !m.HasException && m.IsPoorSql);

            totalMetric.UINetworkTime = uiNetworkTime?.Value;
            totalMetric.IsPoorUINetworkTime = uiPoorNetworkTime?.Value;
            totalMetric.EstimatedCPU = estimatedCPU?.Value;
            totalMetric.EstimatedMemory = esitmatedMemory?.Value;
            totalMetric.EstimatedVirtualMemory = esitmatedVirtualMemory?.Value;


            // The totals metric joins the same list it was built from.
            loggingInfo.AddLoggingMetric(totalMetric);
        }


        public static RequestLoggingTotalMetric GetRequestTotalsMetric(this ILoggingPropagationInfo loggingInfo)
        {
            var allMetrics = loggingInfo.LoggingMetrics;
            // Returns the first totals metric in the list, or null when AddRequestTotalsMetrics
            // has not run.
            var totalMetric = allMetrics.OfType<RequestLoggingTotalMetric>().FirstOrDefault();
            return totalMetric;
        }

        /// <summary>
        /// The metric is stored with its name and exact type T, which is how
        /// AddRequestTotalsMetrics finds it; RequestTotalTime, for example, must be added with an
        /// int value to be read there.
        /// </summary>
        public static void AddSimpleLoggingMetric<T>(this ILoggingPropagationInfo loggingInfo, string name, T value)
        {
            var measurement = LoggingMetricsCreator.CreateMetric<SimpleLoggingMetric<T>>(name);
            measurement.Value = value;

            loggingInfo.AddLoggingMetric(measurement);
        }
        #endregion
    }
}
