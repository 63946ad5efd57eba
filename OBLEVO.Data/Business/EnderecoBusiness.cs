/*
 * Reads, saves and deletes Endereco records, passing each call straight to a repository that
 * RepositoryFactory creates in the constructor; GalpaoBusiness uses it for warehouse addresses.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class EnderecoBusiness
    {
        IRepository<Endereco> repositorio;



        public EnderecoBusiness()
        {
            repositorio = RepositoryFactory<Endereco>.Criar();

           
        }

        public IEnumerable<Endereco> ObterTodos()
        {
            return repositorio.GetAll();
        }

        public Endereco ObterUm(int id)
        {
            // Null when no address has this id; SingleOrDefault throws if several rows match.
            return repositorio.Query(p => p.IdEndereco == id).SingleOrDefault();
        }

        public void Excluir(Endereco entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(Endereco entity)
        {
            repositorio.Save(entity);
        }
    }
}
