/*
 * Defines the entities, the PostgreSQL-backed DbContext, two repositories and the class fixture
 * shared by the repository and logging tests. RepositoryDatabase rebuilds the database from the
 * context's model and adds a count_items procedure. Its User and NewUnitOfWork helpers give each
 * test the same user (UserId 42, OrgId 7, UserAgent 3) and a unit of work over a fresh context.
 */
using System;
using System.Collections.Generic;
using Base.Repository.Interceptors;
using Base.Repository.Model;
using Base.Repository.Repository;
using Base.Repository.UnitOfWorks;
using Base.Repository.User;
using Microsoft.EntityFrameworkCore;

namespace Tests.Repository
{
    /// <summary>
    /// The caller's own entities and DbContext, as an application joins them to the repository
    /// layer.
    /// </summary>
    public class Item : BaseAdministrativeData
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public short? CreatedByUserAgent { get; set; }
        public short? UpdatedByUserAgent { get; set; }
        public long? CategoryId { get; set; }
        public Category Category { get; set; }
    }

    public class Category
    {
        public long Id { get; set; }
        public string Title { get; set; }
    }

    public class Setting
    {
        public long Id { get; set; }
        public string KeyName { get; set; }
        public string Value { get; set; }
        public long? EntityID { get; set; }
    }

    public class RepositoryTestContext : DbContext
    {
        public const string DatabaseName = "repository_tests";

        /// <summary>
        /// Passed to AddLoggingConfigurations on every configure; the parameterless construction
        /// used by the fixture and the repository tests leaves it null.
        /// </summary>
        private readonly IServiceProvider loggingServices;

        public RepositoryTestContext(IServiceProvider loggingServices = null)
        {
            this.loggingServices = loggingServices;
        }

        public DbSet<Item> Items { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<Setting> Settings { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(TestSettings.ConnectionString(DatabaseName));
            optionsBuilder.AddLoggingConfigurations(loggingServices);
        }

        /// <summary>
        /// The stamps are local DateTime.Now values, as in SQL Server's datetime columns.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
        }
    }

    public class ItemRepository : EFRepository<Item, long>
    {
        public ItemRepository(IUnitOfWork unitOfWork) : base(unitOfWork) { }
    }

    public class SettingRepository : DataRepository<Setting, long>
    {
        public SettingRepository(IUnitOfWork unitOfWork, IUserInfo user) : base(unitOfWork, user) { }
    }

    /// <summary>
    /// Recreates the test database once for the test run.
    /// </summary>
    public class RepositoryDatabase
    {
        /// <summary>
        /// EnsureCreated builds the tables from this model, so the procedure is added after it. Its
        /// inout total parameter returns the number of Items whose Name equals p_name, which
        /// UnitOfWork_runs_raw_sql_and_stored_procedures reads back.
        /// </summary>
        public RepositoryDatabase()
        {
            using var context = new RepositoryTestContext();
            context.Database.EnsureDeleted();
            context.Database.EnsureCreated();
            context.Database.ExecuteSqlRaw(
                "create procedure count_items(p_name text, inout total integer default null) language plpgsql as $$ " +
                "begin select count(*) into total from \"Items\" where \"Name\" = p_name; end $$");
        }

        /// <summary>
        /// The defaults are the values the repository tests assert: OrgId 7 becomes an added row's
        /// EntityID, UserId 42 its CreatedBy, UpdatedBy or DeletedBy, and UserAgent 3 its
        /// user-agent stamps.
        /// </summary>
        public static UserInfo User(long orgId = 7) => new UserInfo { UserId = 42, OrgId = orgId, UserAgent = 3, UserName = "tester" };

        /// <summary>
        /// Each unit of work gets its own context, built without logging services.
        /// </summary>
        public static UnitOfWork NewUnitOfWork(IUserInfo user = null) => new UnitOfWork(user ?? User(), new RepositoryTestContext());
    }
}
