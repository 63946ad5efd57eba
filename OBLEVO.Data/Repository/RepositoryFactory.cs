/*
 * Builds generic repositories for entity type T over DataContext. Each call returns a new
 * ApplicationRepository, and the static Criar skips creating the factory.
 */
using OBLEVO.Repository.Implementation;
using OBLEVO.Repository.Interfaces;

namespace OBLEVO.Data.Repository
{
    public class RepositoryFactory<T> : IRepositoryFactory<T> where T : class
    {
        public IRepository<T> CriarRepositorio()
        {
            return new ApplicationRepository<T, DataContext.DataContext>();
        }

        public static IRepository<T> Criar()
        {
            RepositoryFactory<T> factory = new RepositoryFactory<T>();
            return factory.CriarRepositorio();
        }

    }
}
