/*
 * Adds CORS response headers to each request that reaches this middleware, and answers OPTIONS
 * preflight requests itself with 204 without calling the rest of the pipeline. The Origin header
 * is echoed only when it appears in the configured list. UsePreflight registers the middleware, so
 * its place in the pipeline decides which later components a preflight never reaches.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Security.Identity.GlobalRequestHandler
{
    class PreflightMiddleware
    {
        private readonly RequestDelegate _next;

        public PreflightMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task Invoke(HttpContext context)
        {
            return BeginInvoke(context);
        }

        private Task BeginInvoke(HttpContext context)
        {
            try
            {
                // Only an origin listed in the setting Security:AllowedOrigins is echoed back.
                var allowedOrigins = context.RequestServices.GetService<IConfiguration>()?.GetSection("Security:AllowedOrigins").Get<string[]>() ?? Array.Empty<string>();
                // Only the first Origin value is checked, and it must match a configured entry
                // exactly, letter case included; a missing setting gives an empty list, so no
                // Allow-Origin header is sent.
                if (context.Request.Headers.ContainsKey("Origin") && allowedOrigins.Contains(context.Request.Headers["Origin"].First()))
                    context.Response.Headers.Add("Access-Control-Allow-Origin", context.Request.Headers["Origin"].First());

                // The allowed headers go out as a single comma-separated string value.
                context.Response.Headers.Add("Access-Control-Allow-Headers",
                    new[] { "Origin, X-Requested-With, Content-Type, Accept,authentication,headerAuth,Method,x-request-timestamp,X-Request-Timestamp" });
                context.Response.Headers.Add("Access-Control-Allow-Methods",
                    new[] { "GET, POST, PUT, DELETE, OPTIONS" });
                // Browsers refuse credentialed responses whose Access-Control-Allow-Origin is a
                // wildcard, so the specific echoed origin is what makes this header usable.
                context.Response.Headers.Add("Access-Control-Allow-Credentials",new[] { "true" });

                // The headers above are already set when the preflight ends here, and that is what
                // the browser reads.
                if (context.Request.Method == "OPTIONS")
                {
                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return Task.CompletedTask;
                }
            }
            catch (Exception)
            {

            }

            // Requests other than OPTIONS carry the added headers on to the next component.
            return _next(context);
        }
    }

    public static class PreflightMiddlewareExtensions
    {
        public static IApplicationBuilder UsePreflight(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<PreflightMiddleware>();
        }
    }
}
