/*
 * Holds one column-level audit record with the same fields as AuditTrailEntityModel, together with
 * the change-tracker entry of the audited entity.
 */
using System;

namespace AuditTrail.Model.CustomModel
{
    public class AuditTrailAddedEntityModel
    {
        public int? TransactionTypeId { get; set; }
        public string SchemaName { get; set; }
        public string TableName { get; set; }   
        public string ColumnName { get; set; }
        public string ColumnOrginValue { get; set; }
        public string ColumnNewValue { get; set; }    
        public string RecordID { get; set; }
        /// <summary>
        /// Not nullable, so a record whose date is never set carries DateTime.MinValue instead of
        /// null.
        /// </summary>
        public DateTime TransactionDate { get; set; }
        public virtual System.Data.Entity.Infrastructure.DbEntityEntry Entity { get; set; }
    }
}
