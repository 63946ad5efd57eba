/*
 * Manages mantenedora records through a repository from RepositoryFactory, and handles each
 * record's Endereco through EnderecoBusiness when saving or deleting. Name checks compare trimmed,
 * upper-cased names. ObtemMantenedoras narrows the list to the user's own mantenedora when the
 * user is tied to a client.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class MantenedoraBusiness
    {
        #region atributos
        private IRepository<Mantenedora> repositorio;
        private DataContext.DataContext db;
        #endregion

        //Construtor
        #region construtor
        public MantenedoraBusiness()
        {
            repositorio = RepositoryFactory<Mantenedora>.Criar();
            db = new DataContext.DataContext();
        }
        #endregion
        //Metodos Básicos de acesso ao banco de dados
        #region metodos

        //obtem todas as Mantenedoras da base
        public IEnumerable<Mantenedora> ObterTodos()
        {
            return repositorio.GetAll().OrderBy(p => p.NomeMantenedora);
        }

        //pesquisa por um Mantenedoraa específica
        public Mantenedora ObterUm(int id)
        {
            return repositorio.Query(p => p.IdMantenedora == id).SingleOrDefault();
        }

        //exclui uma Mantenedoraa
        public void Excluir(Mantenedora entity)
        {
            // When there is an address, it is fetched by id before the mantenedora is deleted and
            // removed right after. When there is none, only the mantenedora is deleted.
            if (entity.Endereco != null)
            {
                EnderecoBusiness enderecoBusiness = new EnderecoBusiness();
                var endereco = enderecoBusiness.ObterUm(entity.Endereco.IdEndereco);
                repositorio.Delete(entity);
                enderecoBusiness.Excluir(endereco);
            }
            else
            {
                repositorio.Delete(entity);
            }
        }

        //salva uma Mantenedoraa, atualiza se o id != 0
        public void Salvar(Mantenedora entity)
        {
            // A new mantenedora (IdMantenedora 0) does not get its address saved here. Only an
            // existing one has its Endereco saved through EnderecoBusiness, before the mantenedora
            // itself is saved.
            if (entity.IdMantenedora != 0 && entity.Endereco != null)
            {
                EnderecoBusiness enderecoBusiness = new EnderecoBusiness();
                enderecoBusiness.Salvar(entity.Endereco);
            }
            repositorio.Save(entity);
        }

        //obtem um Mantenedoraa com include
        public Mantenedora ObterUmComIncludes(int id)
        {
            return repositorio.Query(p => p.IdMantenedora == id, "Endereco").SingleOrDefault();
        }

        //obtem todos os Mantenedoraa com include
        public List<Mantenedora> ObtemTodosComInclude()
        {
            var mantenedoras = repositorio.GetAll("Endereco").OrderBy(p => p.NomeMantenedora);
            return mantenedoras.ToList();
        }
        #endregion


        /// <summary>
        /// Pass id when editing so the record does not match its own name. Because both sides are
        /// trimmed and upper-cased, " Escola " and "escola" count as the same name.
        /// </summary>
        public bool ExisteRegistroMesmoNome(string nome, int? id = null)
        {
            if (id != null)
            {
                return repositorio.Query(p => p.NomeMantenedora.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdMantenedora != id).Any();
            }
            else
            {
                return repositorio.Query(p => p.NomeMantenedora.Trim().ToUpper() == nome.Trim().ToUpper()).Any();
            }
        }

        public List<Mantenedora> ObtemMantenedoras(string idUsuario)
        {
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            var usuario = usuarioBusiness.GetSingle(idUsuario);
            // A user with no client (IdCliente null or 0) sees every mantenedora. Otherwise the
            // user sees only the one whose id equals usuario.Cliente.IdMantenedora. The user must
            // exist, because its fields are read directly.
            if (usuario.IdCliente == null || usuario.IdCliente == 0)
            {
                // Each result is a new Mantenedora that carries only its id and name; all its
                // other properties stay at their defaults.
                var todas = repositorio.GetAll().Select(li => new Mantenedora() { IdMantenedora = li.IdMantenedora, NomeMantenedora = li.NomeMantenedora });
                return todas.ToList();
            }

            var somenteDaMantenedora = repositorio.GetAll().Where(m => m.IdMantenedora == usuario.Cliente.IdMantenedora).Select(li => new Mantenedora() { IdMantenedora = li.IdMantenedora, NomeMantenedora = li.NomeMantenedora });
            return somenteDaMantenedora.ToList();
        }
    }
}
