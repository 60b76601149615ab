/*
 * Maps a schema row, identified by ID, to its links to tables through SchemaTables.
 */
namespace AuditTrail.Model
{
    using System.Collections.Generic;
    
    public class Schema
    {
        public Schema()
        {
            // Starts the links as an empty set, not null.
            this.SchemaTables = new HashSet<SchemaTable>();
        }
    
        public long ID { get; set; }
        public string SchemaName { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<SchemaTable> SchemaTables { get; set; }
    }
}
