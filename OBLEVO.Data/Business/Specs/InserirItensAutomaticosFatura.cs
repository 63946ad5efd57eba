/*
 * Fills an invoice with automatic lines. It reads the items of the invoice's contract and, for
 * each item whose service uses one of the automatic calculation forms, saves a new invoice line.
 * That line's quantity is computed by the matching business class, and its value is the quantity
 * times the contract item's unit price. Items whose service uses any other calculation form get no
 * line. Each matching item produces a fresh ItensFatura passed to SalvarItemFatura, so running
 * Executar again saves another set of lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static OBLEVO.Entities.Models.Servico;
using OBLEVO.Entities.Models;

namespace OBLEVO.Data.Business.Specs
{
   public class InserirItensAutomaticosFatura : ISpec
    {
       private Fatura fatura { get; set; }

       public InserirItensAutomaticosFatura(Fatura fatura)
       {
            this.fatura = fatura;
       }

       public void Executar()
       {
         FaturaBusiness faturaBusiness = new FaturaBusiness();
         CaixaBusiness caixaBusiness = new CaixaBusiness();
         OrdemServicoBusiness osBusiness = new OrdemServicoBusiness();

         // Each contract item must come with its Servico and Contrato loaded, because every branch
         // reads both.
         List<ItensContrato> lstItensContrato = faturaBusiness.ObtemItensContratoCliente(fatura.IdContrato);

            foreach (var itensContrato in lstItensContrato)
            {
                if (itensContrato.Servico.FormaDeCalculo == FormaDeCalculoServico.ContagemDeCaixas)
                {
                    ItensFatura itensFatura = new ItensFatura();

                    // The entry date is the moment of this run, not a date inside the invoice
                    // period.
                    itensFatura.DataLancamento = System.DateTime.Now;
                    itensFatura.Detalhes = "Registro inserido Automaticamente";
                    itensFatura.IdFatura = fatura.IdFatura;
                    itensFatura.IdItensContrato = itensContrato.IdItensContrato;
                    // The quantity counts all boxes of the client, with no limit by invoice
                    // period. For example, 120 boxes at a unit price of 0.50 give a value of 60.
                    itensFatura.Quantidade = caixaBusiness.ObtemTodosDeUmCliente(itensContrato.Contrato.Cliente).Count();
                    itensFatura.Valor = itensFatura.Quantidade * itensContrato.Valor;

                    faturaBusiness.SalvarItemFatura(itensFatura);
                }

                else if (itensContrato.Servico.FormaDeCalculo == FormaDeCalculoServico.ContagemDeOsEntregues)
                {
                    ItensFatura itensFatura = new ItensFatura();

                    itensFatura.DataLancamento = System.DateTime.Now;
                    itensFatura.Detalhes = "Registro inserido Automaticamente";
                    itensFatura.IdFatura = fatura.IdFatura;
                    itensFatura.IdItensContrato = itensContrato.IdItensContrato;
                    // The quantity here is the number of service orders for the client between
                    // PeriodoInicial and PeriodoFinal.
                    itensFatura.Quantidade = osBusiness.ObterQuantidadeOSNoPeriodo(itensContrato.Contrato.IdCliente, fatura.PeriodoInicial, fatura.PeriodoFinal);
                    itensFatura.Valor = itensFatura.Quantidade * itensContrato.Valor;

                    faturaBusiness.SalvarItemFatura(itensFatura);
                }
                else if (itensContrato.Servico.FormaDeCalculo == FormaDeCalculoServico.DownloadDeAnexos ||
                    itensContrato.Servico.FormaDeCalculo == FormaDeCalculoServico.Desarquivamentos ||
                    itensContrato.Servico.FormaDeCalculo == FormaDeCalculoServico.Rearquivamentos)
                {
                    ItensFatura itensFatura = new ItensFatura();

                    itensFatura.DataLancamento = System.DateTime.Now;
                    itensFatura.Detalhes = "Registro inserido Automaticamente";
                    itensFatura.IdFatura = fatura.IdFatura;
                    itensFatura.IdItensContrato = itensContrato.IdItensContrato;
                    // These three forms add up the composition entries recorded for the client in
                    // the period, such as the quantity-1 entries written on each attachment
                    // download. For example, 3 downloads at 2.00 give a value of 6.00.
                    itensFatura.Quantidade = faturaBusiness.ObtemQuantidadeComposicaoFaturaPeriodo(itensContrato.Contrato.IdCliente, itensContrato.Servico.FormaDeCalculo, fatura.PeriodoInicial, fatura.PeriodoFinal);
                    itensFatura.Valor = itensFatura.Quantidade * itensContrato.Valor;

                    faturaBusiness.SalvarItemFatura(itensFatura);
                }
            }
       }
    }
}
