/*
 * Reads and writes service order items through one repository that the constructor gets from
 * RepositoryFactory and every method shares. Lookups by item id use SingleOrDefault, so they
 * return null when nothing matches and throw if more than one row matches. ObtemTodosDocumentos
 * and ObtemTodasOrdensServicos create a new DocumentoBusiness or OrdemServicoBusiness on each call
 * and copy what it returns into a list.
 */
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class ItemOrdemServicoBusiness
    {
        #region atributos
        private IRepository<ItemOrdemServico> repositorio;
        #endregion

        //Construtor
        #region construtor
        public ItemOrdemServicoBusiness()
        {
            repositorio = RepositoryFactory<ItemOrdemServico>.Criar();
        }
        #endregion
        //Metodos Básicos de acesso ao banco de dados
        #region metodos

        //obtem todas os ItemOrdemServicos da base
        public IEnumerable<ItemOrdemServico> ObterTodos()
        {
            return repositorio.GetAll();
        }

        //pesquisa por um itemOrdemServico específico
        public ItemOrdemServico ObterUm(int id)
        {
            return repositorio.Query(p => p.IdItemOrdemServico == id).SingleOrDefault();
        }

        //pesquisa por um itemOrdemServico específico
        public ItemOrdemServico ObterItemComDocumento(int id, int idDocumento)
        {
            // Null unless the item holds that document.
            return repositorio.Query(p => p.IdItemOrdemServico == id && p.IdDocumento == idDocumento).SingleOrDefault();
        }

        //exclui uma itemOrdemServico
        public void Excluir(ItemOrdemServico entity)
        {
            repositorio.Delete(entity);
        }

        //salva uma itemOrdemServico, atualiza se o id != 0
        public void Salvar(ItemOrdemServico entity)
        {
            repositorio.Save(entity);
        }

        //obtem um itemOrdemServico com include
        public ItemOrdemServico ObterUmComIncludes(int id)
        {
            // Same lookup as ObterUm, but it also passes the names Documento and OrdemServico to
            // the repository query.
            return repositorio.Query(p => p.IdItemOrdemServico == id, "Documento", "OrdemServico").SingleOrDefault();
        }

        //obtem todos os itemOrdemServico com include
        public List<ItemOrdemServico> ObtemTodosComInclude(int id)
        {
            // Here id is an order id, not an item id: the result is every item whose
            // IdOrdemServico equals it, or an empty list when the order has no items.
            var itensOs = repositorio.GetAll("Documento", "OrdemServico").Where(p => p.IdOrdemServico == id);
            return itensOs.ToList();
        }
        #endregion

        public List<Documento> ObtemTodosDocumentos()
        {
            DocumentoBusiness docBusiness = new DocumentoBusiness();
            var docs = docBusiness.ObterTodos();
            return docs.ToList();
        }

        public List<OrdemServico> ObtemTodasOrdensServicos()
        {
            OrdemServicoBusiness osBusiness = new OrdemServicoBusiness();
            // Lists whatever OrdemServicoBusiness.ObterTodosEspecificosComIncludes yields, copied
            // into a list with ToList.
            var ordens = osBusiness.ObterTodosEspecificosComIncludes();
            return ordens.ToList();
        }

        public IEnumerable<ItemOrdemServico> ObtemTodosItemDaOS(int idOrdemServico)
        {
           // Unlike ObtemTodosComInclude, this passes no include names and returns the query
           // result as is, without ToList.
           return repositorio.Query(d => d.IdOrdemServico == idOrdemServico);
        }

        public IEnumerable<ItemOrdemServico> ObtemTodosItemDaOSDocumento(int idDocumento)
        {
           // Filters by document rather than by order, so the items returned can belong to
           // different orders.
           return repositorio.Query(d => d.IdDocumento == idDocumento);
        }
    }
}
