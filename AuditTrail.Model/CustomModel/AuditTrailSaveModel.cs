/*
 * Carries one transaction's id, user and optional entity id with a single list of column records.
 */
using System;
using System.Collections.Generic;

namespace AuditTrail.Model.CustomModel
{
    public class AuditTrailSaveModel
    {
        public Guid TransactionId { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public long? EntityId { get; set; }
        /// <summary>
        /// No constructor sets this list, so it starts null until assigned.
        /// </summary>
        public List<AuditTrailEntityModel> AuditTrailEntities { get; set; }
    }
}
