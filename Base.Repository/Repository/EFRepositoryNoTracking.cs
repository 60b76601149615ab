/*
 * A read-only counterpart of the tracked repository. It exposes the same query methods over the
 * unit of work's context sets, with AsNoTracking applied to each before filtering. It holds no
 * DbSet and has no write methods, so entities it returns are not watched by the change tracker.
 */
using Base.Repository.UnitOfWorks;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;
using Base.Repository.Model;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Base.Repository.Repository;
public class EFRepositoryNoTracking<T, TKey> : IBaseRepository<T, TKey> where T : class
{
    protected readonly IUnitOfWork _unitOfWork;

    public EFRepositoryNoTracking(IUnitOfWork unitOfWork)
    {
        _unitOfWork = unitOfWork;
    }
    /// <summary>
    /// Returned entities are detached. Edits to them are not saved by SaveChanges unless they are
    /// attached or updated through a tracking repository.
    /// </summary>
    public virtual IQueryable<T> GetAll(Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>>[] includeExpressions = null)
    {
        IQueryable<T> dataSet = _unitOfWork.Context.Get<T>().AsNoTracking();

        PrepareDatasetFunctions(ref dataSet, predicate, includeExpressions);

        return dataSet.AsQueryable();
    }
    public virtual IQueryable<T> GetAllNoEntity(Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>>[] includeExpressions = null)
    {
        IQueryable<T> dataSet = _unitOfWork.Context.GetNoEntity<T>().AsNoTracking();

        PrepareDatasetFunctions(ref dataSet, predicate, includeExpressions);

        return dataSet.AsQueryable();
    }
    /// <summary>
    /// Gives the first untracked match, or null when no row satisfies the predicate.
    /// </summary>
    public virtual T Get(Expression<Func<T, bool>> predicate, Expression<Func<T, object>>[] includeExpressions = null)
    {
        IQueryable<T> dataSet = _unitOfWork.Context.Get<T>().AsNoTracking();
        PrepareDatasetFunctions(ref dataSet, predicate, includeExpressions);
        return dataSet.FirstOrDefault(predicate);
    }
    public virtual IQueryable<T> Get()
    {
        return _unitOfWork.Context.Get<T>().AsNoTracking().AsQueryable();
    }
    public virtual IQueryable<T> GetWithoutShared()
    {
        return _unitOfWork.Context.GetWithoutShared<T>().AsNoTracking().AsQueryable();
    }
    public virtual IQueryable<T> GetNoEntity()
    {
        return _unitOfWork.Context.GetNoEntity<T>().AsNoTracking().AsQueryable();
    }
    /// <summary>
    /// Composes the same way as in EFRepository: a Where for the predicate, then an Include for
    /// each expression in order.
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
