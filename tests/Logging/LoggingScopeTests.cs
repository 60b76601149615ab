using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base.Log.Serilog;
using Serilog;
using Serilog.Events;
using Xunit;

namespace Tests.Logging
{
    /// <summary>
    /// The scope's switches come from the settings each test passes to TestHost.Start, so every
    /// test starts the host before it opens a scope.
    /// </summary>
    public class LoggingScopeTests
    {
        private readonly CollectingSink sink = new CollectingSink();
        private readonly ILogger logger;

        public LoggingScopeTests()
        {
            // Verbose keeps the Information entries from being filtered out. Enrich.FromLogContext
            // copies scope properties onto each event; without it no pushed property would reach
            // the sink.
            logger = new LoggerConfiguration().MinimumLevel.Verbose().Enrich.FromLogContext().WriteTo.Sink(sink).CreateLogger();
        }

        /// <summary>
        /// Writes one entry and returns the newest event's properties, so each call sees the scope
        /// state at that moment.
        /// </summary>
        private IReadOnlyDictionary<string, LogEventPropertyValue> Write()
        {
            logger.Information("entry");
            return sink.Events.Last().Properties;
        }

        /// <summary>
        /// Gives null when the property is not a scalar, such as a StructureValue. The indexer
        /// throws for an absent key, so absence is checked with ContainsKey instead.
        /// </summary>
        private static string Scalar(IReadOnlyDictionary<string, LogEventPropertyValue> properties, string key) =>
            (properties[key] as ScalarValue)?.Value?.ToString();

        [Fact]
        public void BeginScope_pushes_properties_until_disposed()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging"));
            using (var scope = LoggingScope.BeginScope(new Dictionary<string, object> { ["OrderId"] = 7 }))
            {
                Assert.True(scope.IsLoggingEnabled);
                Assert.Equal("7", Scalar(Write(), "OrderId"));
            }

            // Once the scope is disposed, later events no longer carry its property.
            Assert.False(Write().ContainsKey("OrderId"));
        }

        [Fact]
        public void BeginScope_pushes_nothing_with_logging_off_but_CreateScope_does()
        {
            // Empty settings leave Serilog:EnableLogging off.
            TestHost.Start(new Dictionary<string, string>());
            using (var scope = LoggingScope.BeginScope(new Dictionary<string, object> { ["OrderId"] = 7 }))
            {
                Assert.False(scope.IsLoggingEnabled);
                Assert.False(Write().ContainsKey("OrderId"));
            }

            // CreateScope pushes its property even with logging off, where BeginScope pushes
            // nothing.
            using (LoggingScope.CreateScope(new Dictionary<string, object> { ["OrderId"] = 8 }))
                Assert.Equal("8", Scalar(Write(), "OrderId"));
        }

        [Fact]
        public void PushProperty_pushes_plain_serialized_and_destructured_values_with_template_messages()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging", "Serilog:Feature"));
            // Both the key and the condition hold, so all three properties are pushed. "{key}" in
            // a template becomes the property name, so "Plain is {key}" turns into "Plain is
            // {Plain}". serilizeObject stores new { A = 1 } as the string {"A":1}.
            // destructureObject keeps the object as a StructureValue.
            using var scope = LoggingScope.BeginScope()
                .EnrichIfConfigKeysEnabled("Serilog:Feature")
                .EnrichOnCondition(() => true)
                .PushProperty("Plain", 3, templateMessage: "Plain is {key}")
                .PushProperty("Json", new { A = 1 }, serilizeObject: true)
                .PushProperties(new Dictionary<string, object> { ["Shape"] = new { B = 2 } }, destructureObject: true);

