/*
 * Serilog enrichers that add derived properties to each log event without replacing properties
 * already present.
 */
using Serilog.Core;
using Serilog.Events;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Base.Log.Serilog
{
    public class EventTypeEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // The Murmur32 hash of the message template text becomes EventType, so events from the
            // same template share one value whatever their argument values.
            Murmur.Murmur32 alg = Murmur.MurmurHash.Create32(managed: true);
            byte[] bytes = Encoding.UTF8.GetBytes(logEvent.MessageTemplate.Text);
            byte[] hash = alg.ComputeHash(bytes);
            uint mHash = BitConverter.ToUInt32(hash, 0);

            LogEventProperty eventTypeProperty = propertyFactory.CreateProperty("EventType", mHash);
            logEvent.AddPropertyIfAbsent(eventTypeProperty);
        }
    }

    // utc time
    public class UtcTimeStampEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // Stores the event's own timestamp converted to UTC.
            LogEventProperty eventTypeProperty = propertyFactory.CreateProperty("UtcTimestamp", logEvent.Timestamp.UtcDateTime);
            logEvent.AddPropertyIfAbsent(eventTypeProperty);
        }
    }
}
