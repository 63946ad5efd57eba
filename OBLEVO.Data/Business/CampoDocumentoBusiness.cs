/*
 * Reads and writes CampoDocumento rows, the fields that belong to a document. Single-record
 * operations go through a repository from RepositoryFactory, while the per-document lists query a
 * DataContext created with each instance. One lookup instead takes the caller's context, so the
 * entity it returns is tracked there. Lists of descriptors and documents come from their own
 * business classes.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class CampoDocumentoBusiness
    {
        IRepository<CampoDocumento> repositorio;
        /// <summary>
        /// Created with each instance and used by the document-scoped list queries.
        /// </summary>
        DataContext.DataContext db = new DataContext.DataContext();
        public CampoDocumentoBusiness()
        {
            this.repositorio = RepositoryFactory<CampoDocumento>.Criar();
        }

        public IEnumerable<CampoDocumento> ObterTodos()
        {
            return repositorio.GetAll();
        }

        public CampoDocumento ObterUm(int id)
        {
            return repositorio.Query(p => p.IdCampoDocumento == id).SingleOrDefault();
        }

        public void Excluir(CampoDocumento entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(CampoDocumento entity)
        {
            repositorio.Save(entity);
        }

        public CampoDocumento ObterUmComIncludes(int id)
        {
            return repositorio.Query(p => p.IdCampoDocumento == id, "Descritor", "Documento").SingleOrDefault();
        }

        public List<CampoDocumento> ObtemTodosComInclude(int idDocumento)
        {
            // Filters by document only; no navigation property is eagerly loaded here.
            var lista = from campoDocumento in db.CampoDocumento
                        where campoDocumento.IdDocumento == idDocumento
                        select campoDocumento;

            return lista.ToList();
        }

        public List<CampoDocumento> ObtemTodosComIncludeDoDescritor(int idDocumento)
        {
            // Uses the same filter as above, but also loads each field's Descritor.
            var lista = from c in db.CampoDocumento.Include("Descritor")
                        where c.IdDocumento == idDocumento
                        select c;
            return lista.ToList();
        }

        public CampoDocumento ObtemUmComIncludeDoDescritor(int idDocumento, int idDescritor, DataContext.DataContext context)
        {
            // Queries the context passed in rather than this instance's db. FirstOrDefault returns
            // null when the document has no field for that descriptor, and it does not fail on
            // duplicates.
            var lista = from c in context.CampoDocumento.Include("Descritor")
                        where c.IdDocumento == idDocumento && c.IdDescritor == idDescritor
                        select c;
            return lista.FirstOrDefault();
        }

        public CampoDocumento ObterUmComIncludes(int idDocumento, int idDescritor)
        {
            // Unlike the lookup above, SingleOrDefault throws if the document has more than one
            // field for the same descriptor.
            return repositorio.Query(p => p.IdDocumento == idDocumento && p.IdDescritor == idDescritor, "Descritor").SingleOrDefault();
        }

        public List<CampoDocumento> ObtemTodosCamposDoDocumento(int idDocumento)
        {
            // No includes here; a document without fields gives an empty list.
            var lista = repositorio.Query(p => p.IdDocumento == idDocumento);
            return lista.ToList();
        }

        public List<Descritor> ObtemTodosDescritores()
        {
            var instanciaDescritorBusiness = new DescritorBusiness();
            var lista = instanciaDescritorBusiness.ObterTodos();
            return lista.ToList();
        }

        public List<Documento> ObtemTodosDocumentos()
        {
            var instanciaDocumentoBusiness = new DocumentoBusiness();
            var lista = instanciaDocumentoBusiness.ObterTodos();
            return lista.ToList();
        }

    }
}
