/*
 * Lists, fetches, deletes and saves document types through a repository taken from the factory,
 * sorting lists by name. Saving first runs a case-insensitive name check that throws on a clash. A
 * separate public test reports a clash as true or false instead, trimming both names first.
 */
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class TipoDocumentoBusiness
    {
        /// <summary>
        /// Created once by the factory in the constructor and shared by every method of the
        /// instance.
        /// </summary>
        private OBLEVO.Repository.Interfaces.IRepository<TipoDocumento> repositorio;

        // Construtor que cria a instância do tipo do repositório
        public TipoDocumentoBusiness()
        {
            repositorio = RepositoryFactory<TipoDocumento>.Criar();
        }

        public IEnumerable<TipoDocumento> ObterTodos()
        {
            return repositorio.GetAll().OrderBy(p => p.NomeTipoDocumento);
        }

        public TipoDocumento ObterUm(int id)
        {
            // SingleOrDefault gives null when no type has this id and throws if more than one row
            // matches.
            return repositorio.Query(p => p.IdTipoDocumento == id).SingleOrDefault();
        }

        public void Excluir(TipoDocumento entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(TipoDocumento entity)
        {
            // ExisteTipoComMesmoNome either throws or returns false, so reaching Save means no
            // clash was found.
            if (ExisteTipoComMesmoNome(entity) == false)
            {
                repositorio.Save(entity);
            }
        }

        private bool ExisteTipoComMesmoNome(TipoDocumento entity)
        {

            // A new entity (id 0) clashes with any record of the same upper-cased name. An
            // existing one (id above 0) skips its own row, so saving id 5 under its current name
            // passes. A negative id matches neither branch.
            if (((entity.IdTipoDocumento == 0) && (repositorio.Query(x => x.NomeTipoDocumento.ToUpper() == entity.NomeTipoDocumento.ToUpper()).Count() > 0)) ||
                ((entity.IdTipoDocumento > 0) && (repositorio.Query(x => x.NomeTipoDocumento.ToUpper() == entity.NomeTipoDocumento.ToUpper() && x.IdTipoDocumento != entity.IdTipoDocumento).Count() > 0)))
            {
                throw new Exception("Já Existe um Registro com esses dados");
            }
            return false;
        }

        public bool ExisteRegistroMesmoNome(string nome, int? id = null)
        {
            // Unlike the save check, both sides are trimmed, so " Nota " equals "NOTA"; a given id
            // excludes that record.
            if (id != null && id.HasValue)
                return repositorio.Query(p => p.NomeTipoDocumento.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdTipoDocumento != id).Any();

            return repositorio.Query(p => p.NomeTipoDocumento.Trim().ToUpper() == nome.Trim().ToUpper()).Any();
        }

    }
}
