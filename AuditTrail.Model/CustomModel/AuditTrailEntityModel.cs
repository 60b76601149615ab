/*
 * Holds one audited column change whose fields match the column-level arguments of
 * Usp_InsertAuditTrailTransaction, plus the change-tracker entry of the entity it came from.
 */
using System;

namespace AuditTrail.Model.CustomModel
{
    public class AuditTrailEntityModel
    {
        public int? TransactionTypeId { get; set; }
        public string SchemaName { get; set; }
        public string TableName { get; set; }   
        public string ColumnName { get; set; }
        public string ColumnOrginValue { get; set; }
        public string ColumnNewValue { get; set; }    
        public string RecordID { get; set; }
        public virtual System.Data.Entity.Infrastructure.DbEntityEntry Entity { get; set; }
        /// <summary>
        /// Not nullable, so an unset date is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime TransactionDate { get; set; }
    }
}
