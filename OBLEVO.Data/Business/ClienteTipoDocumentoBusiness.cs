/*
 * Manages ClienteTipoDocumento rows, which tie a document type to a client's sector together with
 * its descriptors. A repository from RepositoryFactory handles the reads and writes, and deletion
 * first clears the dependent ClienteTipoDocumentoDescritor rows through
 * ClienteTipoDocumentoDescritorBusiness. Several methods build lists of sectors, document types,
 * clients and maintainers by delegating to their own business classes. One method projects a
 * sector's selections into TipoDocumento objects.
 */
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class ClienteTipoDocumentoBusiness
    {
        IRepository<ClienteTipoDocumento> repositorio;
        public ClienteTipoDocumentoBusiness()
        {
            this.repositorio = RepositoryFactory<ClienteTipoDocumento>.Criar();
        }

        public IEnumerable<ClienteTipoDocumento> ObterTodos()
        {
            return repositorio.GetAll();
        }

        public ClienteTipoDocumento ObterUm(int id)
        {
            // Returns null when no row has the id; SingleOrDefault throws if more than one does.
            return repositorio.Query(p => p.IdClienteTipoDocumento == id).SingleOrDefault();
        }

        public void Excluir(ClienteTipoDocumento entity)
        {
            // The descriptor cleanup runs only when the entity passed in has its
            // ClienteTipoDocumentoDescritor collection loaded and non-empty. Otherwise the row is
            // deleted directly.
            if (entity.ClienteTipoDocumentoDescritor != null && entity.ClienteTipoDocumentoDescritor.Count > 0)
            {
                var instanciaClienteTipoDocumentoDescritor = new ClienteTipoDocumentoDescritorBusiness();
                // Descriptor rows are fetched again by this record's id and removed one at a time
                // before the parent is deleted.
                var listaClienteTipoDocumentoDescritor = instanciaClienteTipoDocumentoDescritor.ObtemTodosDescritoresDoCliente(entity.IdClienteTipoDocumento);
                foreach (var item in listaClienteTipoDocumentoDescritor)
                {
                    instanciaClienteTipoDocumentoDescritor.Excluir(item);
                }
                // The entity is reloaded after its descriptors are gone, so the instance that gets
                // deleted is a fresh one rather than the caller's copy.
                entity = this.ObterUmComDescritores(entity.IdClienteTipoDocumento);
                repositorio.Delete(entity);
            } else
            {
                repositorio.Delete(entity);
            }
       }

        public void Salvar(ClienteTipoDocumento entity)
        {
            repositorio.Save(entity);
        }

        public ClienteTipoDocumento ObterUmComIncludes(int id)
        {
            return repositorio.Query(p => p.IdClienteTipoDocumento == id, "Setor", "TipoDocumento", "ClienteTipoDocumentoDescritor").SingleOrDefault();
        }

        public ClienteTipoDocumento ObterUmComDescritores(int id)
        {
            return repositorio.Query(p => p.IdClienteTipoDocumento == id, "ClienteTipoDocumentoDescritor").SingleOrDefault();
        }

        public List<ClienteTipoDocumento> ObtemTodosComInclude()
        {
            // Loads each row's sector with its client, the document type, and the descriptors with
            // their Descritor.
            var lista = repositorio.GetAll("Setor", "Setor.Cliente", "TipoDocumento", "ClienteTipoDocumentoDescritor", "ClienteTipoDocumentoDescritor.Descritor");
            return lista.ToList();
        }

        public List<Cliente> ObtemTodosClientes()
        {
            var instanciaClienteBusiness = new ClienteBusiness();
            var lista = instanciaClienteBusiness.ObterTodos();
            return lista.ToList();
        }

        public List<Mantenedora> ObtemTodasMantenedoras()
        {
            var instanciaMantenedoraBusiness = new MantenedoraBusiness();
            var lista = instanciaMantenedoraBusiness.ObterTodos();
            return lista.ToList();
        }

        public List<Setor> ObtemTodosSetores()
        {
            var instanciaSetorBusiness = new SetorBusiness();
            var lista = instanciaSetorBusiness.ObterTodos();
            return lista.ToList();
        }

        public List<TipoDocumento> ObtemTodosTiposDocumentos()
        {
            var instanciaTipoDocumentoBusiness = new TipoDocumentoBusiness();
            var lista = instanciaTipoDocumentoBusiness.ObterTodos();
            return lista.ToList();
        }

        public List<Setor> CarregaSetores(int idCliente)
        {
            var instanciaSetorBusiness = new SetorBusiness();
            // Delegates to SetorBusiness and returns its list unchanged.
            var lista = instanciaSetorBusiness.CarregaSetoresDoCliente(idCliente);
            return lista;
        }

        public List<TipoDocumento> CarregaTipoDocumentoDoSetor(int idSetor)
        {
            //As linhas abaixo destinam-se a fazer a aplicação trazer apenas os Tipos de Documentos Selecionados pelo Cliente
            var clienteTiposDocumento = repositorio.Query(li => li.IdSetor == idSetor, "TipoDocumento");
            // Each result's IdTipoDocumento holds the IdClienteTipoDocumento, not the document
            // type's own key. For example, a link row 7 that points to type 3 yields an item with
            // IdTipoDocumento 7.
            var tiposDocumento = (from li in clienteTiposDocumento
                                select new TipoDocumento
                                {
                                    NomeTipoDocumento = li.TipoDocumento.NomeTipoDocumento,
                                    IdTipoDocumento = li.IdClienteTipoDocumento
                                });
            return tiposDocumento.ToList<TipoDocumento>();

        }

        public List<ClienteTipoDocumento> ObtemTodosComIncludeDoCliente(int IdCliente)
        {
            // Filters through the sector's IdCliente and eagerly loads the same graph as
            // ObtemTodosComInclude, plus the client's Mantenedora.
            return repositorio.Query(p => p.Setor.IdCliente == IdCliente, "Setor", "Setor.Cliente", "Setor.Cliente.Mantenedora", "TipoDocumento", "ClienteTipoDocumentoDescritor", "ClienteTipoDocumentoDescritor.Descritor" ).ToList();
        }
    }
}
