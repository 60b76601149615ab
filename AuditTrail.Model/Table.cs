/*
 * Represents a table by ID and TabelName, reached from schemas through SchemaTable links and
 * holding its TableColumns.
 */
namespace AuditTrail.Model
{
    using System.Collections.Generic;
    
    public class Table
    {
        /// <summary>
        /// Both collections start as empty sets, so navigation never begins null.
        /// </summary>
        public Table()
        {
            this.SchemaTables = new HashSet<SchemaTable>();
            this.TableColumns = new HashSet<TableColumn>();
        }
    
        public long ID { get; set; }
        public string TabelName { get; set; }
    
        public virtual ICollection<SchemaTable> SchemaTables { get; set; }
        public virtual ICollection<TableColumn> TableColumns { get; set; }
    }
}
