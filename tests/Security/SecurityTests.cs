/*
 * Checks the security layer against the seeded security database. It covers the role and
 * permission repositories directly, the Permission policy end to end through a test host, token
 * parsing in TokenManager, and the preflight middleware. Most HTTP tests start a fresh host per
 * request through Send and put a token from SecurityDatabase.Token into an Authentication,
 * authentication or appauthentication header. They then read the status, headers and body; one
 * test also turns on SQL, metric and file logging and reads the written log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Base.Log.Middlewares;
using Base.Repository.Interceptors;
using Base.Repository.UnitOfWorks;
using Base.Repository.User;
using Base.Support;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Security.BL.Tokens;
using Security.DAL.Repositories;
using Security.Identity.GlobalRequestHandler;
using Security.Model.Entities;
using Tests.Logging;
using Xunit;

namespace Tests.Security
{
    public class SecurityTests : IClassFixture<SecurityDatabase>
    {
        public SecurityTests(SecurityDatabase database) { }

        private static UnitOfWork NewUnitOfWork() => new UnitOfWork(new UserInfo(), new SecurityEntities());

        /// <summary>
        /// The host lives for one request only and is disposed when Send returns; a null header
        /// sends the request with no authentication header at all.
        /// </summary>
        private static async Task<HttpResponseMessage> Send(string path, string header = null, string token = null)
        {
            await using var app = await SecurityDatabase.StartHost();
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (header != null)
                request.Headers.Add(header, token);
            return await app.GetTestClient().SendAsync(request);
        }

        [Fact]
        public void IsInRole_matches_the_user_and_role()
        {
            ServiceActivator.Configure(null);
            var repository = new UserRoleRepository(NewUnitOfWork());

            // Seeded rows: user 1 holds role 1, user 2 holds role 5.
            Assert.True(repository.IsInRole(1, 1));
            Assert.False(repository.IsInRole(2, 1));
        }

        [Fact]
        public void CheckUserServerPermission_compares_trimmed_lower_case_and_counts_static_rows()
        {
            ServiceActivator.Configure(null);
            bool Check(long user, string controller, string action) => new VWUserPermissionRepository(NewUnitOfWork()).CheckUserServerPermission(user, controller, action);

            // User 2's grant is stored as ' Orders '/'List', so "orders " and " LIST" match only
            // once both sides are trimmed and lower-cased. User 3 has no grant but passes the
            // static Public/Info row, and user 2 has no Delete grant.
            Assert.True(Check(2, "orders ", " LIST"));
            Assert.False(Check(3, "Orders", "List"));
            Assert.True(Check(3, "public", "info"));
            Assert.False(Check(2, "Orders", "Delete"));
        }

        [Theory]
        [InlineData(1, "/Orders/Delete")]
        [InlineData(3, "/Public/Info")]
        public async Task A_valid_token_with_access_passes_and_fills_the_requests_user(long userId, string path)
        {
            // User 1 has role 1 and reaches /Orders/Delete with no permission row, while user 3
            // only reaches the static Public/Info; the endpoint echoes the IUserInfo the handler
            // filled from the token.
            var response = await Send(path, "Authentication", SecurityDatabase.Token(userId));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var user = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal(userId, (long)user["userId"]);
            Assert.Equal(7, (long)user["orgId"]);
            Assert.Equal("user" + userId, (string)user["userName"]);
        }

        [Fact]
        public async Task A_permission_checked_request_logs_its_sql_commands_and_their_metrics_under_the_request()
        {
            // A unique folder, so the single log file read below belongs to this test alone.
            var folder = Path.Combine(Path.GetTempPath(), "security-sql-" + Guid.NewGuid());
            await using (var app = await SecurityDatabase.StartHost(builder =>
            {
                builder.Configuration.AddInMemoryCollection(TestHost.On("Serilog:EnableSqlLogging", "Serilog:EnableMetrics", "Serilog:EnableFileLogging"));
                builder.Configuration["Serilog:FileLoggingBasePath"] = folder;
                builder.WebHost.UseNewLogging();
                builder.Services.AddHttpContextAccessor();
                builder.Services.AddCoreNewLogging();
                builder.Services.AddDbLoggingInterceptors();
            }, app => app.UseLoggingMiddleware().RegisterDbLoggingInterceptors()))
            {
                // Lower-case /orders/list still matches user 2's grant, since the check trims and
                // lower-cases both sides.
                var request = new HttpRequestMessage(HttpMethod.Get, "/orders/list");
                request.Headers.Add("Authentication", SecurityDatabase.Token(2));
                request.Headers.Add("x-correlation-id", "corr-sql");

                Assert.Equal(HttpStatusCode.OK, (await app.GetTestClient().SendAsync(request)).StatusCode);
            }

            // Read after the using block has disposed the host; each line is one JSON event whose
            // @mt field holds the message template.
            var entries = File.ReadAllLines(Directory.GetFiles(folder).Single()).Select(JObject.Parse).ToList();
            var commands = entries.Where(e => ((string)e["@mt"]).StartsWith("Sql Command Executed")).ToList();
            Assert.NotEmpty(commands);
            Assert.All(commands, e => Assert.Equal("corr-sql", (string)e["TraceId"]));
            var metric = entries.Single(e => ((string)e["@mt"]).StartsWith("Request Metric"))["Metric"];
            // Every logged command of the request is expected to count once in NumberOfDbCalls,
            // and EF Core's own Executed DbCommand entries carry the same correlation id.
            Assert.Equal(commands.Count, (int)metric["NumberOfDbCalls"]);
            Assert.Contains(entries, e => ((string)e["@mt"]).StartsWith("Executed DbCommand") && (string)e["TraceId"] == "corr-sql");
        }

        [Fact]
        public async Task AppAuthentication_passes_without_a_permission()
        {
            // User 3 has no permission for /Orders/Delete, yet the appauthentication header is
            // expected to let the request through.
            var response = await Send("/Orders/Delete", "appauthentication", SecurityDatabase.Token(3));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Theory]
        [InlineData("no header")]
        [InlineData("not a token")]
        [InlineData("bad signature")]
        [InlineData("no access")]
        public async Task No_token_an_invalid_token_or_no_access_gives_422(string failure)
        {
            // Covers a missing header, a header that is not a JWT, a token signed with a different
            // key, and a well-formed token for user 3, who has no Orders/List access. All four
            // must give the same 422 body without the SessionExpire header.
            var response = failure switch
            {
                "no header" => await Send("/Orders/List"),
                "not a token" => await Send("/Orders/List", "authentication", "not a token"),
                "bad signature" => await Send("/Orders/List", "Authentication", SecurityDatabase.Token(1, key: "other-signing-key-of-at-least-32-characters")),
                _ => await Send("/Orders/List", "Authentication", SecurityDatabase.Token(3))
            };

            Assert.Equal(422, (int)response.StatusCode);
            Assert.Equal("Unprocessable Entity", await response.Content.ReadAsStringAsync());
            Assert.False(response.Headers.Contains("SessionExpire"));
        }

        [Fact]
        public async Task An_expired_token_gives_422_with_the_session_expire_headers_and_the_user()
        {
            // Signed correctly but expired one minute ago, so only the expiry check fails and the
            // response carries the expiry headers and a body ending in the token's user name.
            var response = await Send("/Orders/List", "Authentication", SecurityDatabase.Token(2, DateTime.UtcNow.AddMinutes(-1)));

            Assert.Equal(422, (int)response.StatusCode);
            Assert.Equal("true", response.Headers.GetValues("SessionExpire").Single());
            Assert.Equal("SessionExpire", response.Headers.GetValues("Access-Control-Expose-Headers").Single());
            Assert.EndsWith("Token Expire for user2", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public void ExtractUserInfo_gives_the_user_of_a_valid_token_or_null()
        {
            ServiceActivator.Configure(null);

            Assert.Equal(2, TokenManager.ExtractUserInfo(SecurityDatabase.Token(2)).UserId);
            // The Role claim "[1,2]" becomes RoleIDs { 1, 2 }. An empty string or an expired token
            // gives null, while ReadExpiredToken still reads the user of the expired one.
            Assert.Equal(new long[] { 1, 2 }, TokenManager.ExtractUserInfo(SecurityDatabase.Token(2)).RoleIDs);
            Assert.Null(TokenManager.ExtractUserInfo(""));
            Assert.Null(TokenManager.ExtractUserInfo(SecurityDatabase.Token(2, DateTime.UtcNow.AddMinutes(-1))));
            Assert.Equal(2, TokenManager.ReadExpiredToken(SecurityDatabase.Token(2, DateTime.UtcNow.AddMinutes(-1))).UserId);
        }

        [Fact]
        public async Task UsePreflight_adds_the_cors_headers_and_answers_OPTIONS_with_204()
        {
            await using var app = await TestWebHost.StartAsync(_ => { }, a =>
            {
                a.UsePreflight();
                a.Run(context => context.Response.WriteAsync("next"));
            });
            var client = app.GetTestClient();
            // The local origin on port 8080 is expected to get the CORS headers and a 204 without
            // reaching next. An OPTIONS from the foreign origin and a GET without Origin get no
            // Access-Control-Allow-Origin, and the GET reaches next.
            var options = new HttpRequestMessage(HttpMethod.Options, "/any");
            options.Headers.Add("Origin", "http://localhost:8080");
            var foreign = new HttpRequestMessage(HttpMethod.Options, "/any");
            foreign.Headers.Add("Origin", "http://foreign.example");

            var preflight = await client.SendAsync(options);
            var get = await client.GetAsync("/any");

            Assert.Equal(HttpStatusCode.NoContent, preflight.StatusCode);
            Assert.Equal("http://localhost:8080", preflight.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("GET, POST, PUT, DELETE, OPTIONS", preflight.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.Equal("true", preflight.Headers.GetValues("Access-Control-Allow-Credentials").Single());
            Assert.Equal("next", await get.Content.ReadAsStringAsync());
            Assert.False(get.Headers.Contains("Access-Control-Allow-Origin"));
            Assert.False((await client.SendAsync(foreign)).Headers.Contains("Access-Control-Allow-Origin"));
        }
    }
}
