using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Base.Repository.Context
{
    /// <summary>
    /// Interface IMainDBContext
    /// </summary>
    public interface IMainDBContext
    {
        /// <summary>
        /// Gets the specified object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        IQueryable<T> Get<T>() where T : class;

        /// <summary>
        /// Gets the without tracking.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        IQueryable<T> GetNoEntity<T>() where T : class;

        /// <summary>
        /// Refreshes the specified entity.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity">The entity.</param>
        void Refresh<T>(T entity) where T : class;
    }
}
