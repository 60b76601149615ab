/*
 * Runs both logging middlewares in a test web host and reads back what they put into
 * ILoggingPropagationInfo. The endpoint returns that info as JSON, and the tests also check
 * response headers and entries caught by a capturing provider. Cases cover header and cookie
 * propagation, token user data, route and OData splitting, failed requests, and logging switched
 * off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Base.Log;
using Base.Log.Middlewares;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Tests.Logging;
using Tests.Security;
using Xunit;

namespace Tests.WebLogging
{
    public class WebLoggingTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test sees only its own captured
        /// entries.
        /// </summary>
        private readonly CapturingLoggerProvider logs = new CapturingLoggerProvider();

        /// <summary>
        /// The host's part: settings, the captured logs, the logging services and the pipeline with
        /// both middlewares around routing; the endpoint answers with the request's propagation info.
        /// </summary>
        private Task<WebApplication> StartHost(Dictionary<string, string> settings) => TestWebHost.StartAsync(builder =>
        {
            builder.Configuration.AddInMemoryCollection(settings);
            // Only the capturing provider stays, so the tests see just what this host logs.
            builder.Logging.ClearProviders().AddProvider(logs);
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddCoreNewLogging();
        }, app =>
        {
            app.UseLoggingMiddleware();
            // The endpoint middleware comes after UseRouting, so it runs once the endpoint and
            // route values have been matched.
            app.UseRouting();
            app.UseEndpointLoggingMiddleware();
            // status binds from the query string, so ?status=500 makes the endpoint answer 500;
            // otherwise it answers 200.
            IResult Answer(ILoggingPropagationInfo info, int? status) => Results.Json(
                new { info.CorrelationId, info.ClientName, info.ServiceCallPathWithCurrentService, Properties = info.LoggingProperties }, statusCode: status ?? 200);
            app.MapGet("/{controller}/{action}/{id?}", Answer);
            // A catch-all route lets OData-style paths reach the same endpoint.
            app.MapGet("/odata/{**rest}", Answer);
        });

        private static async Task<(HttpResponseMessage response, JObject body)> Send(WebApplication app, HttpRequestMessage request)
        {
            var response = await app.GetTestClient().SendAsync(request);
            return (response, JObject.Parse(await response.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task LoggingMiddleware_fills_the_propagation_info_and_logs_the_request()
        {
            var settings = TestHost.On("Serilog:EnableLogging", "Serilog:EnableMetrics",
                "Serilog:LoggingKeys:EnableUserNameLogging", "Serilog:LoggingKeys:EnableUserFullInfoLogging");
            await using var app = await StartHost(settings);
            var request = new HttpRequestMessage(HttpMethod.Get, "/Orders/List/42");
            request.Headers.Add("X-Correlation-ID", "corr-1");
            request.Headers.Add("X-Service-Call-Path", "->Gateway");
            request.Headers.Add("x-trace-logs-counter", "5");
            request.Headers.Add("log-TraceOrder", "2");
            request.Headers.Add("client-name", "header-client");
            request.Headers.Add("Cookie", "client-name=cookie-client; log-Tenant=4");
            request.Headers.Add("log-Region", "eu");
            request.Headers.Add("authentication", SecurityDatabase.Token(2));
            request.Headers.Add("x-request-timestamp", DateTimeOffset.UtcNow.AddSeconds(-2).ToString("o"));

            var (response, body) = await Send(app, request);

            // Results.Json camel-cases the anonymous object's names, hence correlationId, while
            // the LoggingProperties dictionary keys keep their case.
            Assert.Equal("corr-1", (string)body["correlationId"]);
            // The client-name cookie wins over the header, and Tests is appended to the call path.
            // The last hop, Gateway, becomes ServiceDirectCaller, log-TraceOrder 2 comes back as
            // 3, and log- prefixed cookies and headers become properties without the prefix.
            Assert.Equal("cookie-client", (string)body["clientName"]);
            Assert.Equal("->Gateway->Tests", (string)body["serviceCallPathWithCurrentService"]);
            var properties = (JObject)body["properties"];
            Assert.Equal("Gateway", (string)properties["ServiceDirectCaller"]);
            Assert.Equal(3, (int)properties["TraceOrder"]);
            Assert.Equal(4, (int)properties["Tenant"]);
            Assert.Equal("eu", (string)properties["Region"]);
            // The token for user 2 yields the name, id and full info, with the user-name and
            // full-info keys among the settings.
            Assert.Equal("user2", (string)properties["UserName"]);
            Assert.Equal(2, (long)properties["UserId"]);
            Assert.Contains("\"UserId\":2", (string)properties["UserFullInfo"]);
            // The timestamp was two seconds old, so about 2000 is expected, and the range allows
            // for slow runs.
            Assert.InRange((double)properties["UINetworkTime"], 1000, 60000);
            // The trace counter is echoed and a total-time header is added. With metrics listed,
            // exactly one Request Metric entry is logged.
            Assert.Equal("5", response.Headers.GetValues("x-trace-logs-counter").Single());
            Assert.True(response.Headers.Contains("x-request-total-time"));
            Assert.Equal(LogLevel.Information, logs.Single("Request Succeeded").Level);
            Assert.Single(logs.Entries, e => e.Message.StartsWith("Request Metric"));
        }

        [Fact]
        public async Task EndPointLoggingMiddleware_records_the_route_with_placeholders_and_splits_OData_paths()
        {
            await using var app = await StartHost(TestHost.On("Serilog:EnableLogging"));

            var (_, routed) = await Send(app, new HttpRequestMessage(HttpMethod.Get, "/Orders/List/42"));
            var (_, odata) = await Send(app, new HttpRequestMessage(HttpMethod.Get, "/odata/Products/Get"));

            var properties = (JObject)routed["properties"];
            Assert.Equal("/Orders/List/{id}", (string)properties["HttpRequestPath"]);
            Assert.Equal("{id: 42}", (string)properties["HttpRequestParams"]);
            Assert.Equal("Orders", (string)properties["ControllerName"]);
            Assert.Equal("List", (string)properties["ActionName"]);
            Assert.Equal("http://localhost", (string)properties["HttpBaseUrl"]);
            var odataProperties = (JObject)odata["properties"];
            // For OData the raw path is kept, and the segments after /odata become the controller
            // and action.
            Assert.Equal("/odata/Products/Get", (string)odataProperties["HttpRequestPath"]);
            Assert.Equal("Products", (string)odataProperties["ControllerName"]);
            Assert.Equal("Get", (string)odataProperties["ActionName"]);
        }

        [Fact]
        public async Task A_failed_request_is_logged_as_Request_Failed_with_a_new_correlation_id()
        {
            await using var app = await StartHost(TestHost.On("Serilog:EnableLogging"));

            // No correlation header is sent, so the id must be a fresh GUID, and the 500 answer is
            // logged at Error.
            var (response, body) = await Send(app, new HttpRequestMessage(HttpMethod.Get, "/Orders/List?status=500"));

            Assert.Equal(500, (int)response.StatusCode);
            Assert.True(Guid.TryParse((string)body["correlationId"], out _));
            Assert.Equal(LogLevel.Error, logs.Single("Request Failed").Level);
        }

        [Fact]
        public async Task With_logging_off_the_request_passes_through_untouched()
        {
            await using var app = await StartHost(new Dictionary<string, string> { ["Serilog:EnableLogging"] = "false" });

            var (response, body) = await Send(app, new HttpRequestMessage(HttpMethod.Get, "/Orders/List"));

            // With EnableLogging false nothing is filled in, no timing header is added and the
            // middleware's category logs nothing.
            Assert.Null((string)body["correlationId"]);
            Assert.Empty((JObject)body["properties"]);
            Assert.False(response.Headers.Contains("x-request-total-time"));
            Assert.DoesNotContain(logs.Entries, e => e.Category == typeof(LoggingMiddleware).FullName);
        }
    }
}
