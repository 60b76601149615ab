/*
 * Sits in front of the audit manager and decides which prepared audit entries are saved.
 * Preparation passes straight through. Each save method looks up setup rows for the schemas in its
 * batch and keeps only the entries that match them. It writes the filtered list back onto the
 * model, then calls the matching manager save.
 */
using AuditTrail.BL.IManager;
using AuditTrail.BL.IManagerFactory;
using AuditTrail.BL.Manager;
using AuditTrail.Model.CustomModel;
using Base.Log;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace AuditTrail.BL.ManagerFactory
{
    public class AuditTrailManagerFactory : IAuditTrailManagerFactory
    {
        private IAuditTrailManager _iAuditTrailManager;
        private IAuditTrailSetupManager _iAuditTrailSetupManager;
        public AuditTrailManagerFactory(IAuditTrailManager IAuditTrailManager,
            IAuditTrailSetupManager IAuditTrailSetupManager)
        {
            _iAuditTrailManager = IAuditTrailManager;
            _iAuditTrailSetupManager = IAuditTrailSetupManager;
        }

        public AuditTrailModel PrepareAuditTrailEntities(long UserId, string UserName, long EntityId, DbContext DbContext, Guid TransactionId)
        {
            try
            {
                return _iAuditTrailManager.PrepareAuditTrailEntities(UserId,UserName,EntityId, DbContext, TransactionId);
            }
            catch(Exception ex)
            {
                LogFactory<AuditTrailManager>.LogException(ex);
                return null;
            }
        }

        
        /// <summary>
        /// Marked async but awaits nothing, so it runs to completion synchronously and returns an
        /// already finished task. Exceptions, including a null AuditData, are logged and never
        /// reach the task.
        /// </summary>
        public async Task SaveAuditTrailForModifiedEntities(AuditTrailModel AuditData)
        {
            try
            {
                var schemaNameList = AuditData.ModifiedDeletedEntities.Select(s => s.SchemaName).ToList();
                var auditTrailSetupList = _iAuditTrailSetupManager.GetAuditTrailSetupBySchemaNameList(schemaNameList);
                var modifiedDeletedEntitiesInAuditSetup = new List<AuditTrailEntityModel>();
                foreach (var item in AuditData.ModifiedDeletedEntities)
                {
                    // A modified entry needs a setup row for its schema, table and column. A
                    // deleted entry has no column, so any setup row for its table keeps it. With
                    // one setup row dbo.Orders.Status, an edit to Status is kept, an edit to Total
                    // is dropped and a deleted Orders row is kept.
                    if (auditTrailSetupList.Any(a => a.SchemaName == item.SchemaName && a.TableName == item.TableName && (a.ColumnName == item.ColumnName || item.TransactionTypeId == (int)EntityState.Deleted)))
                    {
                        modifiedDeletedEntitiesInAuditSetup.Add(item);
                    }
                }
                AuditData.ModifiedDeletedEntities = modifiedDeletedEntitiesInAuditSetup;
                _iAuditTrailManager.SaveModifiedEntities(AuditData);
            }
            catch(Exception Ex)
            {
                LogFactory<AuditTrailManager>.LogException(Ex);
            }
        }

        public async Task SaveAuditTrailForNewAddedEntities(AuditTrailModel AuditData)
        {
            try
            {
                var schemaNameList = AuditData.AddedEntities.Select(s => s.SchemaName).ToList();
                var auditTrailSetupList = _iAuditTrailSetupManager.GetAuditTrailSetupBySchemaNameList(schemaNameList);
                var addedEntitiesEntitiesInAuditSetup = new List<AuditTrailEntityModel>();
                foreach (var item in AuditData.AddedEntities)
                {
                    // Added rows are whole-row records, so any setup row for their schema and
                    // table keeps them. A failed setup lookup returns an empty list, so nothing
                    // passes and the manager receives an empty batch.
                    if (auditTrailSetupList.Any(a => a.SchemaName == item.SchemaName && a.TableName == item.TableName))
                    {
                        addedEntitiesEntitiesInAuditSetup.Add(item);
                    }
                }
                AuditData.AddedEntities = addedEntitiesEntitiesInAuditSetup;
                _iAuditTrailManager.SaveNewAddedEntities(AuditData);
            }
            catch (Exception Ex)
            {
                LogFactory<AuditTrailManager>.LogException(Ex);
            }

        }
    }
}
