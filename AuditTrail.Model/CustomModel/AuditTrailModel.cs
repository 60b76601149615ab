/*
 * Groups one audit transaction: its id, the user, an entity id, the DbContext being audited, and
 * separate lists of added and of modified or deleted column records.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
namespace AuditTrail.Model.CustomModel
{
    public class AuditTrailModel
    {
        /// <summary>
        /// Both lists start empty, so callers can add records at once; the setters still allow
        /// replacing them with null.
        /// </summary>
        public AuditTrailModel()
        {
            ModifiedDeletedEntities = new List<AuditTrailEntityModel>();
            AddedEntities = new List<AuditTrailEntityModel>();
        }
        public Guid TransactionId { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public long EntityId { get; set; }
        public DbContext DbContext { get; set; }

        public List<AuditTrailEntityModel> ModifiedDeletedEntities { get; set; }
        public List<AuditTrailEntityModel> AddedEntities { get; set; }
    }
}
