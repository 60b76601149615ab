/*
 * Tests LoggingPropagationInfo's bookkeeping and the HTTP extensions around it. One test fills a
 * scoped info and copies it into outgoing request headers through the HTTP context's
 * RequestServices. Another feeds response headers back and checks that the log counter only moves
 * forward. The last one adds simple and typed metrics and checks the totals that
 * AddRequestTotalsMetrics derives from them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Base.Log;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests.Logging
{
    public class PropagationTests
    {
        [Fact]
        public void LoggingPropagationInfo_keeps_the_call_path_counts_and_propagated_properties()
        {
            var info = new LoggingPropagationInfo();
            // The call path "A->B" plus the current service "C" gives "A->B->C", a depth of three
            // services.
            info.SetServiceCallPath("A->B", "C");
            info.IncreaseLogCount();
            // Both increment calls raise the same counter, so RequestLogsCount reads 2.
            info.IncTraceLogsCount();
            info.AddOrUpdateServicePropagationProperty("Tenant", 4);
            info.AddOrUpdateProperty("Local", "x");
            info.RequestPropertyQue.Enqueue(new KeyValuePair<string, string>("k", "v"));

            Assert.Equal("A->B->C", info.ServiceCallPathWithCurrentService);
            Assert.Equal("C", info.CurrentServiceName);
            Assert.Equal(3, info.ServiceCallDepth);
            Assert.Equal(2, info.RequestLogsCount);
            // Only the service-propagation property is listed here; the one set through
            // AddOrUpdateProperty is not.
            Assert.Equal(new Dictionary<string, object> { ["Tenant"] = 4 }, info.ServicePropagationProperties);
            Assert.Single(info.RequestPropertyQue);
        }

        [Fact]
        public void AppendLoggingInfoToHttpRequestHeaders_forwards_the_requests_logging_info()
        {
            var services = TestHost.Start(TestHost.On("Serilog:EnableLogging"));
            // The info is resolved inside a scope. Setting that scope as the context's
            // RequestServices makes the header extension find this same instance.
            using var scope = services.CreateScope();
            var info = scope.ServiceProvider.GetRequiredService<ILoggingPropagationInfo>();
            info.SetCorrelationId("corr-1");
            info.SetClientName("web");
            info.SetServiceCallPath("->Gateway", "Orders");
            // The header test expects "27" for a count set to 7.
            info.SetTraceLogCount(7);
            info.AddOrUpdateServicePropagationProperty("Tenant", 4);
            services.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            var request = new HttpRequestMessage();

            request.Headers.AppendLoggingInfoToHttpRequestHeaders();
            services.GetRequiredService<IHttpContextAccessor>().HttpContext = null;

            Assert.Equal("corr-1", request.Headers.GetValues("x-correlation-id").Single());
            Assert.Equal("web", request.Headers.GetValues("client-name").Single());
            // The existing path "->Gateway" gets "->Orders" appended.
            Assert.Equal("->Gateway->Orders", request.Headers.GetValues("x-service-call-path").Single());
            Assert.Equal("27", request.Headers.GetValues("x-trace-logs-counter").Single());
            // Service-propagation properties are sent with a "log-" prefix on their name.
            Assert.Equal("4", request.Headers.GetValues("log-Tenant").Single());
        }

        [Fact]
        public void ExtractTraceLogCounter_only_moves_the_count_forward()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(TestHost.On("Serilog:EnableLogging")).Build();
            var info = new LoggingPropagationInfo();
            info.SetTraceLogCount(10);
            HttpResponseMessage Response(string count)
            {
                var response = new HttpResponseMessage();
                response.Headers.Add("x-trace-logs-counter", count);
                return response;
            }

            // A lower count (5) and a non-numeric value leave 10 in place; only 30 moves it
            // forward.
            Response("5").ExtractTraceLogCounter(info, configuration);
            Assert.Equal(10, info.RequestLogsCount);
            Response("not a number").ExtractTraceLogCounter(info, configuration);
            Assert.Equal(10, info.RequestLogsCount);
            Response("30").ExtractTraceLogCounter(info, configuration);
            Assert.Equal(30, info.RequestLogsCount);
        }

        [Fact]
        public void AddRequestTotalsMetrics_sums_the_requests_metrics()
        {
            var info = new LoggingPropagationInfo();
            // Simple metrics under these names become the totals' request time and success flag.
            info.AddSimpleLoggingMetric("RequestTotalTime", 120);
            info.AddSimpleLoggingMetric("IsSuccessResponse", 1);
            // Three database calls with times 10, 20 and 30 give a total of 60 and a count of 3,
            // with one exception among them.
            foreach (var (time, failed, poor) in new[] { (10, false, false), (20, true, true), (30, false, true) })
            {
                var metric = LoggingMetricsCreator.CreateMetric<DatabaseLoggingMetric>("Database_Call");
                metric.DatabaseTime = time;
                metric.HasException = failed;
                metric.IsPoorSql = poor;
                info.AddLoggingMetric(metric);
            }
            // A service-locator call with IsSuccessResponse 0 counts as one error call and adds 5
            // to its time.
            info.AddLoggingMetric(new SerivceLocatorLoggingMetric { ServiceCallTime = 5, IsSuccessResponse = 0 });

            // The totals metric exists only after AddRequestTotalsMetrics.
            Assert.Null(info.GetRequestTotalsMetric());
            info.AddRequestTotalsMetrics();
            var totals = info.GetRequestTotalsMetric();

            Assert.Equal(120, totals.TotalRequestTime);
            Assert.Equal(1, totals.IsSuccessResponse);
            Assert.Equal(60, totals.TotalDatabaseTime);
            Assert.Equal(3, totals.NumberOfDbCalls);
            Assert.Equal(1, totals.NumberOfDbErrorCalls);
            Assert.Equal(1, totals.NumberOfDbPoorSqlCalls);
            Assert.Equal(1, totals.NumberOfSerLocErrorCalls);
            Assert.Equal(5, totals.TotalSerLocServiceCallTime);
        }
    }
}
