/*
 * Defines the contract for building an AuditTrailModel from a DbContext's pending changes, then
 * saving its modified-or-deleted entries and its added entries through separate calls.
 */
using AuditTrail.DAL.ContextExtension;
using AuditTrail.Model.CustomModel;
using System;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;

namespace AuditTrail.BL.IManager
{
    public interface IAuditTrailManager
    {
        AuditTrailModel PrepareAuditTrailEntities(long UserId, string UserName, long EntityId, DbContext DbContext, Guid TransactionId);
        void SaveModifiedEntities(AuditTrailModel AuditData);

        void SaveNewAddedEntities(AuditTrailModel AuditData);
    }
}
