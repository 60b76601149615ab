/*
 * Wraps a supplied Entity Framework context and routes reads, saves and raw SQL through it for the
 * current user. Get and GetWithoutShared build a filter on an EntityID property at run time, so
 * rows are limited to the user's OrgId. Get also admits shared rows whose EntityID is 0. Types
 * without that property, and GetNoEntity, are not filtered. Before SaveChanges and BulkSaveChanges
 * write, administrative data for the user is applied to the tracked entries. The detach helpers
 * change tracker state so later reads or saves start from untracked entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using Base.Repository.Model;
using Z.EntityFramework.Extensions;
using Base.Repository.User;
using AuditTrail.BL.IManagerFactory;
using AuditTrail.Model.CustomModel;
using Microsoft.Extensions.Logging;

namespace Base.Repository.Context;

public class MainDBContext : DbContext, IMainDBContext
{
    /// <summary>
    /// Every query, save and tracker change in this class goes to this wrapped context, not to the
    /// base DbContext this class derives from.
    /// </summary>
    public readonly DbContext _dbContext;
    protected readonly IUserInfo _User;
    protected readonly IAuditTrailManagerFactory _iAuditTrailManagerFactory;
    private readonly ILogger<MainDBContext> _logger;

    public MainDBContext(IUserInfo _user, DbContext DB, IAuditTrailManagerFactory IAuditTrailManagerFactory)
    {
        if (_dbContext == null)
        {
            _dbContext = DB;
            _User = _user;
        }
        LicenseManager.ValidateLicense(Z.BulkOperations.ProviderType.SqlServer);
        // The audit factory is only set here; the two-argument constructor below leaves it null,
        // and SaveChanges checks for that before any audit call.
        _iAuditTrailManagerFactory = IAuditTrailManagerFactory;
    }

    /// <summary>
    ///     Intilaize Generic Class
    /// </summary>
    /// <param name="_user"></param>
    public MainDBContext(IUserInfo _user, DbContext DB)
    {
        if (_dbContext == null)
        {
            _dbContext = DB;
            LicenseManager.ValidateLicense(Z.BulkOperations.ProviderType.SqlServer);
            _User = _user;
        }
        LicenseManager.ValidateLicense(Z.BulkOperations.ProviderType.SqlServer);
    }

    /// <summary>
    /// Generic method to return the System.Linq.IQueryable<typeparam name="T"></typeparam>
    /// </summary>
    /// <typeparam name="T">Databse context class,should pass by inherits IDataBaseContext</typeparam>
    /// <returns></returns>
    public IQueryable<T> Get<T>() where T : class
    {
        var dbSet = _dbContext.Set<T>();
        // Types without an EntityID property are returned unfiltered.
        var typeHasNoEntityId = typeof(T).GetProperty("EntityID") == null;

        if (typeHasNoEntityId)
            return dbSet.AsQueryable();

        // Builds the predicate e => e.EntityID == OrgId | e.EntityID == 0 as an expression tree so
        // the provider can translate it to SQL; for OrgId 7 the query returns rows with EntityID 7
        // or 0.
        var parameter = Expression.Parameter(typeof(T), typeof(T).Name);
        var entityId = Expression.Property(parameter, "EntityID");
        // The constant is converted to the property's own type so Equal type-checks when EntityID
        // is not declared with the same type as OrgId.
        var userEntity = Expression.Convert(Expression.Constant(_User.OrgId), entityId.Type);
        var sharedEntity = Expression.Convert(Expression.Constant(0), entityId.Type);
        var body = Expression.Or(Expression.Equal(entityId, userEntity), Expression.Equal(entityId, sharedEntity));
        var predicate = Expression.Lambda<Func<T, bool>>(body, parameter);

        return dbSet.Where(predicate);
    }

    public IQueryable<T> GetWithoutShared<T>() where T : class
    {
        var dbSet = _dbContext.Set<T>();
        var typeHasNoEntityId = typeof(T).GetProperty("EntityID") == null;

        if (typeHasNoEntityId)
            return dbSet.AsQueryable();

        // Same filter as Get without the shared-row branch: for OrgId 7 only rows with EntityID 7
        // are returned, and rows with EntityID 0 are excluded.
        var parameter = Expression.Parameter(typeof(T), typeof(T).Name);
        var entityId = Expression.Property(parameter, "EntityID");
        var userEntity = Expression.Convert(Expression.Constant(_User.OrgId), entityId.Type);
        var body = Expression.Equal(entityId, userEntity);
        var predicate = Expression.Lambda<Func<T, bool>>(body, parameter);

        return dbSet.Where(predicate);
    }

    /// <summary>
    /// Returns the whole set with no EntityID filter, whatever the type's properties.
    /// </summary>
    public IQueryable<T> GetNoEntity<T>() where T : class
    {
        var dbSet = _dbContext.Set<T>();
        return dbSet.AsQueryable();
    }

    /// <summary>
    /// Once every tracked entry is detached, a later SaveChanges writes nothing from earlier work,
    /// and later queries materialize new instances instead of returning the previously tracked
    /// ones.
    /// </summary>
    public void DetacheAllEntities()
    {
        foreach (var entry in _dbContext.ChangeTracker.Entries())
        {
            if (entry.Entity != null)
                entry.State = EntityState.Detached;
        }
    }

    public void DetacheSingleEntity(object entity)
    {
        var entityName = entity.GetType().Name;
        // Matches by simple type name, so every tracked entry of that type name is detached, not
        // just the given instance; passing one Order detaches all tracked Order entries.
        foreach (var entry in _dbContext.ChangeTracker.Entries().Where(e => e.Entity.GetType().Name == entityName))
        {
            if (entry.Entity != null)
                entry.State = EntityState.Detached;
        }
    }

    /// <summary>
    /// Returns the underlying DbSet 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public DbSet<T> SetDbSet<T>() where T : class
    {
        // Gives callers the raw DbSet, bypassing the EntityID filter applied by Get.
        var dbSet = _dbContext.Set<T>();
        return dbSet;
    }

    /// <summary>
    /// Saves all changes made in the Dbcontext
    /// </summary>
    public void SaveChanges()
    {
        try
        {
            // Runs before the save so that values it sets on tracked entries for the current user
            // are written in the same SaveChanges.
            BaseEntityContextOverride.SetAdmistrativeData(_dbContext, _User);
            if (_iAuditTrailManagerFactory != null)
            {
                var auditTrailModel = new AuditTrailModel();
                if (auditTrailModel.ModifiedDeletedEntities.Count > 0)
                  _iAuditTrailManagerFactory.SaveAuditTrailForModifiedEntities(auditTrailModel);
                if (auditTrailModel.AddedEntities.Count > 0)
                  _iAuditTrailManagerFactory.SaveAuditTrailForNewAddedEntities(auditTrailModel);
            }
            _dbContext.SaveChanges();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public void Refresh<T>(T entity) where T : class
    {
        // Reload re-reads the entity's row from the database and overwrites its current values, so
        // unsaved changes to that entity are lost.
        _dbContext.Entry<T>(entity).Reload();
    }

    /// <summary>
    /// Saves all changes made in the Dbcontext
    /// </summary>
    public void BulkSaveChanges()
    {
        try
        {
            BaseEntityContextOverride.SetAdmistrativeData(_dbContext, _User);

            if (Transaction.Current == null)
            {
                _dbContext.BulkSaveChanges();
            }
            else
            {
                using (var dbTran = _dbContext.Database.GetDbConnection().BeginTransaction())
                    try
                    {
                        // Passing dbTran makes the bulk operation run inside the transaction begun
                        // on the context's connection, which is committed only if the whole bulk
                        // save succeeds.
                        _dbContext.BulkSaveChanges(options => options.Transaction = dbTran);
                        dbTran.Commit();
                    }
                    catch (Exception)
                    {
                        // On failure the transaction is rolled back and the original exception
                        // rethrown, so no part of the bulk save is committed.
                        dbTran.Rollback();
                        throw;
                    }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public void BulkDelete<T>(IEnumerable<T> dta) where T : class
    {
        try
        {
            if (dta != null && dta.Count() > 0) this.DetacheSingleEntity(dta.First());
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Raw sql query operation
    /// </summary>
    /// <typeparam name="T">Object to map data object</typeparam>
    /// <param name="query">SQl query</param>
    /// <returns></returns>
    public List<T> RawSqlQuery<T>(string query, Func<DbDataReader, T> map)
    {
        using (var command = _dbContext.Database.GetDbConnection().CreateCommand())
        {
            command.CommandText = query;
            command.CommandType = CommandType.Text;

            // The connection is opened through the context, and the finally block closes it again
            // even when the reader or the map delegate throws.
            _dbContext.Database.OpenConnection();
            try
            {
                using (var result = command.ExecuteReader())
                {
                    var entities = new List<T>();

                    // The map delegate is called once per row with the reader positioned on that
                    // row; a query that returns no rows gives an empty list, not null.
                    while (result.Read())
                    {
                        entities.Add(map.Invoke(result));
                    }

                    return entities;
                }
            }
            finally
            {
                _dbContext.Database.CloseConnection();
            }
        }
    }
}
