/*
 * Turns the pending changes tracked by an Entity Framework DbContext into audit records and passes
 * them to the audit repository. PrepareAuditTrailEntities reads the change tracker once and fills
 * two lists on the returned AuditTrailModel. The first holds per-column entries for modified rows
 * plus whole-row JSON entries for deleted rows. The second holds whole-row JSON entries for added
 * rows. The first list can be saved at once. The added list keeps each tracker entry, so
 * SaveNewAddedEntities can read the primary key later and fill RecordID before saving. Every
 * public method catches and logs its own exceptions rather than throwing.
 */
using AuditTrail.BL.IManager;
using AuditTrail.DAL.ContextExtension;
using AuditTrail.DAL.IRepository;
using AuditTrail.Model;
using AuditTrail.Model.CustomModel;
using Base.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Reflection;

namespace AuditTrail.BL.Manager
{
    public class AuditTrailManager: IAuditTrailManager
    {
        /// <summary>
        /// Repository that receives each finished AuditTrailSaveModel; it is set once in the
        /// constructor.
        /// </summary>
        private IAuditTrailRepository _iAuditTrailRepository;

        public AuditTrailManager(IAuditTrailRepository IAuditTrailRepository)
        {
            _iAuditTrailRepository = IAuditTrailRepository;
        }

