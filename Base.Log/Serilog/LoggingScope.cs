/*
 * Factory methods for DynamicLoggingScope: BeginScope first applies the enable-logging config key
 * through EnrichIfConfigKeysEnabled and then pushes the given properties, while CreateScope pushes
 * them without that check.
 */
using Base.Support;
using log4net;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using System.Collections.Generic;

namespace Base.Log.Serilog
{
    public static class LoggingScope
    {
        public static ILoggingScope BeginScope(Dictionary<string, object> properties = null)
        {
            var context = new DynamicLoggingScope();
            context.EnrichIfConfigKeysEnabled(LoggingConstants.EnableLogging_ConfigKey);
            context.PushProperties(properties);
            return context;
        }

        public static ILoggingScope CreateScope(Dictionary<string, object> properties = null)
        {
            var context = new DynamicLoggingScope();
            context.PushProperties(properties);
            return context;
        }
    }
}
