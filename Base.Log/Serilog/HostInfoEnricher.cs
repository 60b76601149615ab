/*
 * Adds the machine's host name and its first IPv4 and first IPv6 addresses to each log event,
 * skipping a null event or factory.
 */
using Serilog.Core;
using Serilog.Events;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Base.Log.Serilog
{
    public class HostInfoEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent == null) return;
            if (propertyFactory == null) return;

            // The host name and the DNS lookup both run on every event.
            var hostName = Dns.GetHostName();
            var hostNameProperty = propertyFactory.CreateProperty("HostName", hostName);
            logEvent.AddPropertyIfAbsent(hostNameProperty);

            var ipHostEntry = Dns.GetHostEntry(hostName);
            // When no address of this family exists, ipv4 is null and the property is created from
            // that null.
            var ipv4 = ipHostEntry.AddressList.FirstOrDefault(@add => @add.AddressFamily == AddressFamily.InterNetwork);
            var ipv4Property = propertyFactory.CreateProperty("HostIP", ipv4);
            logEvent.AddPropertyIfAbsent(ipv4Property);

            var ipv6 = ipHostEntry.AddressList.FirstOrDefault(@add => @add.AddressFamily == AddressFamily.InterNetworkV6);
            var ipv6Property = propertyFactory.CreateProperty("HostIPV6", ipv6);
            logEvent.AddPropertyIfAbsent(ipv6Property);
        }
    }
}
