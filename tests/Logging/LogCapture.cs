/*
 * Test plumbing shared by the logging tests. CapturingLoggerProvider records
 * Microsoft.Extensions.Logging entries and flattens their scope pairs into a dictionary.
 * CollectingSink records Serilog events. TestHost builds a service provider from in-memory
 * settings, logging, the HTTP context accessor and scoped propagation info, and passes it to
 * ServiceActivator.Configure. Each test calls Start before it runs the code under test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Base.Log;
using Base.Support;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog.Core;
using Serilog.Events;

namespace Tests.Logging
{
    /// <summary>
    /// One entry written through Microsoft.Extensions.Logging, with the values of its scopes.
    /// </summary>
    public record CapturedEntry(string Category, LogLevel Level, string Message, Exception Exception, Dictionary<string, object> Scope);

    /// <summary>
    /// The host's logger provider in the tests: it keeps every entry with its scope values.
    /// </summary>
    public sealed class CapturingLoggerProvider : ILoggerProvider, ISupportExternalScope
    {
        /// <summary>
        /// A local scope provider, used until a logger factory calls SetScopeProvider. After that,
        /// scopes are shared with the factory.
        /// </summary>
        private IExternalScopeProvider scopes = new LoggerExternalScopeProvider();
        /// <summary>
        /// A concurrent queue, because some tested paths log from other threads.
        /// </summary>
        public ConcurrentQueue<CapturedEntry> Entries { get; } = new ConcurrentQueue<CapturedEntry>();

        public ILogger CreateLogger(string categoryName) => new CapturingLogger(this, categoryName);
        public void SetScopeProvider(IExternalScopeProvider scopeProvider) => scopes = scopeProvider;
        public void Dispose() { }

        /// <summary>
        /// Throws unless exactly one entry starts with the text, so tests give their messages
        /// distinct openings.
        /// </summary>
        public CapturedEntry Single(string messageStart) => Entries.Single(e => e.Message.StartsWith(messageStart));

        private sealed class CapturingLogger : ILogger
        {
            private readonly CapturingLoggerProvider provider;
            private readonly string category;

            public CapturingLogger(CapturingLoggerProvider provider, string category)
            {
                this.provider = provider;
                this.category = category;
            }

            /// <summary>
            /// Pushes onto the shared provider; disposing the result pops the scope again.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => provider.scopes.Push(state);
            /// <summary>
            /// Every level counts as enabled; filtering is left to the minimum level the host sets.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                var scope = new Dictionary<string, object>();
                // Scopes arrive from outermost to innermost, so for a repeated key the innermost
                // scope's value wins.
                provider.scopes.ForEachScope((value, values) =>
                {
                    // Only key/value scopes add entries; string scopes and other scope states are
                    // skipped.
                    if (value is IEnumerable<KeyValuePair<string, object>> pairs)
                        foreach (var pair in pairs) values[pair.Key] = pair.Value;
                }, scope);
                provider.Entries.Enqueue(new CapturedEntry(category, logLevel, formatter(state, exception), exception, scope));
            }
        }
    }

    /// <summary>
    /// A Serilog sink that keeps every event.
    /// </summary>
    public sealed class CollectingSink : ILogEventSink
    {
        public ConcurrentQueue<LogEvent> Events { get; } = new ConcurrentQueue<LogEvent>();
        public void Emit(LogEvent logEvent) => Events.Enqueue(logEvent);
    }

    /// <summary>
    /// The host's part: settings, logging and the HTTP context accessor in a service provider
    /// handed to ServiceActivator.
    /// </summary>
    public static class TestHost
    {
        /// <summary>
        /// The services callback runs after the defaults are added, so it can add to or replace
        /// those registrations before the provider is built.
        /// </summary>
        public static ServiceProvider Start(Dictionary<string, string> settings, CapturingLoggerProvider logs = null, Action<IServiceCollection> services = null)
        {
            var collection = new ServiceCollection();
            collection.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
            collection.AddLogging(builder =>
            {
                // Trace is the lowest level, so every entry reaches the capturing provider.
                builder.SetMinimumLevel(LogLevel.Trace);
                if (logs != null) builder.AddProvider(logs);
            });
            collection.AddHttpContextAccessor();
            // Scoped, so every DI scope gets its own propagation info.
            collection.AddScoped<ILoggingPropagationInfo, LoggingPropagationInfo>();
            services?.Invoke(collection);
            var provider = collection.BuildServiceProvider();
            ServiceActivator.Configure(provider);
            return provider;
        }

        /// <summary>
        /// Turns each key into a switch; for example, On("Serilog:EnableLogging") gives {
        /// "Serilog:EnableLogging": "true" }.
        /// </summary>
        public static Dictionary<string, string> On(params string[] keys) => keys.ToDictionary(k => k, k => "true");
    }
}
