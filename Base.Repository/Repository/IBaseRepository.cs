using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Base.Repository.Repository
{
    /// <summary>
    /// Interface IBaseRepository
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    public interface IBaseRepository<T, TKey> where T : class
    {
        /// <summary>
        /// Gets all by predicate with tracking.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <param name="includeExpressions">The include expressions.</param>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        IQueryable<T> GetAll(Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>>[] includeExpressions = null);
        /// <summary>
        /// The untracked counterpart of GetAll, matching GetNoEntity. Both arguments are optional.
        /// </summary>
        IQueryable<T> GetAllNoEntity(Expression<Func<T, bool>> predicate = null, Expression<Func<T, object>>[] includeExpressions = null);

        /// <summary>
        /// Gets all with tracking.
        /// </summary>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        IQueryable<T> Get();

        /// <summary>
        /// Gets all without tracking.
        /// </summary>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        IQueryable<T> GetNoEntity();

        /// <summary>
        /// Gets the with tracking.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <param name="includeExpressions">The include expressions.</param>
        /// <returns>T.</returns>
        T Get(Expression<Func<T, bool>> predicate, Expression<Func<T, object>>[] includeExpressions = null);
    }

    public interface IDataRepository<T, TKey> where T : class
    {
        /// <summary>
        /// The two column name arguments name the columns that supply the keys and the values of
        /// the returned dictionary, for the keys given in items.
        /// </summary>
        Dictionary<string,string> GetConfigurationValuebyListKeyName(List<string> items, string KeyColumnName , string ValueColumnName);
    }
}
