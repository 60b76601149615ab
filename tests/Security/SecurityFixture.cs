/*
 * Builds the security database and the pieces the security tests share. A fixture recreates the
 * database and seeds roles and permissions, and a helper makes signed tokens. A minimal web host
 * exposes one endpoint, guarded by the Permission policy, that answers with the request's
 * IUserInfo as JSON, so a test can see which user the handler filled in.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Base.Repository.User;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using Security.Identity;

namespace Tests.Security
{
    /// <summary>
    /// The security database from the shipped schema, with users 1 (role 1), 2 (granted
    /// Orders/List) and 3 (nothing), and a static Public/Info permission.
    /// </summary>
    public class SecurityDatabase
    {
        public SecurityDatabase()
        {
            // The database named in the SecurityEntities connection string is dropped and created
            // over a separate connection to the postgres database, because PostgreSQL cannot drop
            // the database a connection is using; with (force) ends other sessions still attached
            // to it.
            var connectionString = TestSettings.Configuration.GetConnectionString("SecurityEntities");
            var database = new NpgsqlConnectionStringBuilder(connectionString).Database;
            using (var admin = new NpgsqlConnection(TestSettings.ConnectionString("postgres")))
            {
                admin.Open();
                new NpgsqlCommand($"drop database if exists {database} with (force)", admin).ExecuteNonQuery();
                new NpgsqlCommand($"create database {database}", admin).ExecuteNonQuery();
            }
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema", "security.sql")), connection).ExecuteNonQuery();
            // The controller name is stored as ' Orders ' with spaces so the permission check's
            // trimming is exercised; Public/Info is the static row that any user is expected to
            // pass.
            new NpgsqlCommand(
                "insert into \"UserRole\" values (1, 1), (2, 5);" +
                "insert into \"ServerPermission\" (\"ID\", \"ControllerName\", \"ActionMethodName\", \"IsStatic\") values (1, ' Orders ', 'List', false), (2, 'Public', 'Info', true);" +
                "insert into \"UserServerPermission\" values (2, 1);", connection).ExecuteNonQuery();
        }

        public static string Token(long userId, DateTime? expires = null, string key = null)
        {
            // The tests read these back as the user: UserData is the user id, Sid becomes orgId 7,
            // Name gives user1, user2 and so on, and Role is a JSON array that becomes RoleIDs {
            // 1, 2 }.
            var claims = new[]
            {
                new Claim(ClaimTypes.UserData, userId.ToString()),
                new Claim(ClaimTypes.Sid, "7"),
                new Claim(ClaimTypes.Name, "user" + userId),
                new Claim(ClaimTypes.Role, "[1,2]")
            };
            var signing = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key ?? TestSettings.Configuration["Security:TokenKey"])), SecurityAlgorithms.HmacSha256);
            var end = expires ?? DateTime.UtcNow.AddMinutes(10);
            // notBefore is 20 minutes before expiry. A token whose end is one minute in the past
            // was therefore valid from 21 minutes ago, and fails only for expiry, never for being
            // used too early.
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, notBefore: end.AddMinutes(-20), expires: end, signingCredentials: signing));
        }

        /// <summary>
        /// The host's part: the policy with its requirement and handler, a scoped IUserInfo, a route
        /// /{controller}/{action}, and a result handler that leaves a failed request's response
        /// as the handler wrote it. A caller's own services and middlewares come first.
        /// </summary>
        public static Task<WebApplication> StartHost(Action<WebApplicationBuilder> services = null, Action<WebApplication> pipeline = null) => TestWebHost.StartAsync(builder =>
        {
            services?.Invoke(builder);
            builder.Services.AddAuthorization(options => options.AddPolicy("Permission", policy => policy.Requirements.Add(new DefaultPolicyRequirement(0))));
            builder.Services.AddSingleton<IAuthorizationHandler, DefaultPolicyHandler>();
            builder.Services.AddSingleton<IAuthorizationMiddlewareResultHandler, HandlerResponseResultHandler>();
            builder.Services.AddScoped<IUserInfo, UserInfo>();
        }, app =>
        {
            pipeline?.Invoke(app);
            app.UseRouting();
            app.UseAuthorization();
            app.MapGet("/{controller}/{action}", (IUserInfo user) => user).RequireAuthorization("Permission");
        });

        private sealed class HandlerResponseResultHandler : IAuthorizationMiddlewareResultHandler
        {
            public Task HandleAsync(RequestDelegate next, HttpContext context, AuthorizationPolicy policy, PolicyAuthorizationResult authorizeResult) =>
                authorizeResult.Succeeded ? next(context) : Task.CompletedTask;
        }
    }
}
