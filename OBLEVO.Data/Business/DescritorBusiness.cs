using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    /// <summary>
    /// Business rules for descriptors (the metadata fields of documents) over the repository.
    /// </summary>
    public class DescritorBusiness
    {
        private OBLEVO.Repository.Interfaces.IRepository<Descritor> repositorio;

        // Construtor que cria a instância do tipo do repositório
        public DescritorBusiness()
        {
            repositorio = RepositoryFactory<Descritor>.Criar();
        }

        public IEnumerable<Descritor> ObterTodos()
        {
            return repositorio.GetAll().OrderBy(p => p.NomeDescritor);
        }

        public Descritor ObterUm(int id)
        {
            // SingleOrDefault gives null for an unknown id and throws on duplicates.
            return repositorio.Query(p => p.IdDescritor == id).SingleOrDefault();
        }

        public void Excluir(Descritor entity)
        {
            repositorio.Delete(entity);
        }

        public void Salvar(Descritor entity)
        {
            repositorio.Save(entity);
        }

        public bool ExisteRegistroMesmoNome(string nome, int? id = null)
        {
            // Names compare without case or surrounding spaces. With an id, the descriptor being
            // edited is left out so keeping its own name is not a clash.
            if (id != null && id.HasValue)
                return repositorio.Query(p => p.NomeDescritor.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdDescritor != id).Any();

            return repositorio.Query(p => p.NomeDescritor.Trim().ToUpper() == nome.Trim().ToUpper()).Any();
        }
    }
}
