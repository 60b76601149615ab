/*
 * Extension methods on DbContext that read Entity Framework metadata through the underlying
 * ObjectContext: the database schema of a store entity set, and the first key member of a tracked
 * entry.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace AuditTrail.DAL.ContextExtension
{
    public static class BaseEntityContextOverride
    {
        public static string GetSchemaName(this DbContext Context, string TableName)
        {
            try
            {
                string Schema = string.Empty;
                ObjectContext octx = ((IObjectContextAdapter)Context).ObjectContext;
                string ConnectionString = octx.Connection.ConnectionString;
                using EntityConnection conn = new EntityConnection(ConnectionString);
                // A separate EntityConnection on the same connection string supplies the metadata
                // workspace.
                MetadataWorkspace workspace = conn.GetMetadataWorkspace();
                // Store-space (SSpace) metadata describes database tables, and only the first
                // container is searched.
                var container = workspace.GetItems<EntityContainer>(DataSpace.SSpace).First();
                var entitySet = container.BaseEntitySets;
                // The indexer throws when no entity set has this name.
                Schema = entitySet[TableName].Schema;
                return Schema;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        public static EntityKeyMember GetPrimaryKey(this DbContext Context, DbEntityEntry Entry)
        {
            try
            {
                // Throws if the entity is not tracked by this context.
                var objectStateEntry = ((IObjectContextAdapter)Context).ObjectContext.ObjectStateManager.GetObjectStateEntry(Entry.Entity);
                // For a composite key, only the first member is returned.
                EntityKeyMember EntityKey = objectStateEntry.EntityKey.EntityKeyValues[0];
                return EntityKey;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
    }
}
