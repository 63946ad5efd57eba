using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    /// <summary>
    /// Realiza todas as operações de negócio de <see cref="Setor"/>.
    /// </summary>
    public class SetorBusiness
    {
        private readonly OBLEVO.Repository.Interfaces.IRepository<Entities.Models.Setor> repositorio;

        public SetorBusiness()
        {
            repositorio = RepositoryFactory<Entities.Models.Setor>.Criar();
        }

        /// <summary>
        /// Retorna todos os registros de <see cref="Setor"/>.
        /// </summary>
        /// <returns>Lista com todos os registros existentes de <see cref="Setor"/>.</returns>
        public IEnumerable<Entities.Models.Setor> ObterTodos()
        {
            // The ordered sequence is returned without being materialized, unlike the ToList
            // results of the other methods.
            return repositorio.GetAll()
                .OrderBy(p => p.NomeSetor);
        }

        /// <summary>
        /// Retorna o registro para o id informado.
        /// </summary>
        /// <returns>Retorna o registro de <see cref="Setor"/> do <code>id</code> informado.</returns>
        public Entities.Models.Setor ObterUm(int id)
        {
            // SingleOrDefault returns null when no sector has this id and throws if more than one
            // matches.
            return repositorio.Query(p => p.IdSetor == id).SingleOrDefault();
        }

        /// <summary>
        /// Excluir o registro informado.
        /// </summary>
        /// <param name="entity"><see cref="Setor"/> que será excluído.</param>
        public void Excluir(Entities.Models.Setor entity)
        {
                repositorio.Delete(entity);
        }

        /// <summary>
        /// Salvar o registro respectivo.
        /// </summary>
        /// <param name="entity"><see cref="Setor"/> que será salvo.</param>
        public void Salvar(Entities.Models.Setor entity)
        {
            repositorio.Save(entity);
        }

        /// <summary>
        /// Retorna o registro para o id informado contendo todos seus relacionamentos.
        /// </summary>
        /// <returns>Retorna o registro de <see cref="Setor"/> do <code>id</code> informado.</returns>
        public Entities.Models.Setor ObterUmComIncludes(int id)
        {
            // Same lookup as ObterUm, with Cliente loaded alongside the sector.
            return repositorio.Query(p => p.IdSetor == id, "Cliente").SingleOrDefault();
        }

        /// <summary>
        /// Retorna todos os registros de <see cref="Setor"/> contendo todos seus relacionamentos.
        /// </summary>
        /// <returns>Retorna todos os registros de <see cref="Setor"/>.</returns>
        public List<Entities.Models.Setor> ObtemTodosComInclude()
        {
            var todosRegistros = repositorio.GetAll("Cliente", "ClienteTipoDocumento")
                .OrderBy(p => p.NomeSetor);

            return todosRegistros.ToList();
        }

        /// <summary>
        /// Retorna todos os registros de <see cref="Setor"/> contendo todos seus relacionamentos.
        /// </summary>
        /// <returns>Retorna todos os registros de <see cref="Setor"/>.</returns>
        public List<Entities.Models.Setor> ObtemTodosComInclude(int idCliente)
        {
            var todosRegistros = repositorio.Query(p => p.IdCliente == idCliente, "Cliente", "ClienteTipoDocumento")
                .OrderBy(p => p.NomeSetor);

            return todosRegistros.ToList();
        }

        public List<Entities.Models.Setor> CarregaSetoresDoCliente(int idCliente)
        {
            // The result holds new Setor objects that carry only IdSetor and NomeSetor, ordered by
            // NomeSetor. Other properties keep their defaults, so these objects are not the stored
            // entities.
            var todosSetores = repositorio.Query(li => li.IdCliente == idCliente)
                .OrderBy(p => p.NomeSetor)
                .Select(li => new Setor()
                    {
                        IdSetor = li.IdSetor,
                        NomeSetor = li.NomeSetor
                    }
                )
                .OrderBy(p => p.NomeSetor);

            return todosSetores.ToList();
        }

        public List<Entities.Models.Cliente> ObtemTodosClientes()
        {
            // A new ClienteBusiness is created on each call to load clients.
            ClienteBusiness clienteBusiness = new ClienteBusiness();
            IEnumerable<Entities.Models.Cliente> clientes = clienteBusiness.ObterTodos();
            return clientes.ToList();
        }

        /// <summary>
        /// Every sector is loaded with its Cliente and then filtered in memory. A null argument
        /// skips its filter, both filters combine when given, and both null returns every sector.
        /// </summary>
        public List<Entities.Models.Setor> ObtemTodosComIncludeDaMantenedoraCliente(int? IdMantenedora, int? IdCliente)
        {
            List<Entities.Models.Setor> lstSetor = new List<Entities.Models.Setor>();

            var setores = repositorio.GetAll("Cliente")
                .OrderBy(p => p.NomeSetor);

            lstSetor = setores.ToList();
            if (IdMantenedora != null)
                lstSetor = lstSetor.Where(p => p.Cliente.IdMantenedora == IdMantenedora.Value).ToList();

            if (IdCliente != null)
                lstSetor = lstSetor.Where(p => p.Cliente.IdCliente == IdCliente.Value).ToList();

            return lstSetor;
        }

        /// <summary>
        /// Verifica se um registro ja existe na tabela.
        /// </summary>
        /// <param name="nome">Nome que será pesquisado</param>
        /// <param name="id">Id que será comparado com o registro retornado se <code>null</code> não será comparado.</param>
        public bool ExisteRegistroMesmoNome(string nome, int idCliente, int? id = null)
        {
            // Names are compared trimmed and upper-cased, and only within the given client, so the
            // same sector name may exist under different clients. When id is given, that record is
            // left out, so a record saved under its own name is not a duplicate.
            if (id != null && id.HasValue)
                return repositorio.Query(p => p.NomeSetor.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdSetor != id && p.IdCliente == idCliente).Any();
            else
                return repositorio.Query(p => p.NomeSetor.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdCliente == idCliente).Any();
        }
    }
}