            var properties = Write();
            Assert.Equal("3", Scalar(properties, "Plain"));
            Assert.Equal("{\"A\":1}", Scalar(properties, "Json"));
            Assert.IsType<StructureValue>(properties["Shape"]);
            Assert.Equal("Plain is {Plain}", scope.GetTemplateMessage("Plain"));
            // With one template in the scope, the scope-wide message equals that property's
            // message.
            Assert.Equal("Plain is {Plain}", scope.GetScopeTemplateMessage());
        }

        [Fact]
        public void A_disabled_key_or_false_condition_turns_the_scope_off()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging"));
            // A config key that is not set or a false condition turns off the whole scope, so the
            // pushes after it add nothing.
            using var byKey = LoggingScope.BeginScope().EnrichIfConfigKeysEnabled("Serilog:Missing").PushProperty("ByKey", 1);
            using var byCondition = LoggingScope.BeginScope().EnrichOnCondition(() => false).PushProperty("ByCondition", 1);

            Assert.False(byKey.IsLoggingEnabled);
            Assert.False(byCondition.IsLoggingEnabled);
            var properties = Write();
            Assert.False(properties.ContainsKey("ByKey"));
            Assert.False(properties.ContainsKey("ByCondition"));
            // A null key is rejected even when the scope is off.
            Assert.Throws<ArgumentNullException>(() => byKey.PushProperty<int>(null, 1));
        }

        [Fact]
        public void ProperyBuilder_applies_keys_conditions_formatter_and_null_check()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging", "Serilog:Feature"));
            using var scope = LoggingScope.BeginScope();
            // This property is pushed only if the key is on and the condition holds. Here 5 > 1,
            // and the formatter turns 5 into "#5".
            scope.ProperyBuilder("Formatted", 5).EnrichIfConfigKeysEnabled("Serilog:Feature").EnrichOnCondition(p => p.Value > 1)
                .FormatValue(v => $"#{v}").PushProperty("Formatted {key}");
            // The factory's string result stays a scalar even with DestructureObject.
            scope.ProperyBuilder("Lazy", () => "computed").DestructureObject().PushProperty();
            // 1 > 1 is false, so this property is skipped.
            scope.ProperyBuilder("Rejected", 1).EnrichOnCondition(p => p.Value > 1).PushProperty();
            // A null value is skipped both for a reference type and, on the next line, for a
            // nullable value type.
            scope.ProperyBuilder("Missing", (string)null).IgnoreIfValueIsNull().PushProperty();
            scope.ProperyBuilder("MissingNumber", (int?)null).IgnoreIfValueIsNull().PushProperty();
            scope.ProperyBuilder("KeyOff", 1).EnrichIfConfigKeysEnabled("Serilog:Missing").PushProperty();

            var properties = Write();
            Assert.Equal("#5", Scalar(properties, "Formatted"));
            Assert.Equal("computed", Scalar(properties, "Lazy"));
            Assert.Equal("Formatted {Formatted}", scope.GetTemplateMessage("Formatted"));
            Assert.DoesNotContain("Rejected", properties.Keys);
            Assert.DoesNotContain("Missing", properties.Keys);
            Assert.DoesNotContain("MissingNumber", properties.Keys);
            Assert.DoesNotContain("KeyOff", properties.Keys);
        }

        [Fact]
        public async Task ProperyAsyncBuilder_clones_the_result_for_a_later_push()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging"));
            LoggingScopeAsyncCloneModel model;
            using (var source = LoggingScope.BeginScope())
            {
                // The model is built inside the source scope and pushed after that scope is
                // disposed, so it has to carry the awaited value and the template itself.
                // Task.Yield makes the producer finish asynchronously.
                model = await source.ProperyAsyncBuilder("Fetched", async () => { await Task.Yield(); return 11; }).CloneResultAsync("Fetched {key}");
                // A null result with IgnoreIfValueIsNull gives a model that will not enrich.
                Assert.False((await source.ProperyAsyncBuilder("Missing", () => Task.FromResult((int?)null)).IgnoreIfValueIsNull().CloneResultAsync()).WillEnrich);
            }

            Assert.True(model.WillEnrich);
            using var target = LoggingScope.BeginScope().PushFromAsyncModel(model);
            Assert.Equal("11", Scalar(Write(), "Fetched"));
            Assert.Equal("Fetched {Fetched}", target.GetTemplateMessage("Fetched"));
        }

        [Fact]
        public void EnrichWithMemeberInfo_pushes_the_callers_member_and_TimeIt_times_the_scope()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging"));
            // The asserts expect MemberName to be the calling test method and MemberNameAtFile to
            // be its source file path.
            using var scope = LoggingScope.BeginScope().EnrichWithMemeberInfo().TimeIt();

            var properties = Write();
            Assert.Equal(nameof(EnrichWithMemeberInfo_pushes_the_callers_member_and_TimeIt_times_the_scope), Scalar(properties, "MemberName"));
            Assert.EndsWith("LoggingScopeTests.cs", Scalar(properties, "MemberNameAtFile"));
            Assert.NotNull(scope.GetTotalTime());
            Assert.NotNull(scope.GetTotalMilliseconds());
        }
    }
}
