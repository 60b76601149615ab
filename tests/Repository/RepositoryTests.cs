/*
 * Exercises the repository layer against PostgreSQL: organisation scoping, the stamps SaveChanges
 * writes, the ModifiedTS concurrency check, EFRepository and its no-tracking variant, key-value
 * lookups, raw SQL and procedures, and the refusal of bulk calls. Each test seeds rows through a
 * plain RepositoryTestContext and acts through a UnitOfWork from RepositoryDatabase.NewUnitOfWork.
 * It then checks the result with a fresh context, so what is asserted is what reached the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using Base.Repository.Repository;
using Base.Repository.UnitOfWorks;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Tests.Repository
{
    public class RepositoryTests : IClassFixture<RepositoryDatabase>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the tables are emptied before every test;
        /// restart identity resets the keys and cascade covers the Items-to-Categories foreign key.
        /// </summary>
        public RepositoryTests(RepositoryDatabase database)
        {
            using var context = new RepositoryTestContext();
            context.Database.ExecuteSqlRaw("truncate \"Items\", \"Categories\", \"Settings\" restart identity cascade");
        }

        /// <summary>
        /// Writes through a plain context, not a UnitOfWork, so rows get exactly the EntityID given
        /// here and no unit-of-work stamps. ModifiedTS gets { 1 }, the value the concurrency test
        /// later changes.
        /// </summary>
        private static void Seed(params (string name, long? entityId)[] rows)
        {
            using var context = new RepositoryTestContext();
            foreach (var (name, entityId) in rows)
                context.Items.Add(new Item { Name = name, EntityID = entityId, IsDeleted = false, ModifiedTS = new byte[] { 1 } });
            context.SaveChanges();
        }

        /// <summary>
        /// Reads through a new context so the result comes from the database rather than from an
        /// instance some unit of work still tracks.
        /// </summary>
        private static Item Load(string name)
        {
            using var context = new RepositoryTestContext();
            return context.Items.Single(i => i.Name == name);
        }

        [Fact]
        public void Scoped_queries_filter_by_the_users_organisation()
        {
            // The user's OrgId is 7: Get is expected to return its own row and the EntityID 0 row,
            // GetWithoutShared only the EntityID 7 row, and GetNoEntity all three.
            Seed(("own", 7), ("shared", 0), ("other", 8));
            using var unitOfWork = RepositoryDatabase.NewUnitOfWork();

            Assert.Equal(new[] { "own", "shared" }, unitOfWork.Context.Get<Item>().Select(i => i.Name).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "own" }, unitOfWork.Context.GetWithoutShared<Item>().Select(i => i.Name).ToArray());
            Assert.Equal(3, unitOfWork.Context.GetNoEntity<Item>().Count());
        }

        [Fact]
        public void SaveChanges_stamps_added_rows()
        {
            using (var unitOfWork = RepositoryDatabase.NewUnitOfWork())
            {
                var repository = new ItemRepository(unitOfWork);
                // Note holds only spaces and CreatedBy is preset to 1; the assertions expect Note
                // to be saved as null and CreatedBy to be replaced by the user's 42.
                repository.Add(new Item { Name = "new", Note = "   ", CreatedBy = 1, ModifiedTS = new byte[] { 1 } });
                // An explicit EntityID of 0 is expected to survive, while the row above, with no
                // EntityID, gets the user's OrgId 7.
                repository.Add(new Item { Name = "preset", EntityID = 0, ModifiedTS = new byte[] { 1 } });
                unitOfWork.SaveChanges();
            }

            var added = Load("new");
            Assert.Equal(7, added.EntityID);
            Assert.Equal(42, added.CreatedBy);
            Assert.NotNull(added.CreatedDate);
            Assert.False(added.IsDeleted);
            Assert.Equal((short)3, added.CreatedByUserAgent);
            Assert.Null(added.Note);
            Assert.Equal(0, Load("preset").EntityID);
        }

        [Fact]
        public void SaveChanges_stamps_modified_rows_and_deletion_only_on_false_to_true()
        {
            Seed(("edited", 7), ("deleted", 7));
            using (var unitOfWork = RepositoryDatabase.NewUnitOfWork())
            {
                var items = unitOfWork.Context.Get<Item>().ToList();
                items.Single(i => i.Name == "edited").Note = "changed";
                // Only this row's IsDeleted goes from false to true, so only it should receive
                // DeletedBy and DeletedDate; the edited row gets Updated stamps while its deletion
                // stamps stay null.
                items.Single(i => i.Name == "deleted").IsDeleted = true;
                unitOfWork.SaveChanges();
            }

            var edited = Load("edited");
            Assert.Equal(42, edited.UpdatedBy);
            Assert.NotNull(edited.UpdatedDate);
            Assert.Equal((short)3, edited.UpdatedByUserAgent);
            Assert.Null(edited.DeletedBy);
            Assert.Null(edited.DeletedDate);
            var deleted = Load("deleted");
            Assert.Equal(42, deleted.DeletedBy);
            Assert.NotNull(deleted.DeletedDate);
        }

        [Fact]
        public void SaveChanges_refuses_a_changed_ModifiedTS()
        {
            Seed(("row", 7));
            using var unitOfWork = RepositoryDatabase.NewUnitOfWork();
            var item = unitOfWork.Context.Get<Item>().Single();
            // The seeded value is { 1 }; changing it to { 2 } before saving is expected to end in
            // DBConcurrencyException rather than an update.
            item.ModifiedTS = new byte[] { 2 };

            Assert.Throws<DBConcurrencyException>(() => unitOfWork.SaveChanges());
        }

        [Fact]
        public void EFRepository_adds_updates_deletes_and_reads_with_includes()
        {
            using (var unitOfWork = RepositoryDatabase.NewUnitOfWork())
            {
                var repository = new ItemRepository(unitOfWork);
                var category = new Category { Title = "tools" };
                repository.Add(new Item { Name = "a", Category = category, ModifiedTS = new byte[] { 1 } });
                repository.AddRange(new[] { new Item { Name = "b", ModifiedTS = new byte[] { 1 } }, new Item { Name = "c", ModifiedTS = new byte[] { 1 } } });
                repository.SaveChanges();
            }

            using (var unitOfWork = RepositoryDatabase.NewUnitOfWork())
            {
                var repository = new ItemRepository(unitOfWork);
                var withCategory = repository.GetAll(i => i.Name == "a", new Expression<Func<Item, object>>[] { i => i.Category }).Single();
                Assert.Equal("tools", withCategory.Category.Title);

                // Loaded through a second unit of work, so this repository's context does not
                // track it; Update has to attach it for the changed Note to be saved.
                var detached = new ItemRepository(RepositoryDatabase.NewUnitOfWork()).Get(i => i.Name == "b");
                detached.Note = "updated";
                repository.Update(detached);
                repository.Delete(repository.Get(i => i.Name == "c"));
                repository.SaveChanges();
            }

            Assert.Equal("updated", Load("b").Note);
            using var check = new RepositoryTestContext();
            Assert.Equal(new[] { "a", "b" }, check.Items.Select(i => i.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void EFRepositoryNoTracking_returns_untracked_rows()
        {
            Seed(("row", 7));
            using var unitOfWork = RepositoryDatabase.NewUnitOfWork();
            // Built over the same unit of work whose SaveChanges runs below. The empty change
            // tracker shows the loaded row was never attached, so the edited Note is never
            // written.
            var repository = new EFRepositoryNoTracking<Item, long>(unitOfWork);

            var item = repository.Get(i => i.Name == "row");
            item.Note = "not saved";
            unitOfWork.SaveChanges();

            Assert.Empty(unitOfWork.Context._dbContext.ChangeTracker.Entries());
            Assert.Null(Load("row").Note);
        }

        [Fact]
        public void GetConfigurationValuebyListKeyName_gives_each_keys_value_and_empty_for_a_missing_key()
        {
            using (var context = new RepositoryTestContext())
            {
                context.Settings.AddRange(
                    new Setting { KeyName = "own", Value = "1", EntityID = 7 },
                    new Setting { KeyName = "shared", Value = "2", EntityID = 0 },
                    new Setting { KeyName = "other", Value = "3", EntityID = 8 });
                context.SaveChanges();
            }
            var user = RepositoryDatabase.User();
            using var unitOfWork = RepositoryDatabase.NewUnitOfWork(user);

            // The user's OrgId is 7, so "other" (EntityID 8) is expected back as an empty string,
            // just like the missing key. "own" and the shared EntityID 0 row give their values.
            // The last two arguments name the key and value columns.
            var values = new SettingRepository(unitOfWork, user).GetConfigurationValuebyListKeyName(
                new List<string> { "own", "shared", "other", "missing" }, "KeyName", "Value");

            Assert.Equal(new Dictionary<string, string> { ["own"] = "1", ["shared"] = "2", ["other"] = "", ["missing"] = "" }, values);
        }

        [Fact]
        public void UnitOfWork_runs_raw_sql_and_stored_procedures()
        {
            using var unitOfWork = RepositoryDatabase.NewUnitOfWork();
            unitOfWork.ExuteNoneQuery("insert into \"Items\" (\"Name\") values ('raw')");
            // Two inserts, so the count below is 2, and the procedure, called with p_name raw,
            // also returns 2.
            unitOfWork.ExuteNoneQuerySettingTimeOut("insert into \"Items\" (\"Name\") values ('raw')", 30);

            Assert.Equal("raw", unitOfWork.ExcuteScaler("select \"Name\" from \"Items\""));
            // The ::int cast turns PostgreSQL's bigint count into an int for the comparison with
            // 2; the empty SqlParameter list passes no parameters.
            Assert.Equal(2, unitOfWork.ExuteCountQuery("select count(*)::int from \"Items\"", new List<SqlParameter>()));
            Assert.Equal(new[] { 2 }, unitOfWork.ExecuteStoredProcedure("count_items", new List<(string, object)> { ("p_name", "raw") }, r => r.GetInt32(0)));
            Assert.Equal(new[] { "raw", "raw" }, unitOfWork.Context.RawSqlQuery("select \"Name\" from \"Items\"", r => r.GetString(0)));
        }

        [Fact]
        public void UnitOfWork_hands_its_SqlClient_types_to_the_SQL_Server_provider()
        {
            // The SQL Server provider points at port 1 on the local host with a one-second connect
            // timeout. Each call should therefore fail while connecting and surface as
            // SqlException, which shows the SqlClient command and parameters reach that provider.
            var options = new DbContextOptionsBuilder().UseSqlServer("Server=tcp:127.0.0.1,1;Connect Timeout=1;TrustServerCertificate=True").Options;
            using var unitOfWork = new UnitOfWork(RepositoryDatabase.User(), new DbContext(options));

            Assert.Throws<SqlException>(() => unitOfWork.ExuteCountQuery("select count(*) from Items where Name = @name", new List<SqlParameter> { new SqlParameter("@name", "raw") }));
            Assert.Throws<SqlException>(() => unitOfWork.ExuteNoneQueryWithNewDBConnection("delete from Items"));
        }

        [Fact]
        public void Bulk_operations_are_refused_without_a_licence_and_write_nothing()
        {
            Seed(("kept", 7));
            using var unitOfWork = RepositoryDatabase.NewUnitOfWork();
            var repository = new ItemRepository(unitOfWork);
            repository.Add(new Item { Name = "bulk", ModifiedTS = new byte[] { 1 } });

            // The pending "bulk" add is never saved: the check below expects only the seeded
            // "kept" row after both bulk calls throw.
            Assert.Throws<InvalidOperationException>(() => repository.BulkSaveChanges());
            Assert.Throws<InvalidOperationException>(() => repository.BulkDelete(repository.Get().ToList()));

            using var check = new RepositoryTestContext();
            Assert.Equal(new[] { "kept" }, check.Items.Select(i => i.Name).ToArray());
        }
    }
}
