/*
 * Runs a test web host with the new logging and checks its output: a daily compact-JSON file with
 * enriched request entries, per-category level overrides, and posts to an HTTP sink played by a
 * local HttpListener. The second test drives LoggingMiddlewareHelper on a hand-built HttpContext
 * for body reading and for header, query and path formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Base.Log;
using Base.Log.Middlewares;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.WebLogging
{
    public class SerilogHostTests
    {
        [Fact]
        public async Task UseNewLogging_writes_enriched_compact_json_per_day_and_posts_to_the_http_sink()
        {
            // A unique folder lets the test expect exactly one log file in it.
            var folder = Path.Combine(Path.GetTempPath(), "serilog-host-" + Guid.NewGuid());
            // Port 0 makes the OS pick a free port, which is released at once so the HttpListener
            // acting as the sink can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var posted = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Stores each posted body and closes the response so the sink's request completes.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    using var reader = new StreamReader(context.Request.InputStream);
                    posted.Enqueue(await reader.ReadToEndAsync());
                    context.Response.Close();
                }
            });

            // The file is read only after the host is disposed at the end of this block, so
            // entries logged inside it are expected on disk by then.
            await using (var app = await TestWebHost.StartAsync(builder =>
            {
                builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["Serilog:EnableFileLogging"] = "true",
                    ["Serilog:FileLoggingBasePath"] = folder,
                    ["Serilog:ElasticUrl"] = $"http://127.0.0.1:{port}/",
                    ["Serilog:MinimumLevels:Noisy"] = "Error",
                });
                builder.WebHost.UseNewLogging();
                builder.Services.AddHttpContextAccessor();
                builder.Services.AddCoreNewLogging();
            }, app =>
            {
                app.UseLoggingMiddleware();
                app.MapGet("/", () => "ok");
            }))
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "/");
                // This header must reappear as the TraceId of the Request Succeeded entry.
                request.Headers.Add("x-correlation-id", "corr-file");
                await app.GetTestClient().SendAsync(request);
                var loggers = app.Services.GetRequiredService<ILoggerFactory>();
                loggers.CreateLogger("Noisy").LogInformation("dropped by its override");
                loggers.CreateLogger("Other").LogInformation("kept {Number}", 1);
            }

            // Exactly one file is expected, named with Tests and today's yyyyMMdd date. Each of
            // its lines parses as one JSON object whose @mt field holds the message template.
            var file = Directory.GetFiles(folder).Single();
            Assert.Matches($"Tests-logs{DateTime.Now:yyyyMMdd}\\.json$", file);
            var entries = File.ReadAllLines(file).Select(JObject.Parse).ToList();
            var succeeded = entries.Single(e => ((string)e["@mt"]).StartsWith("Request Succeeded"));
            Assert.Equal("corr-file", (string)succeeded["TraceId"]);
            Assert.NotNull(succeeded["EventType"]);
            // Tests is the application name that TestWebHost sets from the test assembly.
            Assert.Equal("Tests", (string)succeeded["ServiceName"]);
            Assert.Contains(entries, e => (string)e["@mt"] == "kept {Number}");
            Assert.DoesNotContain(entries, e => (string)e["@mt"] == "dropped by its override");
            Assert.Contains(posted, body => body.Contains("Request Succeeded"));
        }

        [Fact]
        public async Task LoggingMiddlewareHelper_formats_the_request_and_rereads_a_bounded_body()
        {
            // A limit of 5 means only the first five of the ten body characters come back. The
            // configuration is reached through RequestServices.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Serilog:HttpBodyMaxLength"] = "5" }).Build();
            var context = new DefaultHttpContext { RequestServices = new ServiceCollection().AddSingleton<IConfiguration>(configuration).BuildServiceProvider() };
            context.Request.Scheme = "https";
            context.Request.Host = new HostString("api.local");
            context.Request.PathBase = "/base";
            context.Request.Path = "/orders";
            context.Request.Headers["Accept"] = "json";
            // Both credential headers are absent from the expected formatted headers. That text
            // holds only Host, taken from Request.Host, and Accept, as {name: value} joined by a
            // comma and newline.
            context.Request.Headers["Authentication"] = "secret";
            context.Request.Headers["Authorization"] = "Bearer secret";
            context.Request.Query = new QueryCollection(new Dictionary<string, StringValues> { ["page"] = "2" });
            context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes("0123456789"));

            Assert.Equal("0123456789".Substring(0, 5), await LoggingMiddlewareHelper.ReadBodyFromContextAsync(context));
            // The body stream must be back at position 0 so later readers see it whole.
            Assert.Equal(0, context.Request.Body.Position);
            Assert.Equal("{Host: api.local}," + Environment.NewLine + "{Accept: json}", LoggingMiddlewareHelper.FormatHeaders(context.Request.Headers));
            Assert.Equal("{page: 2}", LoggingMiddlewareHelper.FormatQueryString(context.Request.Query));
            Assert.Equal("{id: 42}", LoggingMiddlewareHelper.FormatRequestParams(new Dictionary<string, object> { ["id"] = "42" }));
            // The base path joins scheme, host and PathBase. GetPath with false gives the path
            // alone.
            Assert.Equal("https://api.local/base", LoggingMiddlewareHelper.GetBasePath(context));
            Assert.Equal("/orders", LoggingMiddlewareHelper.GetPath(context, false));
        }
    }
}
