/*
 * Registers the per-request propagation info and adds the logging middlewares to the application
 * pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Base.Log.Middlewares
{
    public static class LoggingMiddlewareExtensions
    {
        public static IServiceCollection AddCoreNewLogging(this IServiceCollection services)
        {
            // The scoped lifetime gives each request its own instance, which LoggingMiddleware
            // resolves and fills.
            services.AddScoped<ILoggingPropagationInfo, LoggingPropagationInfo>();
            return services;
        }
        public static IApplicationBuilder UseLoggingMiddleware(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<LoggingMiddleware>();
        }

        public static IApplicationBuilder UseEndpointLoggingMiddleware(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<EndPointLoggingMiddleware>();
        }
    }
}
