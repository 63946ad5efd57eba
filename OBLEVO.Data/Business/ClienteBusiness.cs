using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    /// <summary>
    /// Realiza todas as operações de negócio de <see cref="Cliente"/>.
    /// </summary>
    public class ClienteBusiness
    {
        private readonly IRepository<Cliente> repositorio;
        private DataContext.DataContext db;

        public ClienteBusiness()
        {
            repositorio = RepositoryFactory<Cliente>.Criar();
            db = new DataContext.DataContext();
        }

        /// <summary>
        /// Retorna todos os registros de <see cref="Cliente"/>.
        /// </summary>
        public IEnumerable<Cliente> ObterTodos()
        {
            return repositorio.GetAll().OrderBy(p => p.NomeCliente);
        }

        /// <summary>
        /// Retorna todos os registros de <see cref="Cliente"/> lidos no contexto informado.
        /// </summary>
        public List<Cliente> ObterTodos(DataContext.DataContext context)
        {
            return context.Cliente.OrderBy(p => p.NomeCliente).ToList();
        }

        /// <summary>
        /// Retorna o registro de <see cref="Cliente"/> do <code>id</code> informado.
        /// </summary>
        public Cliente ObterUm(int id)
        {
            return repositorio.Query(p => p.IdCliente == id).SingleOrDefault();
        }

        /// <summary>
        /// Retorna o registro do <code>id</code> informado com a Mantenedora e o Endereço.
        /// </summary>
        public Cliente ObterUmComIncludes(int id)
        {
            return repositorio.Query(p => p.IdCliente == id, "Mantenedora", "Endereco").SingleOrDefault();
        }

        /// <summary>
        /// Retorna os clientes de uma Mantenedora, com a Mantenedora carregada.
        /// </summary>
        public List<Cliente> ObtemTodosComIncludeDaMantenedora(int idMantenedora)
        {
            return repositorio.Query(p => p.IdMantenedora == idMantenedora, "Mantenedora")
                .OrderBy(p => p.NomeCliente)
                .ToList();
        }

        public List<Mantenedora> ObtemTodasMantenedoras()
        {
            var instanciaMantenedoraBusiness = new MantenedoraBusiness();
            return instanciaMantenedoraBusiness.ObterTodos().ToList();
        }

        /// <summary>
        /// Verifica se já existe um cliente com o mesmo nome na Mantenedora.
        /// </summary>
        /// <param name="nome">Nome que será pesquisado</param>
        /// <param name="id">Id que será comparado com o registro retornado se <code>null</code> não será comparado.</param>
        public bool ExisteRegistroMesmoNome(string nome, int idMantenedora, int? id = null)
        {
            if (id != null)
                return repositorio.Query(p => p.NomeCliente.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdCliente != id && p.IdMantenedora == idMantenedora).Any();

            return repositorio.Query(p => p.NomeCliente.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdMantenedora == idMantenedora).Any();
        }

        /// <summary>
        /// Salva o cliente; na edição o endereço é salvo à parte, como em <see cref="MantenedoraBusiness"/>.
        /// </summary>
        public void Salvar(Cliente entity)
        {
            if (entity.IdCliente != 0 && entity.Endereco != null)
            {
                new EnderecoBusiness().Salvar(entity.Endereco);
                entity.IdEndereco = entity.Endereco.IdEndereco;
            }
            repositorio.Save(entity);
        }

        /// <summary>
        /// Exclui o cliente e depois o seu endereço.
        /// </summary>
        public void Excluir(Cliente entity)
        {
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

        /// <summary>
        /// Id e nome dos clientes de uma Mantenedora; um usuário vinculado a um cliente vê apenas o seu.
        /// </summary>
        public List<Cliente> ObterDeUmaMantenedora(int idMantenedora, string idUsuario)
        {
            var usuario = new UsuarioBusiness().GetSingle(idUsuario);
            int idClienteUsuario = usuario.IdCliente ?? 0;

            // Projeta só id e nome, sem navegações, para a lista ir direto ao Json.
            return repositorio.Query(p => p.IdMantenedora == idMantenedora && (idClienteUsuario == 0 || p.IdCliente == idClienteUsuario))
                .OrderBy(p => p.NomeCliente)
                .Select(li => new Cliente() { IdCliente = li.IdCliente, NomeCliente = li.NomeCliente })
                .ToList();
        }

        public IEnumerable<Cliente> DeUmaMantenedora(int idMantenedora)
        {
            return repositorio.Query(p => p.IdMantenedora == idMantenedora).OrderBy(p => p.NomeCliente);
        }

        /// <summary>
        /// Retorna os dados resumidos do cliente (vw_dados_cliente).
        /// </summary>
        public Entities.Models.Views.DadosCliente RetornarDetalheCliente(int idCliente)
        {
            return db.DadosCliente.Where(p => p.IdCliente == idCliente).FirstOrDefault();
        }
    }
}
