using Serilog;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using Base.Log.Serilog;

namespace Base.Log.Middlewares
{
    public static class NewLoggingWebHostBuilderExtensions
    {

        public static IWebHostBuilder UseNewLogging(this IWebHostBuilder builder)

        {
            // Reads appsettings.json itself, not host configuration; a missing file throws.
            IConfigurationRoot configuration = new ConfigurationBuilder()
                                                     .AddJsonFile("appsettings.json")
                                                     .Build();
            // A missing key counts as false, so Serilog is not attached.
            bool enabled = configuration.GetValue(LoggingConstants.EnableLogging_ConfigKey, false);

            if (enabled) return builder.UseSerilog(SerilogConfigurations.ConfigureLogger);

            else return builder;
        }

    }
}
