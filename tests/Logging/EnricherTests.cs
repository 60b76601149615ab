/*
 * Runs each Serilog enricher through a fresh logger that writes to a CollectingSink, then reads
 * scalar properties off the captured events. Most enrichers need no host. The request enricher
 * test starts TestHost so that an HTTP context accessor exists, and sets the context items the
 * enricher reads. It clears that context before it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Base.Log;
using Base.Log.Serilog;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Tests.Logging
{
    public class EnricherTests
    {
        /// <summary>
        /// Builds a new logger around a single enricher for each call. The sink's queue keeps the
        /// events in write order, so index 0 is the first entry.
        /// </summary>
        private static List<LogEvent> Write(ILogEventEnricher enricher, params (string template, object value)[] entries)
        {
            var sink = new CollectingSink();
            var logger = new LoggerConfiguration().Enrich.With(enricher).WriteTo.Sink(sink).CreateLogger();
            foreach (var (template, value) in entries)
                logger.Information(template, value);
            return sink.Events.ToList();
        }

        /// <summary>
        /// The cast throws if the property is missing or is not a scalar, so a missing enrichment
        /// fails the test at this point.
        /// </summary>
        private static object Value(LogEvent logEvent, string key) => ((ScalarValue)logEvent.Properties[key]).Value;

        [Fact]
        public void EventTypeEnricher_gives_one_id_per_template()
        {
            // The first two events share a template but not their values, and the third changes
            // the template. The assertions show that EventType follows the template only.
            var events = Write(new EventTypeEnricher(), ("Order {Id} saved", 1), ("Order {Id} saved", 2), ("Order {Id} deleted", 1));

            Assert.Equal(Value(events[0], "EventType"), Value(events[1], "EventType"));
            Assert.NotEqual(Value(events[0], "EventType"), Value(events[2], "EventType"));
        }

        [Fact]
        public void UtcTimeStamp_and_HostInfo_enrichers_add_time_and_host()
        {
            var utc = Write(new UtcTimeStampEnricher(), ("entry {X}", 1)).Single();
            var host = Write(new HostInfoEnricher(), ("entry {X}", 1)).Single();

            // UtcTimestamp is expected to be exactly the event's own timestamp in UTC.
            Assert.Equal(utc.Timestamp.UtcDateTime, Value(utc, "UtcTimestamp"));
            Assert.Equal(Dns.GetHostName(), Value(host, "HostName"));
            // Only the presence of HostIP is checked, since its value depends on the machine.
            Assert.Contains("HostIP", host.Properties.Keys);
        }

        [Fact]
        public void RequestAllInfoEnricher_adds_the_requests_propagation_properties_counter_and_time()
        {
            var services = TestHost.Start(new Dictionary<string, string>());
            var info = new LoggingPropagationInfo();
            info.SetCorrelationId("corr-1");
            var context = new DefaultHttpContext();
            services.GetRequiredService<IHttpContextAccessor>().HttpContext = context;

            // Logged before any items are set, so no counter may appear yet.
            var without = Write(new RequestAllInfoEnricher(), ("entry {X}", 1)).Single();
            // The enricher reads the propagation info under this literal key.
            context.Items["ILoggingPropagationInfo"] = info;
            context.Items[LoggingConstants.RequestStartUtcTicks] = DateTimeOffset.UtcNow.UtcTicks;
            context.Items[LoggingConstants.ResponseTimeKey] = Stopwatch.StartNew();
            Thread.Sleep(200);
            var with = Write(new RequestAllInfoEnricher(), ("entry {X}", 1), ("entry {X}", 2));

            Assert.DoesNotContain("TraceLogCounter", without.Properties.Keys);
            Assert.Equal("corr-1", Value(with[0], "TraceId"));
            // The counter rises by one per event within the same request: 1, then 2.
            Assert.Equal(1, Value(with[0], "TraceLogCounter"));
            Assert.Equal(2, Value(with[1], "TraceLogCounter"));
            // UtcGeneralTicks must lie within one second of the event's timestamp.
            Assert.InRange((long)Value(with[0], "UtcGeneralTicks") - with[0].Timestamp.UtcTicks, -TimeSpan.TicksPerSecond, TimeSpan.TicksPerSecond);
            // The accessor holds this context beyond the test, so it is cleared to keep it away
            // from other tests' enrichers.
            services.GetRequiredService<IHttpContextAccessor>().HttpContext = null;
        }
    }
}
