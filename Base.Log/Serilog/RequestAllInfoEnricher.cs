/*
 * Serilog enricher that adds request data to each log event when an HTTP context can be reached.
 * It adds stopwatch timing ticks stored in the request items, a trace counter taken from the
 * propagation info and every propagated logging property. Any failure is caught and written to the
 * self-log, so the event is still logged unenriched.
 */
using Base.Support;
using log4net.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Diagnostics;

namespace Base.Log.Serilog
{
    public class RequestAllInfoEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            try
            {
                IHttpContextAccessor httpContextAccessor;

                // The scope serves only to resolve the accessor and is disposed at once; the
                // accessor's HttpContext is read after it.
                using (var scope = ServiceActivator.GetScope())
                {
                    if (scope is null || scope.ServiceProvider is null) return;
                    httpContextAccessor = scope.ServiceProvider.GetService(typeof(IHttpContextAccessor)) as IHttpContextAccessor;
                }

                if (httpContextAccessor is null || httpContextAccessor.HttpContext is null) return;

                var httpContext = httpContextAccessor.HttpContext;
                // The propagation info sits in the request items under this literal key; without
                // it nothing is added, timing properties included.
                var loggingPropInfo = (ILoggingPropagationInfo)httpContextAccessor.HttpContext?.Items["ILoggingPropagationInfo"];
                if (loggingPropInfo == null) return;

                var timer = httpContext.Items[LoggingConstants.ResponseTimeKey] as Stopwatch;
                // A missing start value becomes zero, which suppresses UtcGeneralTicks below; a
                // non-long item makes the cast throw into the catch.
                var startTicksUtc = (long)(httpContext.Items[LoggingConstants.RequestStartUtcTicks] ?? 0L);

                var elapsedTicks = timer?.Elapsed.Ticks ?? 0L;

                if (timer != null)
                    logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("UtcRelativeTicks", elapsedTicks));

                // Absolute ticks are the request start plus the stopwatch's elapsed time, both in
                // DateTime ticks. For example, 1000 + 250 gives 1250.
                if (timer != null && startTicksUtc != 0)
                    logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("UtcGeneralTicks", startTicksUtc + elapsedTicks));

                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("TraceLogCounter", loggingPropInfo.IncTraceLogsCount()));

                // AddOrUpdate lets propagated properties replace same-named ones already on the
                // event, including the tick properties above.
                foreach (var prop in loggingPropInfo.LoggingProperties)
                {
                    logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(prop.Key, prop.Value));
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"exception while logging request and user info: {ex}");
                SerilogSelfLogging.SelfLogError<RequestAllInfoEnricher>("LoggingMiddleware.Configure exception", ex);
            }
        }
    }
}
