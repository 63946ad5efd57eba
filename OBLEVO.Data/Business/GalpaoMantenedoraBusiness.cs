/*
 * Manages the links between a Galpao and a Mantenedora through a generic repository. Reads can
 * load both sides by include. The lists of warehouses and Mantenedoras come from their own
 * business classes, each with its own repository. Before saving a link, callers can check that the
 * same pair is not already linked, leaving out the link being edited.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class GalpaoMantenedoraBusiness
    {
        IRepository<GalpaoMantenedora> repositorio;

        public GalpaoMantenedoraBusiness()
        {
            repositorio = RepositoryFactory<GalpaoMantenedora>.Criar();
        }

        public IEnumerable<GalpaoMantenedora> ObterTodos()
        {
            return repositorio.GetAll();
        }

        public GalpaoMantenedora ObterUm(int id)
        {

            // Null when no link has this id; SingleOrDefault throws if more than one row matches.
            return repositorio.Query(p => p.IdGalpaoMantenedora == id).SingleOrDefault();
        }

        public void Excluir(GalpaoMantenedora entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(GalpaoMantenedora entity)
        {
            repositorio.Save(entity);
        }

        public GalpaoMantenedora ObterUmComIncludes(int id)
        {
            // Both navigation properties are loaded in one query, each named as a string.
            string[] includesQueries = { "Galpao","Mantenedora" };
            return repositorio.Query(p => p.IdGalpaoMantenedora == id, includesQueries).SingleOrDefault();
        }

        public List<GalpaoMantenedora> ObtemTodosComInclude()
        {
            string[] includesQueries = { "Galpao", "Mantenedora" };
            var lista = repositorio.GetAll(includesQueries);
            return lista.ToList<GalpaoMantenedora>();
        }

        public List<Galpao> ObtemTodosGalpoes()
        {
            GalpaoBusiness galpaoBusiness = new GalpaoBusiness();
            // The list comes back sorted by NomeGalpao, as GalpaoBusiness.ObterTodos orders it.
            var lista = galpaoBusiness.ObterTodos();
            return lista.ToList<Galpao>();
        }

        public List<Mantenedora> ObtemTodasMantenedoras()
        {
            MantenedoraBusiness mantenedoraBusiness = new MantenedoraBusiness();
            var lista = mantenedoraBusiness.ObterTodos();
            return lista.ToList<Mantenedora>();
        }

        /// <summary>
        /// True when the same warehouse and Mantenedora pair is already linked, other than the link
        /// idGalpaoMantenedora being edited; check it before saving to keep pairs unique.
        /// </summary>
        public bool VerificaSeExisteRegistroDuplicado(int idGalpao, int idMantenedora, int idGalpaoMantenedora = 0)
        {
            // With the default 0, only a link whose id is 0 is left out. With idGalpaoMantenedora
            // 5, link 5 itself never counts as its own duplicate.
            var lista = repositorio.Query(p => p.IdGalpao == idGalpao && p.IdMantenedora == idMantenedora && p.IdGalpaoMantenedora != idGalpaoMantenedora).ToList();

            return lista.Any();
            
        }
    }
}
