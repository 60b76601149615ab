/*
 * Links one Schema to one Table through the nullable keys SchemaId and TabelId and their matching
 * navigation properties.
 */
namespace AuditTrail.Model
{
    using System;
    
    public class SchemaTable
    {
    
        public long ID { get; set; }
        public Nullable<long> SchemaId { get; set; }
        public Nullable<long> TabelId { get; set; }
    
        public virtual Schema Schema { get; set; }
        public virtual Table Table { get; set; }
    }
}
