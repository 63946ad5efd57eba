/*
 * Lists, finds, saves and deletes ASP.NET Identity roles (IdentityRole) through the same generic
 * repository used for the application's own entities.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class GrupoBusiness
    {
        IRepository<IdentityRole> repositorio;

        public GrupoBusiness()
        {
            repositorio = RepositoryFactory<IdentityRole>.Criar();
        }

        public IEnumerable<IdentityRole> ObterTodos()
        {
            return repositorio.GetAll();
        }

        public IdentityRole ObterUm(string id)
        {
            // Role ids are strings here; the result is null when no role has this id.
            return repositorio.Query(p => p.Id == id).SingleOrDefault();
        }

        public void Excluir(IdentityRole entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(IdentityRole entity)
        {
            repositorio.Save(entity);
        }
    }
}
