/*
 * Reads and writes Atividade records through a repository that the constructor gets from
 * RepositoryFactory. Some variants eagerly load the requesting and receiving users, and a helper
 * lists all users through UsuarioBusiness.
 */
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class AtividadeBusiness
    {
        IRepository<Atividade> repositorio;

        public AtividadeBusiness()
        {
            this.repositorio = RepositoryFactory<Atividade>.Criar();
        }

        public IEnumerable<Atividade> ObterTodos()
        {
            return repositorio.GetAll();
        }

        /// <summary>
        /// SingleOrDefault returns null when no row has the id and throws if more than one does.
        /// </summary>
        public Atividade ObterUm(int id)
        {
            return repositorio.Query(p => p.IdAtividade == id).SingleOrDefault();
        }

        public Atividade ObterUmComIncludes(int id)
        {
            return repositorio.Query(p => p.IdAtividade == id, "DestinatarioUser", "SolicitanteUser").SingleOrDefault();
        }

        public void Excluir(Atividade entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(Atividade entity)
        {
            repositorio.Save(entity);
        }

        /// <summary>
        /// Eagerly loads DestinatarioUser and SolicitanteUser and turns the result into a list.
        /// </summary>
        public List<Atividade> ObtemTodosComInclude()
        {
            var lista = repositorio.GetAll("DestinatarioUser", "SolicitanteUser");
            return lista.ToList();
        }

        /// <summary>
        /// A new UsuarioBusiness is built on each call.
        /// </summary>
        public List<Usuario> ObtemTodosUsuarios()
        {
            var instanciaUsuarioBusiness = new UsuarioBusiness();
            var lista = instanciaUsuarioBusiness.ObterTodos();
            return lista.ToList();
        }
    }
}
