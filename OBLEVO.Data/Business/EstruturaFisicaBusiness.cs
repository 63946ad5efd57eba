/*
 * Reads and writes EstruturaFisica records, each of which belongs to a Galpao, through a generic
 * repository. Lists come sorted by NomeEstrutura, optionally with the Galpao loaded by include. A
 * name check that ignores case and surrounding spaces lets callers refuse duplicate names before
 * saving. A per-warehouse query returns light copies that hold only the id and the name.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class EstruturaFisicaBusiness
    {
        IRepository<EstruturaFisica> repositorio;

        public EstruturaFisicaBusiness()
        {
            repositorio = RepositoryFactory<EstruturaFisica>.Criar();
        }

        public IEnumerable<EstruturaFisica> ObterTodos()
        {
           
             return repositorio.GetAll().OrderBy(p => p.NomeEstrutura);
        }
      
        public EstruturaFisica ObterUm(int id)
        {
            return repositorio.Query(p => p.IdEstruturaFisica == id).SingleOrDefault();
        }

        public void Excluir(EstruturaFisica entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(EstruturaFisica entity)
        {
            repositorio.Save(entity);
        }

        public EstruturaFisica ObterUmComIncludes(int id)
        {
            string[] includesQueries = { "Galpao" };
            return repositorio.Query(p => p.IdEstruturaFisica == id, includesQueries).SingleOrDefault();
        }

        public List<EstruturaFisica> ObtemTodosComInclude()
        {
            string[] includesQueries = { "Galpao"};
            var lista = repositorio.GetAll(includesQueries).OrderBy(p => p.NomeEstrutura);
            return lista.ToList<EstruturaFisica>();
        }

        public List<Galpao> ObtemTodosGalpoes()
        {
            GalpaoBusiness galpaoBusiness = new GalpaoBusiness();
            var lista = galpaoBusiness.ObterTodos();
            return lista.ToList<Galpao>();
        }

        internal EstruturaFisica ObtemPrimeiro()
        {
            // No ordering is applied, so the result is whichever record the repository yields
            // first; it is null when there are no records.
            return repositorio.GetAll().FirstOrDefault(); 
        }

        public bool ExisteRegistroMesmoNome(string nome, int? id = null)
        {
            // With an id, that record is left out, so an edit that keeps its own name is not
            // reported as a duplicate.
            if (id != null && id.HasValue)
            {
                // Both sides are trimmed and upper-cased, so " Sala 1" matches "SALA 1 ".
                return repositorio.Query(p => p.NomeEstrutura.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdEstruturaFisica != id).Any();
            }
            else
            {
                return repositorio.Query(p => p.NomeEstrutura.Trim().ToUpper() == nome.Trim().ToUpper()).Any();
            }
        }

        public List<EstruturaFisica> ObterDeUmGalpao(int idGalpao)
        {
            // Only IdEstruturaFisica and NomeEstrutura are filled; other properties, including
            // Galpao, keep their defaults.
            var linhas = (repositorio.Query(li => li.IdGalpao == idGalpao).OrderBy(p => p.NomeEstrutura)).
                Select(li => new EstruturaFisica { IdEstruturaFisica = li.IdEstruturaFisica, NomeEstrutura = li.NomeEstrutura });

            return linhas.ToList<EstruturaFisica>();
        }
    }
}
