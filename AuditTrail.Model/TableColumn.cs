/*
 * Names one column of a Table; TabelId is nullable, so a column may have no table.
 */
namespace AuditTrail.Model
{
    using System;
    
    public class TableColumn
    {
    
        public long ID { get; set; }
        public Nullable<long> TabelId { get; set; }
        public string ColumnName { get; set; }
    
        public virtual Table Table { get; set; }
    }
}
