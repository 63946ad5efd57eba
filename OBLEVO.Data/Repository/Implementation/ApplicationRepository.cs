using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using OBLEVO.Repository.Interfaces;

namespace OBLEVO.Repository.Implementation
{
    /// <summary>
    /// EF6 repository over its own context. Queries run in the database with the given filter and
    /// includes and are returned as in-memory lists that the context does not track, so rows
    /// changed or removed elsewhere never go stale here.
    /// </summary>
    public class ApplicationRepository<T, TContext> : IRepository<T>
        where T : class
        where TContext : DbContext, new()
    {
        /// <summary>
        /// One context per repository, kept for its whole lifetime; Save and Delete track entities
        /// in it.
        /// </summary>
        private readonly TContext context = new TContext();

        private IQueryable<T> Set(string[] includes)
        {
            IQueryable<T> query = context.Set<T>().AsNoTracking();
            foreach (var include in includes)
                query = query.Include(include);
            return query;
        }

        public IQueryable<T> GetAll(params string[] includes)
        {
            // ToList runs the query now; AsQueryable only wraps the list, so later LINQ runs in
            // memory.
            return Set(includes).ToList().AsQueryable();
        }

        public IQueryable<T> Query(Expression<Func<T, bool>> filter, params string[] includes)
        {
            return Set(includes).Where(filter).ToList().AsQueryable();
        }

        private object[] KeyValues(T entity)
        {
            var objectContext = ((IObjectContextAdapter)context).ObjectContext;
            var entitySet = objectContext.CreateObjectSet<T>().EntitySet;
            return entitySet.ElementType.KeyMembers
                .Select(k => typeof(T).GetProperty(k.Name).GetValue(entity))
                .ToArray();
        }

        private T Stored(T entity)
        {
            var keys = KeyValues(entity);
            // A null or 0 key means not yet inserted: Id 0 goes straight to Add, Id 7 is looked
            // up.
            if (keys.Any(k => k == null || k.Equals(0)))
                return null;
            // Find checks entities this context already tracks before querying the database.
            return context.Set<T>().Find(keys);
        }

        public void Save(T entity)
        {
            var stored = Stored(entity);
            if (stored == null)
                context.Set<T>().Add(entity);
            else if (!ReferenceEquals(stored, entity))
                context.Entry(stored).CurrentValues.SetValues(entity);
            context.SaveChanges();
        }

        public void Delete(T entity)
        {
            var stored = Stored(entity);
            // Deleting an entity that is not stored does nothing.
            if (stored == null)
                return;
            context.Set<T>().Remove(stored);
            context.SaveChanges();
        }
    }
}
