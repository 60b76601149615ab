/*
 * Exposes the audit setup data (schemas, tables, schema-to-table links and table columns) through
 * an Entity Framework 6 context, and sends one column-level audit change to the database function
 * import Usp_InsertAuditTrailTransaction. The context takes its connection and model from the
 * configuration entry named AuditDataEntities and refuses Code First model building. Each of the
 * twelve arguments becomes a typed ObjectParameter before the call runs through the context's
 * underlying ObjectContext.
 */
namespace AuditTrail.Model
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    
    public class AuditDataEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework look up a connection string with exactly that
        /// name in the application configuration, and fail if none exists.
        /// </summary>
        public AuditDataEntities()
            : base("name=AuditDataEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Code First conventions from building the model, so the mapping
            // must come from the model metadata that the connection string references.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Schema> Schemata { get; set; }
        public virtual DbSet<SchemaTable> SchemaTables { get; set; }
        public virtual DbSet<Table> Tables { get; set; }
        public virtual DbSet<TableColumn> TableColumns { get; set; }
    
        /// <summary>
        /// Returns what ObjectContext.ExecuteFunction reports, the number of rows affected, and
        /// every argument is nullable.
        /// </summary>
        public virtual int Usp_InsertAuditTrailTransaction(string schemaName, Nullable<System.Guid> transactionId, Nullable<long> transactionById, string transactionBy, Nullable<int> transactionTypeId, string tableName, string columnName, string columnOrginValue, string columnNewValue, string recordID, Nullable<System.DateTime> transactionDate, Nullable<long> entityId)
        {
            // A null argument still yields a parameter built from its CLR type alone, so the
            // function receives all twelve parameters and the database sees a null; for example
            // transactionId = null gives TransactionId typed as Guid with no value.
            var schemaNameParameter = schemaName != null ?
                new ObjectParameter("SchemaName", schemaName) :
                new ObjectParameter("SchemaName", typeof(string));
    
            var transactionIdParameter = transactionId.HasValue ?
                new ObjectParameter("TransactionId", transactionId) :
                new ObjectParameter("TransactionId", typeof(System.Guid));
    
            var transactionByIdParameter = transactionById.HasValue ?
                new ObjectParameter("TransactionById", transactionById) :
                new ObjectParameter("TransactionById", typeof(long));
    
            var transactionByParameter = transactionBy != null ?
                new ObjectParameter("TransactionBy", transactionBy) :
                new ObjectParameter("TransactionBy", typeof(string));
    
            var transactionTypeIdParameter = transactionTypeId.HasValue ?
                new ObjectParameter("TransactionTypeId", transactionTypeId) :
                new ObjectParameter("TransactionTypeId", typeof(int));
    
            var tableNameParameter = tableName != null ?
                new ObjectParameter("TableName", tableName) :
                new ObjectParameter("TableName", typeof(string));
    
            var columnNameParameter = columnName != null ?
                new ObjectParameter("ColumnName", columnName) :
                new ObjectParameter("ColumnName", typeof(string));
    
            var columnOrginValueParameter = columnOrginValue != null ?
                new ObjectParameter("ColumnOrginValue", columnOrginValue) :
                new ObjectParameter("ColumnOrginValue", typeof(string));
    
            var columnNewValueParameter = columnNewValue != null ?
                new ObjectParameter("ColumnNewValue", columnNewValue) :
                new ObjectParameter("ColumnNewValue", typeof(string));
    
            var recordIDParameter = recordID != null ?
                new ObjectParameter("RecordID", recordID) :
                new ObjectParameter("RecordID", typeof(string));
    
            var transactionDateParameter = transactionDate.HasValue ?
                new ObjectParameter("TransactionDate", transactionDate) :
                new ObjectParameter("TransactionDate", typeof(System.DateTime));
    
            var entityIdParameter = entityId.HasValue ?
                new ObjectParameter("EntityId", entityId) :
                new ObjectParameter("EntityId", typeof(long));
    
            // The cast to IObjectContextAdapter reaches the ObjectContext under the DbContext,
            // where function imports run; the name passed first must match the import in the
            // model.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("Usp_InsertAuditTrailTransaction", schemaNameParameter, transactionIdParameter, transactionByIdParameter, transactionByParameter, transactionTypeIdParameter, tableNameParameter, columnNameParameter, columnOrginValueParameter, columnNewValueParameter, recordIDParameter, transactionDateParameter, entityIdParameter);
        }
    }
}
