/*
 * Provides a generic Entity Framework Core repository base. Reads go through the unit of work's
 * MainDBContext sets (Get, GetNoEntity, GetWithoutShared), and writes go through a DbSet taken
 * once in the constructor. Filtered reads pass through PrepareDatasetFunctions, which adds the
 * predicate and the eager-load includes to a deferred query. Add, Delete and the range methods
 * only stage changes in the shared change tracker. Nothing reaches the database until SaveChanges
 * or BulkSaveChanges on the unit of work, except Update, which saves at once.
 */
using Base.Repository.UnitOfWorks;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Base.Repository.User;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Base.Repository.Repository;
public abstract class EFRepository<T, TKey> : IRepository<T, TKey> where T : class
{
    protected readonly IUnitOfWork _unitOfWork;
    protected readonly DbSet<T> _objectSet;
    protected readonly IUserInfo _UserInfo;
    public EFRepository(IUnitOfWork unitOfWork)
    {
        _unitOfWork = unitOfWork;
        _objectSet = unitOfWork.Context.SetDbSet<T>();
    }
    /// <summary>
    /// Returns a deferred query, so nothing runs until the caller enumerates it.
    /// </summary>
    public virtual IQueryable<T> GetAll(Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>>[] includeExpressions = null)
    {
        IQueryable<T> dataSet = _unitOfWork.Context.Get<T>();

        PrepareDatasetFunctions(ref dataSet, predicate, includeExpressions);

        return dataSet.AsQueryable();
    }
    public virtual IQueryable<T> GetAllNoEntity(Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>>[] includeExpressions = null)
    {
        IQueryable<T> dataSet = _unitOfWork.Context.GetNoEntity<T>();

        PrepareDatasetFunctions(ref dataSet, predicate, includeExpressions);

        return dataSet.AsQueryable();
    }
    /// <summary>
    /// The predicate is applied as a Where and again inside FirstOrDefault. The result is the first
    /// match, or null when none exists.
    /// </summary>
    public virtual T Get(Expression<Func<T, bool>> predicate, Expression<Func<T, object>>[] includeExpressions = null)
    {
        IQueryable<T> dataSet = _unitOfWork.Context.Get<T>();
        PrepareDatasetFunctions(ref dataSet, predicate, includeExpressions);
        return dataSet.FirstOrDefault(predicate);
    }
    public virtual IQueryable<T> Get()
    {
        return _unitOfWork.Context.Get<T>().AsQueryable();
    }
    public virtual IQueryable<T> GetWithoutShared()
    {
        return _unitOfWork.Context.GetWithoutShared<T>().AsQueryable();
    }
    public virtual IQueryable<T> GetNoEntity()
    {
        return _unitOfWork.Context.GetNoEntity<T>().AsQueryable();
    }
    public virtual T GetNoEntity(Expression<Func<T, bool>> predicate, Expression<Func<T, object>>[] includeExpressions = null)
    {
        IQueryable<T> dataSet = _unitOfWork.Context.GetNoEntity<T>();
        PrepareDatasetFunctions(ref dataSet, predicate, includeExpressions);
        return dataSet.FirstOrDefault(predicate);
    }
    public void Refresh(T entity)
    {
        _unitOfWork.Context.Refresh(entity);
    }
    public void Add(T entity)
    {
        _objectSet.Add(entity);
    }
    /// <summary>
    /// A null or empty array is ignored here, whereas UpdateRange passes its argument straight to
    /// EF.
    /// </summary>
    public void AddRange(T[] entities)
    {
        if (entities != null && entities.Count() > 0)
            _objectSet.AddRange(entities);
    }
    public void UpdateRange(T[] entity)
    {
        _objectSet.UpdateRange(entity);
    }
    /// <summary>
    /// Marking the entity Modified makes every column part of the UPDATE. SaveChanges then commits
    /// the whole unit of work, including changes other repositories have staged.
    /// </summary>
    public void Update(T entity)
    {
        _objectSet.Attach(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
        _unitOfWork.SaveChanges();
    }

    public void Attach(T entity)
    {
        _objectSet.Attach(entity);
    }

    /// <summary>
    /// Only marks the entity for deletion; the row stays until SaveChanges runs.
    /// </summary>
    public void Delete(T entity)
    {
        _objectSet.Remove(entity);
    }
    public void DeleteRange(List<T> entities)
    {
        _objectSet.RemoveRange(entities);
    }
    public void SaveChanges()
    {
        _unitOfWork.SaveChanges();
    }
    public void BulkSaveChanges()
    {
        _unitOfWork.BulkSaveChanges();
    }
    public void BulkDelete(IEnumerable<T> dta)
    {
        _objectSet.BulkDelete(dta);
    }
    /// <summary>
    /// The ref parameter lets the caller's query variable receive the composed query. The predicate
    /// goes first, then one Include per expression in array order.
    /// </summary>
    public void PrepareDatasetFunctions(ref IQueryable<T> dataSet, Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>>[] includeExpressions = null)
    {
        if (predicate != null)
        {
            dataSet = dataSet.Where(predicate);//apply criteria
        }

        if (includeExpressions != null && includeExpressions.Length > 0)//check if we need to eager load data
        {
            foreach (Expression<Func<T, object>> exp in includeExpressions)//apply the includes
            {
                dataSet = dataSet.Include(exp);
            }
        }
    }
}
