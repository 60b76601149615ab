/*
 * Stamps audit and tenant columns on the entities an EF Core DbContext is tracking, just before
 * they are saved. It looks up properties by name with reflection, so any entity type with matching
 * public, writable properties takes part, whether or not it derives from BaseAdministrativeData.
 * Added entries are handled first, then Modified entries. Each pass takes its values from the
 * IUserInfo passed in and from the local clock, and ends by turning blank strings into nulls.
 */
using Base.Repository.User;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Base.Repository.Model;
    /// <summary>
    /// Audit and concurrency columns, filled by reflection in SetAdmistrativeData by matching
    /// property names.
    /// </summary>
    public class BaseAdministrativeData
    {
        /// <summary>
        /// Set to false on insert; a later change from false to true on an update is treated as a
        /// soft delete.
        /// </summary>
        public bool? IsDeleted { get; set; }
        /// <summary>
        /// CreatedBy and CreatedDate are written only for Added entries.
        /// </summary>
        public long? CreatedBy { set; get; }
        public DateTime? CreatedDate { set; get; }
        /// <summary>
        /// UpdatedBy and UpdatedDate are rewritten on every Modified save, soft deletes included.
        /// </summary>
        public long? UpdatedBy { set; get; }
        public DateTime? UpdatedDate { set; get; }
        /// <summary>
        /// Written only on a false-to-true IsDeleted change and never cleared afterwards.
        /// </summary>
        public long? DeletedBy { set; get; }
        public DateTime? DeletedDate { set; get; }
        //Entity ID Key
        public long? EntityID { set; get; }
        //Concurrency
        public byte[] ModifiedTS {set;get;}
    }
    /// <summary>
    /// Holds the DbContext extension that callers invoke right before SaveChanges, with the current
    /// user.
    /// </summary>
    public static class BaseEntityContextOverride
    {
        /// <summary>
        /// Call before SaveChanges. Added entries get creation data; Modified entries get the
        /// concurrency check and update and delete data. Deleted entries get nothing.
        /// </summary>
        public static void SetAdmistrativeData(this DbContext context, IUserInfo _user)
        {
            // Each property is looked up on the entity's runtime type, so a property that is
            // missing or has no setter is skipped without error.
            foreach (var entity in context.ChangeTracker.Entries().Where(a => a.State == EntityState.Added))
            {
                //EntityID.
                var EntityID = entity.Entity.GetType().GetProperty("EntityID", BindingFlags.Public | BindingFlags.Instance);
                if (EntityID != null && EntityID.CanWrite)
                {
                    var currentEntityIDValue = EntityID.GetValue(entity.Entity);
                    // A preset EntityID, including 0 for shared rows, is kept; only null gets the
                    // user's OrgId.
                    if (currentEntityIDValue == null)
                        EntityID.SetValue(entity.Entity, _user.OrgId);
                }
                //CreatedBy
                var CreatedByPropertie = entity.Entity.GetType().GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.Instance);
                if (CreatedByPropertie != null && CreatedByPropertie.CanWrite)
                {
                    // Overwrites any CreatedBy the caller set.
                    CreatedByPropertie.SetValue(entity.Entity, _user.UserId);
                }
                var CreatedDatePropertie = entity.Entity.GetType().GetProperty("CreatedDate", BindingFlags.Public | BindingFlags.Instance);
                if (CreatedDatePropertie != null && CreatedDatePropertie.CanWrite)
                {
                    // DateTime.Now gives local server time, not UTC, and the same applies to
                    // UpdatedDate and DeletedDate below.
                    CreatedDatePropertie.SetValue(entity.Entity, DateTime.Now);
                }
                var IsDeletedPropertie = entity.Entity.GetType().GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance);
                if (IsDeletedPropertie != null && IsDeletedPropertie.CanWrite)
                {
                    // Overrides whatever the caller set, so a row can never be inserted already
                    // soft-deleted.
                    IsDeletedPropertie.SetValue(entity.Entity, false);
                }
                var CreatedByUserAgentPropertie = entity.Entity.GetType().GetProperty("CreatedByUserAgent", BindingFlags.Public | BindingFlags.Instance);
                if (CreatedByUserAgentPropertie != null && CreatedByUserAgentPropertie.CanWrite)
                {
                    CreatedByUserAgentPropertie.SetValue(entity.Entity, _user.UserAgent);
                }

                // For example, Name = "   " on a new entity becomes null before the insert.
                ReplaceEmptyString(entity);
            }

            // Entries added in this same save are still in the Added state, so this loop does not
            // stamp them again.
            foreach (var entity in context.ChangeTracker.Entries().Where(a => a.State == EntityState.Modified))
            {
                //ConcurrencyCheck
                var ModifiedTS = entity.Entity.GetType().GetProperty("ModifiedTS", BindingFlags.Public | BindingFlags.Instance);
                // Compares the original and current tracked ModifiedTS, not a fresh database read;
                // the arrays compare as spans, so a null counts as an empty value.
                if (ModifiedTS != null)
                {
                    // The value is read by its EF model property name, so ModifiedTS has to be
                    // mapped in the model and not only declared on the class.
                    var databaseValue = entity.OriginalValues.GetValue<byte[]>("ModifiedTS");
                    var clientValue = entity.CurrentValues.GetValue<byte[]>("ModifiedTS");
                    // For example, an entity tracked with ModifiedTS {0,0,1} whose caller sets
                    // {0,0,2} throws here. Added entries have already been stamped by then, and
                    // later entries are left untouched.
                    if (!clientValue.SequenceEqual(databaseValue))
                        throw new DBConcurrencyException();
                }
                //UpdatedBy
                var UpdatedByPropertie = entity.Entity.GetType().GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.Instance);
                if (UpdatedByPropertie != null && UpdatedByPropertie.CanWrite)
                    UpdatedByPropertie.SetValue(entity.Entity, _user.UserId);
                //UpdatedDate
                var UpdatedDatePropertie = entity.Entity.GetType().GetProperty("UpdatedDate", BindingFlags.Public | BindingFlags.Instance);
                if (UpdatedDatePropertie != null && UpdatedDatePropertie.CanWrite)
                    UpdatedDatePropertie.SetValue(entity.Entity, DateTime.Now);

                //check by IsDeleted
                var IsDeletedPropertie = entity.Entity.GetType().GetProperty("IsDeleted", BindingFlags.Public | BindingFlags.Instance);
                if (IsDeletedPropertie != null && IsDeletedPropertie.CanWrite)
                {
                    // For bool? the type's Name is "Nullable`1", so nullable properties take the
                    // else branch.
                    var currentTypeofIsDeleted = IsDeletedPropertie.PropertyType;
                    // Both branches overwrite these starting values.
                    bool? OriginalValueIsDeleted = false, CurrentValueIsDeleted = false;
                    // A non-nullable bool IsDeleted must be read as bool, or GetValue fails on the
                    // type mismatch.
                    if(currentTypeofIsDeleted.Name == "Boolean")
                    {
                        OriginalValueIsDeleted = entity.OriginalValues.GetValue<bool>("IsDeleted");
                        CurrentValueIsDeleted = entity.CurrentValues.GetValue<bool>("IsDeleted");
                    }
                    else
                    {
                        OriginalValueIsDeleted = entity.OriginalValues.GetValue<bool?>("IsDeleted");
                        CurrentValueIsDeleted = entity.CurrentValues.GetValue<bool?>("IsDeleted");
                    }
                    // Deletion data is stamped only on a false-to-true change; a null original
                    // IsDeleted never counts as a delete.
                    if (OriginalValueIsDeleted == false && CurrentValueIsDeleted == true)
                    {
                        //DeletedBy
                        var DeletedByPropertie = entity.Entity.GetType().GetProperty("DeletedBy", BindingFlags.Public | BindingFlags.Instance);
                        //DeletedDate
                        var DeletedDatePropertie = entity.Entity.GetType().GetProperty("DeletedDate", BindingFlags.Public | BindingFlags.Instance);
                        // DeletedBy and DeletedDate are checked separately, so an entity can have
                        // just one of them. Setting IsDeleted back to false does not clear either.
                        if (DeletedByPropertie != null && DeletedByPropertie.CanWrite)
                        {
                            DeletedByPropertie.SetValue(entity.Entity, _user.UserId);
                        }
                        if (DeletedDatePropertie != null && DeletedDatePropertie.CanWrite)
                        {
                            DeletedDatePropertie.SetValue(entity.Entity, DateTime.Now);
                        }
                    }
                }
                //UpdatedByUserAgent
                var UpdatedByUserAgentPropertie = entity.Entity.GetType().GetProperty("UpdatedByUserAgent", BindingFlags.Public | BindingFlags.Instance);
                // Set on every Modified entry; CreatedByUserAgent was written only at insert.
                if (UpdatedByUserAgentPropertie != null && UpdatedByUserAgentPropertie.CanWrite)
                    UpdatedByUserAgentPropertie.SetValue(entity.Entity, _user.UserAgent);

                //Replace all empty string with Nulls.
                ReplaceEmptyString(entity);
            }
        }

        /// <summary>
        /// Sets whitespace-only strings, for example "  ", to null; other strings are left
        /// unchanged.
        /// </summary>
        static void ReplaceEmptyString(EntityEntry entity)
        {
            // The match compares the type's simple name, "String", rather than the Type itself.
            string stringType = typeof(string).Name;

            // Covers public writable string properties, including any that are not mapped to a
            // column.
            var allPropsWithStringType = entity.Entity.GetType()
                                       .GetProperties()
                                       .Where(p => p.PropertyType.Name == stringType && p.CanWrite);
            foreach (var prop in allPropsWithStringType)
            {
                string val = (string)prop.GetValue(entity.Entity, null);

                // Also catches "", whose length is already zero. A value with content such as " a
                // " is left as it is, untrimmed.
                if (val != null && val.Trim().Length == 0)
                {
                    prop.SetValue(entity.Entity, null, null);
                }
            }
        }
    }
