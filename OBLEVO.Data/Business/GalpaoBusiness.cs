/*
 * Manages Galpao (warehouse) records and the Endereco each one may own, keeping the two in step.
 * When an existing warehouse is saved, its address is saved first through EnderecoBusiness; when a
 * warehouse is deleted, its address is removed afterwards. Lists are sorted by NomeGalpao. Other
 * methods find a client's warehouse by following the client's Mantenedora to its GalpaoMantenedora
 * links, and check names for duplicates while ignoring case and surrounding spaces.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class GalpaoBusiness
    {
        IRepository<Galpao> repositorio;

        public GalpaoBusiness()
        {
            repositorio = RepositoryFactory<Galpao>.Criar();
        }

        public IEnumerable<Galpao> ObterTodos()
        {
           
                return repositorio.GetAll().OrderBy(p => p.NomeGalpao);
            
        }

        public Galpao ObterUm(int id)
        {
            return repositorio.Query(p => p.IdGalpao == id).SingleOrDefault();
        }

        public void Excluir(Galpao entity)
        {


            // A warehouse with no address loaded is deleted on its own.
            if (entity.Endereco != null)
            {
                EnderecoBusiness enderecoBusiness = new EnderecoBusiness();

                // The address is reloaded by its id through EnderecoBusiness and deleted after the
                // warehouse row.
                var endereco = enderecoBusiness.ObterUm(entity.Endereco.IdEndereco);

                repositorio.Delete(entity);

                enderecoBusiness.Excluir(endereco);
            }
            else
            {
                repositorio.Delete(entity);
            }
        }

        public void Salvar(Galpao entity)
        {
            // Only an existing warehouse (id not 0) has its address saved separately; a new one
            // goes through the single Save below.
            if (entity.IdGalpao != 0)
            {
                if (entity.Endereco != null)
                {
                    EnderecoBusiness enderecoBusiness = new EnderecoBusiness();
                    enderecoBusiness.Salvar(entity.Endereco);
                }
            }
            
            repositorio.Save(entity);
        }

        public Galpao ObterUmComIncludes(int id)
        {
            string[] includesQueries = { "Endereco" };
            return repositorio.Query(p => p.IdGalpao == id, includesQueries).SingleOrDefault();
        }

        public List<Galpao> ObtemTodosComInclude()
        {
            string[] includesQueries = { "Endereco" };
            var lista = repositorio.GetAll(includesQueries).OrderBy(p => p.NomeGalpao);
            return lista.ToList<Galpao>();
        }

        internal int ObtemGalpaoDoCliente(int idCliente)
        {
            Cliente cliente = new ClienteBusiness().ObterUmComIncludes(idCliente);

            // Every link is loaded with its includes and then filtered in memory. Among the links
            // for the client's Mantenedora, the lowest IdGalpao wins: links to warehouses 7 and 3
            // give 3.
            GalpaoMantenedora galpaoMantenedora = new GalpaoMantenedoraBusiness().ObtemTodosComInclude().Where(x => x.IdMantenedora == cliente.IdMantenedora)
                .OrderBy(y => y.IdGalpao).
                FirstOrDefault();

            // If the client's Mantenedora has no warehouse link, galpaoMantenedora is null and
            // this line throws NullReferenceException.
            return galpaoMantenedora.IdGalpao;
        }

        public bool ExisteRegistroMesmoNome(string nome, int? id = null)
        {
            // With an id, that warehouse is excluded so it is not counted against itself; both
            // names are trimmed and upper-cased before they are compared.
            if (id != null && id.HasValue)
            {
                return repositorio.Query(p => p.NomeGalpao.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdGalpao != id).Any();
            }
            else
            {
                return repositorio.Query(p => p.NomeGalpao.Trim().ToUpper() == nome.Trim().ToUpper()).Any();
            }
        }
    }
}
