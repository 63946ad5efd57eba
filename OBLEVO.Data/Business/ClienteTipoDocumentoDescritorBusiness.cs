using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    /// <summary>
    /// Data access for ClienteTipoDocumentoDescritor, the descriptors of a client document type,
    /// in their Ordem.
    /// </summary>
    public class ClienteTipoDocumentoDescritorBusiness
    {
        IRepository<ClienteTipoDocumentoDescritor> repositorio;
        public ClienteTipoDocumentoDescritorBusiness()
        {
            this.repositorio = RepositoryFactory<ClienteTipoDocumentoDescritor>.Criar();
        }

        public IEnumerable<ClienteTipoDocumentoDescritor> ObtemTodosDescritoresDoCliente(int idClienteTipoDocumento)
        {
            // No ordering and no includes; ClienteTipoDocumentoBusiness.Excluir uses this to find
            // every descriptor row to delete.
            return repositorio.Query(p => p.IdClienteTipoDocumento == idClienteTipoDocumento);
        }

        public void Excluir(ClienteTipoDocumentoDescritor entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(ClienteTipoDocumentoDescritor entity)
        {
            repositorio.Save(entity);
        }

        /// <summary>
        /// Queries the caller's context, with the Descritor loaded, so the rows belong to that
        /// context.
        /// </summary>
        public IEnumerable<ClienteTipoDocumentoDescritor> ObtemTodosComInclude(int idClienteTipoDocumento, DataContext.DataContext context)
        {
            return context.ClienteTipoDocumentoDescritor.Include("Descritor")
                .Where(p => p.IdClienteTipoDocumento == idClienteTipoDocumento)
                .OrderBy(p => p.Ordem)
                .ToList();
        }

        public IEnumerable<Descritor> ObtemTodosDescritoresDoTipoDocumento(int idClienteTipoDocumento)
        {
            // A descriptor linked twice to the same type appears twice, in Ordem, since no
            // distinct is applied.
            return repositorio.Query(p => p.IdClienteTipoDocumento == idClienteTipoDocumento, "Descritor")
                .OrderBy(p => p.Ordem)
                .Select(p => p.Descritor)
                .ToList();
        }
    }
}
