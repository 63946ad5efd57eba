using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using OBLEVO.Repository.Interfaces;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace OBLEVO.Data.Business
{
    /// <summary>
    /// Business layer for archive lots inside boxes.
    /// </summary>
    public class LoteBusiness
    {
        #region atributos
        private readonly IRepository<Lote> repositorio;
        #endregion

        //Construtor
        #region construtor
        public LoteBusiness()
        {
            repositorio = RepositoryFactory<Lote>.Criar();
        }
        #endregion
        //Metodos Básicos de acesso ao banco de dados
        #region metodos

        //obtem todas os Lotes da base
        public IEnumerable<Lote> ObterTodos()
        {
            return repositorio.GetAll().OrderBy(p => p.NomeLote);
        }

        //pesquisa por um lote específico
        public Lote ObterUm(int id)
        {
            return repositorio.Query(p => p.IdLote == id).SingleOrDefault();
        }

        //exclui uma Lote
        public void Excluir(Lote entity)
        {
            repositorio.Delete(entity);
        }

        //salva uma Lote, atualiza se o id != 0
        public void Salvar(Lote entity)
        {
            repositorio.Save(entity);
        }

        //obtem um Lote com include
        public Lote ObterUmComIncludes(int id)
        {
            return repositorio.Query(p => p.IdLote == id, "Caixa").SingleOrDefault();
        }

        public Lote ObterUm(int idCliente, int numCaixa, int idLote)
        {
            // Matches numCaixa against Caixa.NumeroCaixa; returns null when no lot matches.
            var lote = repositorio.Query(l => l.Caixa.IdCliente == idCliente && l.Caixa.NumeroCaixa == numCaixa && l.IdLote == idLote, new[] { "Caixa", "Caixa.Cliente" }).SingleOrDefault();

            return lote;
        }

        //obtem todos os Lote com include
        public List<Lote> ObtemTodosComInclude()
        {
            var lotes = repositorio.GetAll("Caixa").OrderBy(p => p.Caixa.NumeroCaixa);
            return lotes.ToList();
        }
        #endregion        

        public List<Caixa> ObtemTodasCaixas()
        {
            CaixaBusiness caixaBusiness = new CaixaBusiness();
            var caixas = caixaBusiness.ObterTodos();
            return caixas.ToList();

        }

        public List<Lote> ObtemTodosDeUmCliente(Cliente cliente)
        {
            // Includes Documento so ObterLotesVazios can test each lot's documents in memory.
            var lotes = repositorio.Query(p => p.Caixa.IdCliente == cliente.IdCliente, "Documento", "Caixa").OrderBy(p => p.Caixa.NumeroCaixa);
            return lotes.ToList();
        }

        //Criação de um novo lote 
        public Lote CriaNovoLote(Caixa caixa, Cliente cliente, string loginUsuario)
        {
            // Caso cliente queira criar novo lote, o número do lote na caixa deverá ser incrementado 
            var ultimoLote = caixa.Lote.OrderByDescending(x => x.NumeroLote).FirstOrDefault();

            // The new number is one past the highest NumeroLote already in the box; a box with
            // lots numbered 1..3 gets lot 4, and a box with no lots gets lot 1.
            Lote novoLote = new Lote();

            novoLote.IdCaixa = caixa.IdCaixa;
            novoLote.Caixa = caixa;
            // A new lot starts at zero percent full.
            novoLote.PercentualLoteCheio = "0";

            novoLote.NumeroLote = ((ultimoLote != null ? System.Convert.ToInt32(ultimoLote.NumeroLote) : 0) + 1).ToString();
            // The name is set from the lot number, so a fresh lot is named after its position in
            // the box.
            novoLote.NomeLote = novoLote.NumeroLote;

            Salvar(novoLote);

            return novoLote;

        }

        public List<Lote> ObterLotesVazios(int idCliente)
        {
            // Only IdCliente is needed by ObtemTodosDeUmCliente, so a stub Cliente is enough.
            var lotes = ObtemTodosDeUmCliente(new Cliente { IdCliente = idCliente });
            var documentos = new DocumentoBusiness().ObtemTodosDoClienteComInclude(idCliente);

            // A lot counts as empty when none of its loaded documents point back to it.
            var lotesVaziosTemp = lotes.Where(a => !a.Documento.Any(doc => doc.IdLote == a.IdLote)).ToList();

            var lotesVazios = lotesVaziosTemp.OrderBy(l => l.Caixa.NumeroCaixa).ToList();

            return lotesVazios;
        }

        public void AtualizaCodigoDeBarrasLote(int idCliente, int numeroCaixa, int idLote, string codigoBarras)
        {
            // A null result makes the next line throw.
            Lote lote = ObterUm(idCliente, numeroCaixa, idLote);

            lote.CodigoDeBarras = codigoBarras;

            Salvar(lote);
        }


        /// <summary>
        /// Names are compared trimmed and upper-cased within the box, so " lote a" and "LOTE A"
        /// collide in one box. Pass id when editing so the record does not match itself.
        /// </summary>
        public bool ExisteRegistroMesmoNome(string nome, int idCaixa, int? id = null)
        {
            if (id != null)
            {
                return repositorio.Query(p => p.NomeLote.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdLote != id && p.IdCaixa == idCaixa).Any();
            }
            else
            {
                return repositorio.Query(p => p.NomeLote.Trim().ToUpper() == nome.Trim().ToUpper() && p.IdCaixa == idCaixa).Any();
            }
        }
    }
}