        /// <summary>
        /// Must run before the context's SaveChanges, because Entity Framework then marks the
        /// entries Unchanged and nothing would be selected. An exception from any single entry logs
        /// and yields null rather than a partial model.
        /// </summary>
        public AuditTrailModel PrepareAuditTrailEntities(long UserId,string UserName,long EntityId, DbContext DbContext, Guid TransactionId)
        {
            try
            {
                var AuditTrailModel = new AuditTrailModel();
                AuditTrailModel.TransactionId = TransactionId;
                AuditTrailModel.UserId = UserId;
                AuditTrailModel.UserName = UserName;
                AuditTrailModel.EntityId = EntityId;
                AuditTrailModel.DbContext = DbContext;
                // Unchanged and Detached entries are skipped; every other tracked entry lands in
                // exactly one of the three branches below.
                IEnumerable<DbEntityEntry> entities = DbContext.ChangeTracker.Entries().Where(x => x.State == EntityState.Modified
                         || x.State == EntityState.Deleted
                         || x.State == EntityState.Added);

                foreach (var item in entities.ToList())
                {
                    if (item.State == EntityState.Modified)
                    {
                        // Needs the entity class to carry a TableAttribute with a schema, or this
                        // throws and the whole method returns null.
                        var EntityFullName = GetEntityFullNameForModifiedEntity(item);
                        // One audit entry is made per property whose text changed, so a row with
                        // three edited columns yields three entries sharing one RecordID.
                        foreach (var prop in item.OriginalValues.PropertyNames)
                        {           // get the original value 
                            // Both sides are compared as strings with null mapped to empty. A
                            // change from null to an empty string, or between values with the same
                            // ToString output, is therefore not recorded.
                            var originalValue = item.OriginalValues[prop] != null ? item.OriginalValues[prop].ToString() : "";    // get the current value 
                            var currentValue = item.CurrentValues[prop] != null ? item.CurrentValues[prop].ToString() : "";
                            // to check if the current value matches the original value    
                            if (originalValue != currentValue)
                            {    // if the value is modified then added to the audit table
                                // TransactionTypeId stores the raw EntityState value, so Modified
                                // is 16, Deleted 8 and Added 4. A null current value is stored as
                                // null here, even though the comparison above treated it as empty.
                                AuditTrailEntityModel ModifiedEntitys = new AuditTrailEntityModel()
                                {
                                    TransactionTypeId = (int)item.State,
                                    SchemaName = EntityFullName[0],
                                    TableName = EntityFullName[1],
                                    ColumnName = prop,
                                    ColumnOrginValue = item.OriginalValues[prop] != null ? item.OriginalValues[prop].ToString() : string.Empty,
                                    ColumnNewValue = item.CurrentValues[prop] != null ? item.CurrentValues[prop].ToString() : null,
                                    RecordID = DbContext.GetPrimaryKey(item).Value.ToString(),
                                    TransactionDate = System.DateTime.Now
                                };
                                AuditTrailModel.ModifiedDeletedEntities.Add(ModifiedEntitys);
                            }
                        }

                    }
                    else if (item.State == EntityState.Deleted)
                    {
                        // Deletes take schema and table the same way as modifications and produce
                        // a single entry for the whole row, with no ColumnName.
                        var EntityFullName = GetEntityFullNameForModifiedEntity(item);
                        var OriginalValues = new Dictionary<string, string>();
                        foreach (var prop in item.OriginalValues.PropertyNames)
                        {
                            // Nulls become empty strings here, unlike the added branch, which
                            // keeps them as null.
                            OriginalValues.Add(prop, item.OriginalValues[prop] != null ? item.OriginalValues[prop].ToString() : string.Empty);
                        }
                        // The whole original row is stored as one JSON object of strings in
                        // ColumnOrginValue, for example {"Id":"7","Name":"A"}.
                        string OriginalValuesJson = Newtonsoft.Json.JsonConvert.SerializeObject(OriginalValues);
                        var DeletedEntitys = new AuditTrailEntityModel()
                        {
                            TransactionTypeId = (int)item.State,
                            SchemaName = EntityFullName[0],
                            TableName = EntityFullName[1],
                            ColumnOrginValue = OriginalValuesJson,
                            RecordID = DbContext.GetPrimaryKey(item).Value.ToString(),
                            TransactionDate = System.DateTime.Now
                        };
                        AuditTrailModel.ModifiedDeletedEntities.Add(DeletedEntitys);
                    }
                    else if (item.State == EntityState.Added)
                    {
                        // Added entities read the schema and table from the TableAttribute's
                        // Schema and Name, or from a dotted name (for example "sch.Tbl" gives
                        // ["sch","Tbl"]). A name with no dot and no Schema leaves index 1 out of range.
                        var EntityFullName = GetEntityFullName(item);
                        var CurrentValues = new Dictionary<string, string>();
                        foreach (var prop in item.CurrentValues.PropertyNames)
                        {
                            // Nulls stay null here and serialise as JSON null inside
                            // ColumnNewValue.
                            CurrentValues.Add(prop, item.CurrentValues[prop] != null ? item.CurrentValues[prop].ToString() : null);
                        }
                        string ColumnNewValue = Newtonsoft.Json.JsonConvert.SerializeObject(CurrentValues);
                        // RecordID is left unset because a store-generated key is only assigned
                        // when the context saves. Entity keeps the tracker entry so
                        // UpdateAddedEntitiesWithPrimaryKeyValue can read the key afterwards.
                        var NewAddedEntities = new AuditTrailEntityModel()
                        {
                            TransactionTypeId = (int)item.State,
                            SchemaName = EntityFullName[0],
                            TableName = EntityFullName[1],
                            ColumnNewValue = ColumnNewValue,
                            TransactionDate = System.DateTime.Now,
                            Entity = item
                        };
                        AuditTrailModel.AddedEntities.Add(NewAddedEntities);
                    }
                }
                return AuditTrailModel;
            }
            catch (Exception ex)
            {
                LogFactory<AuditTrailManager>.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Copies each modified or deleted entry into a fresh AuditTrailEntityModel without the
        /// tracker entry, then hands the batch with its transaction and user details to the
        /// repository in one call. An empty list is still sent. Failures are logged and not
        /// rethrown, so callers cannot tell whether rows were written.
        /// </summary>
        public void SaveModifiedEntities(AuditTrailModel AuditData)
        {
            try
            {
                AuditTrailSaveModel AuditTraildata = new AuditTrailSaveModel()
                {
                    TransactionId = AuditData.TransactionId,
                    UserId = AuditData.UserId,
                    UserName = AuditData.UserName,
                    EntityId = AuditData.EntityId,
                    AuditTrailEntities = AuditData.ModifiedDeletedEntities.Select(s => new AuditTrailEntityModel()
                    {
                        TransactionTypeId = s.TransactionTypeId,
                        TransactionDate = s.TransactionDate,
                        SchemaName = s.SchemaName,
                        TableName = s.TableName,
                        ColumnName = s.ColumnName,
                        ColumnNewValue = s.ColumnNewValue,
                        ColumnOrginValue = s.ColumnOrginValue,
                        RecordID = s.RecordID
                    }).ToList()
                };
                _iAuditTrailRepository.SaveAuditTrailData(AuditTraildata);
            }
            catch (Exception ex)
            {
                LogFactory<AuditTrailManager>.LogException(ex);
            }
        }

        /// <summary>
        /// Must run after the context has saved, so the added entities carry their final keys. It
        /// replaces AuditData.AddedEntities with the key-filled list before saving.
        /// </summary>
        public void SaveNewAddedEntities(AuditTrailModel AuditData)
        {
            try
            {
                // If the key lookup fails this becomes null. SaveAddedEntities then fails on it
                // and logs, instead of writing anything.
                AuditData.AddedEntities = UpdateAddedEntitiesWithPrimaryKeyValue(AuditData.DbContext, AuditData.AddedEntities);
                SaveAddedEntities(AuditData);
            }
            catch (Exception ex)
            {
                LogFactory<AuditTrailManager>.LogException(ex);
            }
        }

        /// <summary>
        /// Performs the same copy and single repository call as SaveModifiedEntities, applied to
        /// the added list.
        /// </summary>
        private void SaveAddedEntities(AuditTrailModel AuditData)
        {
            try
            {
                AuditTrailSaveModel AuditTraildata = new AuditTrailSaveModel()
                {
                    TransactionId = AuditData.TransactionId,
                    UserId = AuditData.UserId,
                    UserName = AuditData.UserName,
                    EntityId = AuditData.EntityId,
                    AuditTrailEntities = AuditData.AddedEntities.Select(s => new AuditTrailEntityModel()
                    {
                        TransactionTypeId = s.TransactionTypeId,
                        TransactionDate = s.TransactionDate,
                        SchemaName = s.SchemaName,
                        TableName = s.TableName,
                        ColumnName = s.ColumnName,
                        ColumnNewValue = s.ColumnNewValue,
                        ColumnOrginValue = s.ColumnOrginValue,
                        RecordID = s.RecordID
                    }).ToList()
                };
                _iAuditTrailRepository.SaveAuditTrailData(AuditTraildata);
            }
            catch (Exception ex)
            {
                LogFactory<AuditTrailManager>.LogException(ex);
            }
        }

        /// <summary>
        /// Sets RecordID on each entry in place and returns a new list holding the same objects. If
        /// any lookup throws, the exception is logged and null is returned, dropping the whole
        /// batch.
        /// </summary>
        private List<AuditTrailEntityModel> UpdateAddedEntitiesWithPrimaryKeyValue(DbContext DbContext, List<AuditTrailEntityModel> AuditTrailAddedEntities)
        {
            try
            {
                List<AuditTrailEntityModel> UpdatedAddedEntriesWithPK = new List<AuditTrailEntityModel>();
                foreach (var item in AuditTrailAddedEntities)
                {
                    var primaryKey = DbContext.GetPrimaryKey(item.Entity);
                    item.RecordID = primaryKey.Value.ToString();
                    UpdatedAddedEntriesWithPK.Add(item);
                }
                return UpdatedAddedEntriesWithPK;
            }
            catch (Exception ex)
            {
                LogFactory<AuditTrailManager>.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the TableAttribute name written as "schema.table", or Schema and Name when Schema
        /// is set.
        /// </summary>
        private string[] GetEntityFullName(DbEntityEntry Entity)
        {
            // A class without a TableAttribute leaves tableAttr null, and the next line then
            // throws.
            var tableAttr = (TableAttribute)Entity.Entity.GetType().GetCustomAttribute(typeof(TableAttribute));
            // The two helpers call each other on opposite Schema tests, so the hand-off happens at
            // most once and never loops.
            if (tableAttr.Schema != null)
                return GetEntityFullNameForModifiedEntity(Entity);
            // Split returns every dotted part but only indexes 0 and 1 are read, so "a.b.c" yields
            // schema a and table b.
            return tableAttr.Name.Split('.');
        }

        /// <summary>
        /// Reads Schema and Name separately; without Schema the name is read as "schema.table".
        /// </summary>
        private string[] GetEntityFullNameForModifiedEntity(DbEntityEntry Entity)
        {
            
            string[] PropertyArray = new string[2];
            var tableAttr = (TableAttribute)Entity.Entity.GetType().GetCustomAttribute(typeof(TableAttribute));
            // With Schema set, the result is exactly Schema and Name. Name is not split, so a
            // dotted Name stays whole.
            if (tableAttr.Schema == null)
                return GetEntityFullName(Entity);
            string schemaName = tableAttr.Schema;
            string tableName = tableAttr.Name;
            PropertyArray[0] = schemaName;
            PropertyArray[1] = tableName;
            return PropertyArray;


        }
    }
}
