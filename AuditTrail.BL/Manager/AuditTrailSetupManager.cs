/*
 * Loads audit setup rows for the given schema names from the repository and flattens each into
 * column, table and schema names, which the save filters match against.
 */
using AuditTrail.BL.IManager;
using AuditTrail.DAL.IRepository;
using AuditTrail.Model.CustomModel;
using Base.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuditTrail.BL.Manager
{
    public class AuditTrailSetupManager: IAuditTrailSetupManager
    {
        private IAuditTrailSetupRepository _iAuditTrailSetupRepository;

        public AuditTrailSetupManager(IAuditTrailSetupRepository IAuditTrailSetupRepository)
        {
            _iAuditTrailSetupRepository = IAuditTrailSetupRepository;
        }
        public List<AuditTrailSetupModel> GetAuditTrailSetupBySchemaNameList(List<string> SchemaNameList)
        {
            // Created before the try, so a failure returns an empty list and never null.
            List<AuditTrailSetupModel> auditTrailSetupList = new List<AuditTrailSetupModel>();
            try
            {
                auditTrailSetupList = _iAuditTrailSetupRepository.GetAuditTrailSetupBySchemaNameList(SchemaNameList).Select(a =>new AuditTrailSetupModel()
                {
                    ColumnName = a.ColumnName,
                    TableName = a.Table.TabelName,
                    SchemaName = a.Table.SchemaTables.Single().Schema.SchemaName
                }).ToList();
                return auditTrailSetupList;
            }
            catch(Exception ex)
            {
                LogFactory<AuditTrailManager>.LogException(ex);
                return auditTrailSetupList;
            }
        }

    }
}
