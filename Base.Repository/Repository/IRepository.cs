namespace Base.Repository.Repository
{
    /// <summary>
    /// Interface IRepository
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <seealso cref="IBaseRepository{T, TKey}" />
    public interface IRepository<T, TKey> : IBaseRepository<T, TKey> where T : class
    {
        /// <summary>
        /// Adds the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        void Add(T entity);

        /// <summary>
        /// Attaches the specified entity to the context
        /// </summary>
        /// <param name="entity">The entity.</param>
        void Attach(T entity);

        /// <summary>
        /// Deletes the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        void Delete(T entity);

        /// <summary>
        /// Saves the changes.
        /// </summary>
        void SaveChanges();
        /// <summary>
        /// The bulk counterpart of SaveChanges. Callers choose which of the two to use.
        /// </summary>
        void BulkSaveChanges();
        /// <summary>
        /// Takes the entity type of this repository, unlike the generic Refresh on IMainDBContext.
        /// </summary>
        void Refresh(T entity);
    }
}
