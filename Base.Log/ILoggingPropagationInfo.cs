using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Collections.Concurrent;
using System.Collections.Generic;
namespace Base.Log
{
    /// <summary>
    /// Create for every http request
    /// </summary>
    public partial interface ILoggingPropagationInfo : ILoggingCommonProperties
    {
        /// <summary>
        /// log trace correlation id
        /// </summary>
        string CorrelationId { get; }

        /// <summary>
        /// this service name
        /// </summary>
        string CurrentServiceName { get; }

        /// <summary>
        /// client name. can be empty
        /// </summary>
        string ClientName { get; }

        /// <summary>
        /// Call path before this service
        /// </summary>
        string ServiceCallPath { get; }

        /// <summary>
        /// service call path
        /// </summary>
        string ServiceCallPathWithCurrentService { get; }

        /// <summary>
        /// number of logs on single request
        /// </summary>
        int RequestLogsCount { get; }

        /// <summary>
        /// number of logs on single request
        /// </summary>
        void IncreaseLogCount();
        /// <summary>
        /// Raises the stored count; callers elsewhere pass the larger of the local and a
        /// downstream-reported value.
        /// </summary>
        void SetTraceLogCount(int count);

        /// <summary>
        /// propperty que
        /// </summary>
        ConcurrentQueue<KeyValuePair<string, string>> RequestPropertyQue { get; }
    }
}
