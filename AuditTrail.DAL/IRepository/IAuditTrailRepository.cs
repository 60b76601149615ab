/*
 * Contract for persisting one batch of audit trail rows.
 */
using AuditTrail.Model.CustomModel;

namespace AuditTrail.DAL.IRepository
{
    public interface IAuditTrailRepository
    {
        void SaveAuditTrailData(AuditTrailSaveModel AuditTrailData);
    }
}
