/*
 * Stores billing data through a separate repository for each kind: invoices, their items, and
 * composition items that count a client's billable events. SalvarItemComposicaoFatura records one
 * event with the calculation kind, requesting user, client, details, quantity and the current
 * time. ObtemQuantidadeComposicaoFaturaPeriodo later sums the quantities a client logged between
 * two dates. Contract items can be read with their contract, service and the contract's client
 * loaded.
 */
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using static OBLEVO.Entities.Models.Servico;
using OBLEVO.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBLEVO.Data.Business
{
    public class FaturaBusiness
    {
        IRepository<Fatura> repositorio;
        IRepository<ItensFatura> repositorioItensFatura;
        IRepository<Contrato> repositorioContrato;
        IRepository<ItensContrato> repositorioItensContrato;
        IRepository<ItensComposicaoFatura> repositorioItensComposicaoFatura;
        DataContext.DataContext db;

        public FaturaBusiness()
        {
            repositorio = RepositoryFactory<Fatura>.Criar();
            repositorioItensFatura = RepositoryFactory<ItensFatura>.Criar();
            repositorioContrato = RepositoryFactory<Contrato>.Criar();
            repositorioItensContrato = RepositoryFactory<ItensContrato>.Criar();
            repositorioItensComposicaoFatura = RepositoryFactory<ItensComposicaoFatura>.Criar();

            db = new DataContext.DataContext();
        }

        public List<ItensContrato> ObtemItensContratoCliente(int idContrato)
        {
            List<ItensContrato> listaResultado = new List<ItensContrato>();

            
                // "Contrato.Cliente" loads the client through the contract in the same query.
                listaResultado = repositorioItensContrato.Query(c => c.IdContrato == idContrato, "Contrato", "Servico", "Contrato.Cliente").ToList<ItensContrato>();

            return listaResultado;
        }

        public void SalvarItemFatura(ItensFatura entity)
        {
            repositorioItensFatura.Save(entity);
        }

        public void SalvarFatura(Fatura entity)
        {
            repositorio.Save(entity);
        }

        public void SalvarItemComposicaoFatura(FormaDeCalculoServico formaDeCalculo, string userID, int? idCliente, string descricao, int quantidade = 1)
        {
            ItensComposicaoFatura itensComposicaoFatura = new ItensComposicaoFatura();

            // The enum is stored as its integer value.
            itensComposicaoFatura.FormaDeCalculo = (int)formaDeCalculo;
            itensComposicaoFatura.SolicitanteUserId = userID;
            itensComposicaoFatura.Detalhes = descricao;
            itensComposicaoFatura.DataLancamento = DateTime.Now;
            // Casting the nullable id throws InvalidOperationException when idCliente is null, so
            // callers must pass a client.
            itensComposicaoFatura.IdCliente = (int)idCliente;
            itensComposicaoFatura.Quantidade = quantidade;

            repositorioItensComposicaoFatura.Save(itensComposicaoFatura);
        }

        internal int ObtemQuantidadeComposicaoFaturaPeriodo(int idcliente, FormaDeCalculoServico formaDeCalculoServico, DateTime DataInicial, DateTime DataFinal)
        {
            // Both bounds are inclusive. DataLancamento holds DateTime.Now with its time of day,
            // so a DataFinal at midnight leaves out entries from later that day. Entries of
            // quantity 1 and 3 within the range sum to 4.
            return repositorioItensComposicaoFatura.Query(o => o.IdCliente == idcliente && (o.DataLancamento >= DataInicial && o.DataLancamento <= DataFinal)).Sum(o => o.Quantidade);
        }
    }
}
