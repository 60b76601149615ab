/*
 * Keeps one process-wide service provider so that code without constructor injection can still
 * create dependency-injection scopes. Configure must run before GetScope is called with no
 * argument, or that call returns null.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Base.Support
{
    public class ServiceActivator
    {
        internal static IServiceProvider _serviceProvider;
        public static void Configure(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public static IServiceScope GetScope(IServiceProvider serviceProvider=null)
        {
            var provider = serviceProvider == null ? _serviceProvider : serviceProvider;
            // A provider without an IServiceScopeFactory makes GetRequiredService throw. The
            // caller owns the returned scope and must dispose it.
            return provider?.GetRequiredService<IServiceScopeFactory>().CreateScope();
        }
    }
}
