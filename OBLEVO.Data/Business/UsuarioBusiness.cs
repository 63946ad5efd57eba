/*
 * Reads and writes users through a repository from the factory. It can list all users ordered by
 * name, load one by its string id with either the Cliente or the UsuarioSetor navigation included,
 * or find one by exact user name. Users can be deleted, saved without any check, or tested for a
 * clashing name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using OBLEVO.Data.DataContext;

namespace OBLEVO.Data.Business
{
    public class UsuarioBusiness
    {
        private readonly IRepository<Usuario> repositorio;

        public UsuarioBusiness()
        {
            repositorio = RepositoryFactory<Usuario>.Criar();
        }

        public IEnumerable<Usuario> ObterTodos()
        {
            return repositorio.GetAll().OrderBy(p => p.Nome);
        }

        public Usuario GetSingle(string id)
        {
            // The string array names the navigation to load with the user; the result is null if
            // no id matches, and an exception is thrown if several do.
            return repositorio.Query(p => p.Id == id, new[] { "Cliente" }).SingleOrDefault();            
        }

        public Usuario ObterUmComIncludes(string id)
        {
            return repositorio.Query(p => p.Id == id, new[] { "UsuarioSetor" }).SingleOrDefault();
        }

        public void Excluir(Usuario entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(Usuario entity)
        {
            repositorio.Save(entity);
        }

        public Usuario ObterUsuarioPeloNome(string userName)
        {
            // UserName is compared as given, with no trimming or case folding, unlike the name
            // check below.
            return repositorio.Query(p => p.UserName == userName).SingleOrDefault();
        }

        public bool ExisteRegistroMesmoNome(string nome, string id = null)
        {
            // Passing the user's own id keeps an unchanged name from counting as a duplicate; "
            // ana " matches a stored "ANA".
            if (id != null)
                return repositorio.Query(p => p.Nome.Trim().ToUpper() == nome.Trim().ToUpper() && p.Id != id).Any();
            return repositorio.Query(p => p.Nome.Trim().ToUpper() == nome.Trim().ToUpper()).Any();
        }

    }
}
