using System;
using System.Linq;
using System.Linq.Expressions;

namespace OBLEVO.Repository.Interfaces
{
    /// <summary>
    /// Reads and writes one entity type. Reads come back materialized, so callers may go on
    /// filtering or projecting in memory.
    /// </summary>
    public interface IRepository<T> where T : class
    {
        IQueryable<T> GetAll(params string[] includes);

        IQueryable<T> Query(Expression<Func<T, bool>> filter, params string[] includes);

        /// <summary>Inserts a new entity (its generated key is set afterwards) or updates a stored one.</summary>
        void Save(T entity);

        void Delete(T entity);
    }

    public interface IRepositoryFactory<T> where T : class
    {
        IRepository<T> CriarRepositorio();
    }
}
