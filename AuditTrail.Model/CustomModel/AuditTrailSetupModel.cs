/*
 * Names one audited column by schema, table and column name as plain strings.
 */
namespace AuditTrail.Model.CustomModel
{
    public class AuditTrailSetupModel
    {
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
    }
}
