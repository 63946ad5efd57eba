/*
 * Reads and writes DocumentoDigital records, the digital copies attached to a Documento, mostly
 * through a generic repository from RepositoryFactory. One lookup, the latest copy of a document,
 * queries its own DataContext directly instead. Other reads either load the Documento navigation
 * by include name, return full entities, or build new objects that carry only the record's own
 * fields.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class DocumentoDigitalBusiness
    {
        /// <summary>
        /// Repository for DocumentoDigital, created once per instance; every method except
        /// ObtemUmDeUmDocumento goes through it.
        /// </summary>
        IRepository<DocumentoDigital> repositorio;
        /// <summary>
        /// Separate context used only by ObtemUmDeUmDocumento.
        /// </summary>
        DataContext.DataContext db;

        public DocumentoDigitalBusiness()
        {
            repositorio = RepositoryFactory<DocumentoDigital>.Criar();
            db = new DataContext.DataContext();
        }

        public IEnumerable<DocumentoDigital> ObterTodos()
        {
            return repositorio.GetAll();
        }

        public DocumentoDigital ObterUm(int id)
        {
            // SingleOrDefault gives null when no row has this id and throws if more than one does.
            return repositorio.Query(p => p.IdDocumentoDigital == id).SingleOrDefault();
        }

        public void Excluir(DocumentoDigital entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(DocumentoDigital entity)
        {
            repositorio.Save(entity);
        }

        public DocumentoDigital ObterUmComIncludes(int id)
        {
            // The include is passed as a string, so it must match the navigation property's name
            // exactly; a rename is not caught at compile time.
            string[] includesQueries = { "Documento" };
            return repositorio.Query(p => p.IdDocumentoDigital == id, includesQueries).SingleOrDefault();
        }

        public List<DocumentoDigital> ObtemTodosComInclude()
        {
            string[] includesQueries = { "Documento" };
            var lista = repositorio.GetAll(includesQueries);
            return lista.ToList<DocumentoDigital>();
        }

        public List<Documento> ObtemTodosDocumentos()
        {
            // The documents come from a fresh DocumentoBusiness and its own repository, not from
            // this class's repository.
            DocumentoBusiness documentoBusiness = new DocumentoBusiness();
            var lista = documentoBusiness.ObterTodos();
            return lista.ToList<Documento>();
        }

        /// <summary>
        /// Returns null when the document has no digital copy; with several copies, the latest one.
        /// </summary>
        public DocumentoDigital ObtemUmDeUmDocumento(int idDocumento)
        {
            // "Latest" means the highest IdDocumentoDigital: if a document has copies 4 and 9,
            // copy 9 is returned.
            var doc = (from d in db.DocumentoDigital
                       where d.IdDocumento == idDocumento
                       orderby d.IdDocumentoDigital descending
                       select d).FirstOrDefault();
            return doc;
           
        }

        public IEnumerable<DocumentoDigital> ObtemListaDeUmDocumentoObj(int idDocumento)
        {
            // Unlike ObtemListaDeUmDocumento, this returns the full entities with no ordering.
            return repositorio.Query(p => p.IdDocumento == idDocumento).ToList();
        }

        /// <summary>
        /// The attachments of a document for the screen's Json: new objects with the own fields
        /// only, so no navigation is serialized.
        /// </summary>
        public List<DocumentoDigital> ObtemListaDeUmDocumento(int idDocumento)
        {
            return repositorio.Query(p => p.IdDocumento == idDocumento)
                .OrderBy(p => p.IdDocumentoDigital)
                .Select(p => new DocumentoDigital
                {
                    IdDocumentoDigital = p.IdDocumentoDigital,
                    IdDocumento = p.IdDocumento,
                    Arquivo = p.Arquivo,
                    Descricao = p.Descricao,
                    DataCriacao = p.DataCriacao
                })
                .ToList();
        }
    }
}
