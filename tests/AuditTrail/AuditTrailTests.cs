/*
 * Tests the audit-trail manager factory against an EF6 context whose model is compiled offline for
 * SQL Server 2012, so the tests never open a connection. Each test sets entity states through
 * Attach, Add and Remove, then checks the rows the factory builds for them, column by column. The
 * logging test starts TestHost with structured logging on and reads the error from the shared
 * capturing provider. The last test loads AuditDataEntities' metadata and checks its entity sets,
 * one function import and the SQL text of a query, which it never runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using AuditTrail.BL.Manager;
using AuditTrail.BL.ManagerFactory;
using AuditTrail.DAL.Repository;
using AuditTrail.Model;
using Newtonsoft.Json;
using Tests.Logging;
using Xunit;

namespace Tests.AuditTrail
{
    /// <summary>
    /// The explicit Schema gives the split the tests expect for these rows: SchemaName "sales" and
    /// TableName "Orders".
    /// </summary>
    [Table("Orders", Schema = "sales")]
    public class AuditedOrder
    {
        /// <summary>
        /// Turns off the store-generated key, so added orders keep the Id the test assigns (9).
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }
        public string Status { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// The schema sits inside the table name here, yet the test expects SchemaName "sales" and
    /// TableName "Lines" for these rows as well.
    /// </summary>
    [Table("sales.Lines")]
    public class AuditedLine
    {
        /// <summary>
        /// Under EF6 conventions a long key named Id is store-generated, so the added line can
        /// leave it at zero.
        /// </summary>
        public long Id { get; set; }
        public string Product { get; set; }
    }

    /// <summary>
    /// Has no schema at all; the second test uses it to drive the factory into its null result.
    /// </summary>
    [Table("Notes")]
    public class UnschemedNote
    {
        public long Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// The caller's EF6 context. Its model is built for SQL Server 2012 without a server, and it
    /// never connects.
    /// </summary>
    public class AuditedContext : DbContext
    {
        /// <summary>
        /// Built once, by a static initializer that runs before the first constructor. Provider
        /// registration and the null initializer therefore take effect before any context exists.
        /// </summary>
        private static readonly DbCompiledModel CompiledModel = BuildModel();

        /// <summary>
        /// Passing true makes the context own the connection and dispose it along with itself.
        /// </summary>
        public AuditedContext() : base(new SqlConnection("Data Source=localhost;Initial Catalog=Audited"), CompiledModel, true) { }

        public DbSet<AuditedOrder> Orders { get; set; }
        public DbSet<AuditedLine> Lines { get; set; }
        public DbSet<UnschemedNote> Notes { get; set; }

        private static DbCompiledModel BuildModel()
        {
            // EF6 looks providers up by invariant name through DbProviderFactories; this
            // registration lets it find SqlClient.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            // A null initializer stops EF from checking or creating the database on first use,
            // which would need a server.
            Database.SetInitializer<AuditedContext>(null);
            var builder = new DbModelBuilder();
            builder.Entity<AuditedOrder>();
            builder.Entity<AuditedLine>();
            builder.Entity<UnschemedNote>();
            // Giving DbProviderInfo with the manifest token "2012" builds the store model without
            // asking a server for its version.
            return builder.Build(new DbProviderInfo("System.Data.SqlClient", "2012")).Compile();
        }
    }

    public class AuditTrailTests
    {
        /// <summary>
        /// Shared by every test in the class, and its Entries only grow, so assertions search it
        /// with Contains.
        /// </summary>
        private static readonly CapturingLoggerProvider Logs = new CapturingLoggerProvider();

        /// <summary>
        /// Each test gets a fresh factory wired to the real managers and repositories.
        /// </summary>
        private static AuditTrailManagerFactory Factory() => new AuditTrailManagerFactory(
            new AuditTrailManager(new AuditTrailRepository()), new AuditTrailSetupManager(new AuditTrailSetupRepository()));

        [Fact]
        public void PrepareAuditTrailEntities_builds_rows_for_modified_deleted_and_added_entities()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging"), Logs);
            using var context = new AuditedContext();
            // Attach marks the order Unchanged. The later Status assignment is caught by change
            // detection, so Status becomes the single modified column, going from "new" to "paid"
            // for key 5.
            var edited = context.Orders.Attach(new AuditedOrder { Id = 5, Status = "new", Quantity = 1 });
            edited.Status = "paid";
            // Attaching and then removing gives a Deleted entry that still holds the original
            // values 6, "old" and 2.
            context.Orders.Remove(context.Orders.Attach(new AuditedOrder { Id = 6, Status = "old", Quantity = 2 }));
            context.Lines.Add(new AuditedLine { Product = "pen" });
            // A second modified entity, from a table whose schema comes from the dotted name:
            // Product goes from "ink" to "pencil".
            context.Lines.Attach(new AuditedLine { Id = 3, Product = "ink" }).Product = "pencil";
            context.Orders.Add(new AuditedOrder { Id = 9, Status = "new", Quantity = 3 });
            var transaction = Guid.NewGuid();

            // The test expects the first, second and third arguments back as UserId, UserName and
            // EntityId, and the Guid as TransactionId.
            var model = Factory().PrepareAuditTrailEntities(42, "tester", 7, context, transaction);

            Assert.Equal((transaction, 42L, "tester", 7L), (model.TransactionId, model.UserId, model.UserName, model.EntityId));
            // TransactionTypeId holds the numeric EntityState, which is how the rows are told
            // apart here.
            var modified = model.ModifiedDeletedEntities.Single(e => e.TransactionTypeId == (int)EntityState.Modified && e.TableName == "Orders");
            Assert.Equal(("sales", "Orders", "Status", "new", "paid", "5"),
                (modified.SchemaName, modified.TableName, modified.ColumnName, modified.ColumnOrginValue, modified.ColumnNewValue, modified.RecordID));
            var deleted = model.ModifiedDeletedEntities.Single(e => e.TransactionTypeId == (int)EntityState.Deleted);
            Assert.Equal(("sales", "Orders", "6"), (deleted.SchemaName, deleted.TableName, deleted.RecordID));
            // For a deleted row, ColumnOrginValue is expected to be a JSON object that maps every
            // column to its original value as a string.
            Assert.Equal(new Dictionary<string, string> { ["Id"] = "6", ["Status"] = "old", ["Quantity"] = "2" },
                JsonConvert.DeserializeObject<Dictionary<string, string>>(deleted.ColumnOrginValue));
            var line = model.ModifiedDeletedEntities.Single(e => e.TableName == "Lines");
            Assert.Equal(("sales", "Product", "ink", "pencil"), (line.SchemaName, line.ColumnName, line.ColumnOrginValue, line.ColumnNewValue));
            var added = model.AddedEntities.Single(e => e.TableName == "Lines");
            // Added rows are kept in their own list and also carry the EntityState number as their
            // type.
            Assert.Equal(((int?)(int)EntityState.Added, "sales"), (added.TransactionTypeId, added.SchemaName));
            Assert.Equal("sales", model.AddedEntities.Single(e => e.TableName == "Orders").SchemaName);
            // For an added row, the new values are expected as JSON in ColumnNewValue.
            Assert.Equal("pen", JsonConvert.DeserializeObject<Dictionary<string, string>>(added.ColumnNewValue)["Product"]);
        }

        [Fact]
        public void PrepareAuditTrailEntities_logs_and_returns_null_for_a_table_without_schema()
        {
            TestHost.Start(TestHost.On("Serilog:EnableLogging"), Logs);
            using var context = new AuditedContext();
            // A modified entity in the unschemed table makes the factory return null. The test
            // also expects an IndexOutOfRangeException to be logged under a category ending in
            // AuditTrailManager.
            context.Notes.Attach(new UnschemedNote { Id = 1, Text = "a" }).Text = "b";

            Assert.Null(Factory().PrepareAuditTrailEntities(42, "tester", 7, context, Guid.NewGuid()));
            Assert.Contains(Logs.Entries, e => e.Exception is IndexOutOfRangeException && e.Category.EndsWith(nameof(AuditTrailManager)));
        }

        [Fact]
        public void AuditDataEntities_loads_its_model_from_the_shipped_resources()
        {
            // This test may run before any AuditedContext is built, so it repeats the provider
            // registration itself.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            Database.SetInitializer<AuditDataEntities>(null);
            using var context = new AuditDataEntities();

            var objectContext = ((IObjectContextAdapter)context).ObjectContext;
            // CSpace is the conceptual model, where the entity sets and function imports are
            // declared.
            var container = objectContext.MetadataWorkspace.GetEntityContainer(objectContext.DefaultContainerName, DataSpace.CSpace);

            // The names are sorted so the comparison does not depend on the order metadata lists
            // them in.
            Assert.Equal(new[] { "Schemata", "SchemaTables", "TableColumns", "Tables" }, container.EntitySets.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(12, container.FunctionImports.Single(f => f.Name == "Usp_InsertAuditTrailTransaction").Parameters.Count);
            // ToString on the query renders its SQL without running it; the test expects the
            // joined schema table to appear as "[Schema]".
            Assert.Contains("[Schema]", context.TableColumns.Where(c => c.Table.SchemaTables.Any(s => s.Schema.SchemaName == "sales")).ToString());
        }
    }
}
