using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Base.Log
{
    public class LoggingPropagationInfo : ILoggingPropagationInfo
    {
        public string ClientName => _clientName;
        public string CorrelationId => _correlationId;
        public string ServiceCallPath => _serviceCallPath;
        public int ServiceCallDepth => _serviceCallDepth;
        public int RequestLogsCount => _requestLogsCount;
        public string ServiceCallPathWithCurrentService => _serviceCallPathWithCurrentServiceName;
        public string CurrentServiceName => _currentServiceName;
        public ConcurrentQueue<KeyValuePair<string, string>> RequestPropertyQue { get; } = new ConcurrentQueue<KeyValuePair<string, string>>();
        public IReadOnlyDictionary<string, object> LoggingProperties => loggingProperties;
        /// <summary>
        /// Returns a copy; later metrics added do not appear in it, and order is not kept.
        /// </summary>
        public IReadOnlyList<LoggingMetricBase> LoggingMetrics => _loggingMetrics.ToList();
        public IReadOnlyDictionary<string, object> ServicePropagationProperties
        {
            get {
                Dictionary<string, object> properties = new Dictionary<string, object>();
                // Distinct guards against a key added twice; each pKey must still be in
                // loggingProperties, else the indexer throws KeyNotFoundException.
                foreach (var pKey in servicePropagationKeys.Distinct())
                {
                    properties[pKey] = loggingProperties[pKey];
                }

                return properties;
            }
        }
        private object _clientNameLock = new object();
        private object _correlationIdLock = new object();
        private object _serviceCallPathLock = new object();
        private object _propagationPropertiesCounterLock = new object();

        ConcurrentBag<LoggingMetricBase> _loggingMetrics = new ConcurrentBag<LoggingMetricBase>();
        private ConcurrentDictionary<string, object> loggingProperties = new ConcurrentDictionary<string, object>();
        private ConcurrentBag<string> servicePropagationKeys = new ConcurrentBag<string>();
        private string _clientName;
        private string _correlationId;
        private string _serviceCallPath;
        private int _serviceCallDepth;
        private string _serviceCallPathWithCurrentServiceName;
        private string _currentServiceName;

        private int _requestLogsCount;

        public int IncTraceLogsCount()
        {
            // Atomic, so parallel logs in one request get distinct counts; returns the new value.
            return Interlocked.Increment(ref _requestLogsCount);
        }

        public void IncreaseLogCount()
        {
            Interlocked.Increment(ref _requestLogsCount);
        }

        public void SetTraceLogCount(int value)
        {
            // Only raises the count, even when another thread changes it meanwhile.
            int current;
            while ((current = _requestLogsCount) < value && Interlocked.CompareExchange(ref _requestLogsCount, value, current) != current) { }
        }

        public void AddOrUpdateProperty(string key, object value)
        {
            if (key == null)
                return;

            loggingProperties[key] = value;
        }

        public void AddOrUpdateServicePropagationProperty(string key, object value)
        {
            // The lock makes the Contains-then-Add pair atomic; ConcurrentBag alone would allow
            // duplicate keys.
            lock (_propagationPropertiesCounterLock) 
            {
                // Null keys are ignored, since a ConcurrentDictionary cannot hold them.
                if (key == null)
                    return;

                loggingProperties[key] = value;
                
                if (!servicePropagationKeys.Contains(key))
                    servicePropagationKeys.Add(key);
            }
        }

        public void SetClientName(string value)
        {
            lock (_clientNameLock)
            {
                _clientName = value;
                // The field and the property are set under one lock so readers see the same value.
                loggingProperties["ClientName"] = value;
            }
        }

        public void SetCorrelationId(string value)
        {
            lock (_correlationIdLock)
            {
                _correlationId = value;
                loggingProperties["TraceId"] = value;
            }
        }

        public void SetServiceCallPath(string value, string serviceName)
        {
            lock (_serviceCallPathLock)
            {
                _serviceCallPath = value;
                _currentServiceName = serviceName;
                // Example: value "A->B", serviceName "C" gives "A->B->C".
                _serviceCallPathWithCurrentServiceName = value + "->" + serviceName; 
                // Empty segments are dropped, so value "" with "C" gives depth 1; "A->B->C" gives
                // 3.
                _serviceCallDepth = _serviceCallPathWithCurrentServiceName.Split(new[] { "->" }, StringSplitOptions.RemoveEmptyEntries).Length;
                loggingProperties["ServiceCallPath"] = value;
            }
        }

        public void AddLoggingMetric(LoggingMetricBase loggingMetric)
        {
            _loggingMetrics.Add(loggingMetric);
        }
    }
}
