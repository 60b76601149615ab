using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests' settings: appsettings.json beside the test assembly.
    /// </summary>
    public static class TestSettings
    {
        public static IConfiguration Configuration { get; } = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();

        /// <summary>
        /// The test server's connection string, pointed at a database of the caller's own.
        /// </summary>
        public static string ConnectionString(string database)
        {
            return new NpgsqlConnectionStringBuilder(Configuration.GetConnectionString("Tests")) { Database = database }.ConnectionString;
        }
    }
}
