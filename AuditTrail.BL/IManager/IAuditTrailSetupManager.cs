/*
 * Declares a lookup of audit setup entries filtered by a list of schema names.
 */
using AuditTrail.Model.CustomModel;
using System.Collections.Generic;

namespace AuditTrail.BL.IManager
{
    public interface IAuditTrailSetupManager
    {
        List<AuditTrailSetupModel> GetAuditTrailSetupBySchemaNameList(List<string> SchemaNameList);
    }
}
