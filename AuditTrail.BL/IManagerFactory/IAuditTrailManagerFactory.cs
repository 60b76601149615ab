/*
 * Declares the audit entry points: a synchronous preparation from a DbContext, then task-returning
 * saves of the modified-or-deleted entries and of the added entries.
 */
using AuditTrail.Model.CustomModel;
using System;
using System.Data.Entity;
using System.Threading.Tasks;

namespace AuditTrail.BL.IManagerFactory
{
    public interface IAuditTrailManagerFactory
    {
        AuditTrailModel PrepareAuditTrailEntities(long UserId, string UserName, long EntityId, DbContext DbContext, Guid TransactionId);
        Task SaveAuditTrailForModifiedEntities(AuditTrailModel AuditData);
        Task SaveAuditTrailForNewAddedEntities(AuditTrailModel AuditData);
    }
}
