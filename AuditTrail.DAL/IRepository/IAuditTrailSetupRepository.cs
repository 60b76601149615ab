/*
 * Contract for reading audit-tracked table columns by schema names.
 */
using AuditTrail.Model;
using System.Collections.Generic;

namespace AuditTrail.DAL.IRepository
{
    public interface IAuditTrailSetupRepository
    {
        List<TableColumn> GetAuditTrailSetupBySchemaNameList(List<string> SchemaNameList);
    }
}
