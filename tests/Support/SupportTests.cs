/*
 * Exercises the Base.Support helpers: configuration lookup and its host-or-appsettings fallback,
 * string parsing and JSON conversion, an OR predicate run through EF Core, transaction scopes and
 * the validation helpers. Each test checks results, nulls and the exceptions thrown for missing
 * input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Base.Support;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Tests.Logging;
using Tests.Repository;
using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// IClassFixture makes xUnit build one RepositoryDatabase before the class's first test and
    /// share it across them, so the constructor only has to accept it.
    /// </summary>
    public class SupportTests : IClassFixture<RepositoryDatabase>
    {
        public SupportTests(RepositoryDatabase database) { }

        [Fact]
        public void Configuration_reads_trimmed_appSettings_and_missing_keys()
        {
            // The raw setting is the string "1.5", and the typed property parses it to the double
            // 1.5. An unknown key gives null, but the URL property throws NullReferenceException
            // when its setting is absent.
            Assert.Equal("1.5", Configuration.GetConfig("PairingInOutConfigDifferance"));
            Assert.Equal(1.5, Configuration.PairingInOutConfigDifferance);
            Assert.Null(Configuration.GetConfig("NoSuchKey"));
            Assert.Throws<NullReferenceException>(() => Configuration.ExchangeServiceURL);
        }

        [Fact]
        public void ConfigurationCreator_prefers_the_hosts_configuration_and_falls_back_to_appsettings()
        {
            // A started host's configuration wins, so its in-memory "From" value comes back.
            // Clearing ServiceActivator with null then falls back to appsettings, which holds the
            // "Tests" connection string.
            var services = TestHost.Start(new Dictionary<string, string> { ["From"] = "host" });
            Assert.Equal("host", ConfigurationCreator.GetConfiguration()["From"]);

            ServiceActivator.Configure(null);
            Assert.NotNull(ConfigurationCreator.GetConfiguration().GetConnectionString("Tests"));
        }

        [Fact]
        public void TypeSupportExtension_parses_and_serializes()
        {
            // Failed parses give null from the OrNull forms and 0 from the OrDefault forms.
            // 5000000000 exceeds int range, so the long parser is used. A null object serializes
            // to an empty string.
            Assert.Equal(12, "12".ParseToIntOrNull());
            Assert.Null("x".ParseToIntOrNull());
            Assert.Equal(0, "x".ParseToIntOrDefault());
            Assert.Equal(5000000000L, "5000000000".ParseToLongOrNull());
            Assert.Null(((string)null).ParseToLongOrNull());
            Assert.Equal(0, "".ParseToLongOrDefault());
            Assert.Equal("{\"A\":1}", new { A = 1 }.ConvertToJsonOrEmptyString());
            Assert.Equal(string.Empty, ((object)null).ConvertToJsonOrEmptyString());
        }

        [Fact]
        public void buildOrExpression_filters_an_EF_query_on_any_of_the_values()
        {
            using (var seed = new RepositoryTestContext())
            {
                // PostgreSQL truncate with restart identity empties Items and resets its keys, so
                // exactly the three seeded rows exist.
                seed.Database.ExecuteSqlRaw("truncate \"Items\" restart identity cascade");
                seed.Items.AddRange(new Item { Name = "a" }, new Item { Name = "b" }, new Item { Name = "c" });
                seed.SaveChanges();
            }
            var extensions = new RepositoryExtensions();
            using var context = new RepositoryTestContext();

            // The predicate must match rows whose Name equals any value, so of a, b and c only a
            // and c return. OrderBy makes the array comparison independent of row order. With no
            // values nothing matches, and a null selector or list throws.
            var names = context.Items.Where(extensions.buildOrExpression<Item, string>(i => i.Name, new[] { "a", "c" })).Select(i => i.Name).OrderBy(n => n);

            Assert.Equal(new[] { "a", "c" }, names.ToArray());
            Assert.Empty(context.Items.Where(extensions.buildOrExpression<Item, string>(i => i.Name, new string[0])));
            Assert.Throws<ArgumentNullException>(() => extensions.buildOrExpression<Item, string>(null, new[] { "a" }));
            Assert.Throws<ArgumentNullException>(() => extensions.buildOrExpression<Item, string>(i => i.Name, null));
        }

        [Fact]
        public void GetTransactionScope_opens_a_read_committed_scope_with_the_configured_timeout()
        {
            // Inside the using, Transaction.Current is the ambient transaction the scope opened.
            // With an empty configuration the timeout is missing and the call throws
            // ArgumentNullException.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["AppSetting:transactionTimeOut"] = "2" }).Build();

            using (TransactionUtil.GetTransactionScope(configuration))
                Assert.Equal(IsolationLevel.ReadCommitted, Transaction.Current.IsolationLevel);
            Assert.Throws<ArgumentNullException>(() => TransactionUtil.GetTransactionScope(new ConfigurationBuilder().Build()));
        }

        [Fact]
        public void ValidationUtil_accepts_valid_and_rejects_invalid_input()
        {
            Assert.True("Hello, world!".ValidateEnglishText());
            Assert.False("Hello مرحبا".ValidateEnglishText());
            Assert.True("مرحبا بك".ValidateArabicText());
            Assert.False("hello".ValidateArabicText());
            Assert.True("name@example.com".ValidateEmail());
            Assert.False("name.example.com".ValidateEmail());
            Assert.True("0123".ValidatePhoneNumber());
            Assert.False("01-23".ValidatePhoneNumber());
            Assert.True("abc".ValidateTextLengthLessOrEquaCount(3));
            Assert.False("abc".ValidateTextLengthEquaCount(2));
            Assert.True("abc".ValidateTextLengthGreaterOrEqualCount(3));
            // DateTime.Now is read before the method checks the clock, so it counts as earlier
            // than now, while a day ahead does not.
            Assert.True(DateTime.Now.ValidateDateLessThanNowDate());
            Assert.False(DateTime.Now.AddDays(1).ValidateDateLessThanNowDate());
            Assert.False(ValidationUtil.ValidateMandatoryText("   "));
            Assert.True(ValidationUtil.ValidateMandatoryText("x"));
            Assert.Equal(0, ValidationUtil.PrepareNullableLongParameters(null));
            Assert.Empty(ValidationUtil.PrepareNullableLongListParameters(null));
            // 1.500m keeps three scale digits and the helper drops the trailing zeros. Invariant
            // culture fixes the dot separator, so "1.5" is expected on any machine.
            Assert.Equal("1.5", ValidationUtil.RemoveTrailingZeros(1.500m).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Throws<ArgumentNullException>(() => ((string)null).ValidateEmail());
        }
    }
}
