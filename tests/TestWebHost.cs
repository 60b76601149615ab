using System;
using System.Threading.Tasks;
using Base.Support;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Tests
{
    /// <summary>
    /// A host on ASP.NET Core's TestServer with the tests' appsettings.json, handed to
    /// ServiceActivator as a host does at start.
    /// </summary>
    public static class TestWebHost
    {
        public static async Task<WebApplication> StartAsync(Action<WebApplicationBuilder> services, Action<WebApplication> pipeline)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(TestWebHost).Assembly.GetName().Name });
            builder.WebHost.UseTestServer();
            services(builder);
            var app = builder.Build();
            ServiceActivator.Configure(app.Services);
            pipeline(app);
            await app.StartAsync();
            return app;
        }
    }
}
