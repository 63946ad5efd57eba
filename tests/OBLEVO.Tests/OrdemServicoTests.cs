/*
 * Runs service orders through the controllers and business classes the screens use. Each test gets
 * a fresh Dados, a client user and one lot from the constructor, and the thread's principal is set
 * to that user with the "Cliente" role. NaOS adds a document to the user's order in editing, and
 * repeated calls build one order. Finalizar submits it as the client's finalize screen does, and
 * Os reloads an order through a new business object. Calls that must act as a particular user go
 * through Dados.Como with that user and role.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web.Mvc;
using OBLEVO.Data.Business;
using OBLEVO.Data.Business.Models;
using OBLEVO.Data.Business.Specs;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;
using OBLEVO.Web.Areas.OBLEVO.Controllers;
using Xunit;
using Status = OBLEVO.Entities.Models.OrdemServico.StatusOrdemServicos;

namespace OBLEVO.Tests
{
    /// <summary>
    /// Service orders as the screens join the business code: a client's request from its cart to
    /// delivery, a return checked back into storage, the printed copies, the attendant's search and
    /// a cancelled order.
    /// </summary>
    public class OrdemServicoTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test has its own fixture, user and lot.
        /// </summary>
        private readonly Dados dados = new Dados();
        private readonly Usuario cliente;
        private readonly int lote;
        private readonly OrdemServicoBusiness business = new OrdemServicoBusiness();

        public OrdemServicoTests()
        {
            cliente = dados.NovoUsuario("Cliente");
            lote = dados.NovoLote();
            // The principal's name is the client user's, so code that reads the current user sees
            // this client.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(cliente.UserName), new[] { "Cliente" });
        }

        // Documentos/IncluirNaOS or DevolverOS: the document as the controller loads it.
        private void NaOS(int idDocumento, OrdemServico.TiposOrdemServicos tipo)
        {
            // Repeated calls for the same user and type add to the same order, which later holds
            // both documents.
            business.CriaNovaOS(new DocumentoBusiness().ObterUmComIncludes(idDocumento), cliente.Id, tipo);
        }

        // The order the client's finalize screen loads, submitted with a note on each item.
        private OrdemServicoDTO Finalizar(OrdemServico.TiposOrdemServicos tipo, Status status)
        {
            // The user's order of this type and status, loaded as the DTO the screen shows. The
            // notes are set on it before submitting.
            var os = business.RecuperarItensOSPorUsuario(cliente.Id, tipo, status);
            os.ObservacaoOrdemServico = "obs " + dados.Sufixo;
            os.ListaItens.ForEach(i => i.ObservacaoEntrega = "item " + i.IdDocumento);
            // The DTO is returned so the caller has the order's id.
            Dados.Como(new OrdemServicosController(), cliente, "Cliente").TerminarOrdemServico(os);
            return os;
        }

        /// <summary>
        /// A new business object for each read, so the order is loaded again after each step.
        /// </summary>
        private OrdemServico Os(int id) { return new OrdemServicoBusiness().ObterUm(id); }

        private static bool Disponivel(int idDocumento) { return new DocumentoBusiness().ObterUm(idDocumento).Disponivel; }

        [Fact]
        public void PedidoDeDoisDocumentosVaiDoCarrinhoAteAEntrega()
        {
            // The third argument for a is written into the printed order in the printing test.
            int a = dados.NovoDocumento(lote, "A", "X", "A" + dados.Sufixo.ToUpper()), b = dados.NovoDocumento(lote, "B", "Y");
            NaOS(a, OrdemServico.TiposOrdemServicos.Pedido);
            NaOS(b, OrdemServico.TiposOrdemServicos.Pedido);

            var dto = Finalizar(OrdemServico.TiposOrdemServicos.Pedido, Status.EmEdicao);
            var os = Os(dto.IdOrdemServico);
            // Both documents are items of the one order.
            Assert.Equal(new[] { a, b }, os.ItemOrdemServico.Select(i => i.IdDocumento).OrderBy(i => i));
            // Submitting moves the order one step, from EmEdicao to AguardandoConfirmacaoCliente.
            Assert.Equal(Status.AguardandoConfirmacaoCliente, os.StatusOrdemServico);
            Assert.Equal("item " + a, os.ItemOrdemServico.Single(i => i.IdDocumento == a).ObservacaoEntrega);
            // Documents in a submitted order are no longer available.
            Assert.False(Disponivel(a) || Disponivel(b));

            // The operations panel moves it on with no date or time: the current ones are stamped.
            var painel = new OrdemServicosController();
            foreach (var seguinte in new[] { Status.EmAnalise, Status.Separando, Status.Entregue })
            {
                // Each call with blank date and time advances one status, following the
                // GetProximoStatus sequence.
                painel.MovimentarOs(new OrdemServicoDTO { IdOrdemServico = os.IdOrdemServico }, "", "");
                Assert.Equal(seguinte, Os(os.IdOrdemServico).StatusOrdemServico);
            }
            os = Os(os.IdOrdemServico);
            // On delivery, today's date and an HH:mm time were stamped.
            Assert.Equal(DateTime.Today, os.DataEntregaOrdemServico.Value.Date);
            Assert.Matches(@"^\d\d:\d\d$", os.HoraEntregaOrdemServico);
            // The client's invoice line for unarchivals counts 2, one for each delivered document.
            using (var db = new DataContext())
                Assert.Equal(2, db.ItensComposicaoFatura.Single(f => f.IdCliente == dados.Cliente.IdCliente
                    && f.FormaDeCalculo == (int)Servico.FormaDeCalculoServico.Desarquivamentos).Quantidade);
        }

        [Fact]
        public void DevolucaoVoltaAoArquivoNoLoteDeOrigemENoLoteEscolhido()
        {
            // Both documents are delivered through a request first so they can be returned.
            int a = dados.NovoDocumento(lote, "A", "X"), b = dados.NovoDocumento(lote, "B", "Y");
            NaOS(a, OrdemServico.TiposOrdemServicos.Pedido);
            NaOS(b, OrdemServico.TiposOrdemServicos.Pedido);
            // After this the documents are out, so they can go into a return order.
            var pedido = Finalizar(OrdemServico.TiposOrdemServicos.Pedido, Status.EmEdicao);

            NaOS(a, OrdemServico.TiposOrdemServicos.Devolucao);
            NaOS(b, OrdemServico.TiposOrdemServicos.Devolucao);
            var devolucao = Finalizar(OrdemServico.TiposOrdemServicos.Devolucao, Status.EmEdicaoDevolucao);
            // The return is a separate order from the request.
            Assert.NotEqual(pedido.IdOrdemServico, devolucao.IdOrdemServico);
            // Submitting the return moves it from EmEdicaoDevolucao to EntregueParaMantenedora.
            Assert.Equal(Status.EntregueParaMantenedora, Os(devolucao.IdOrdemServico).StatusOrdemServico);

            // Check-in screen: first one document back into its own lot, then the other into a new lot.
            var outroLote = dados.NovoLote();
            // The box of the new lot, given when b is checked in there.
            var caixa = new LoteBusiness().ObterUmComIncludes(outroLote).Caixa.NumeroCaixa;
            var tela = new OrdemServicosController();
            // The check-in screen loads the order as JSON whose Data is the DTO, and items are
            // marked through Selected.
            var lida = (OrdemServicoDTO)((JsonResult)tela.ObterOs(devolucao.IdOrdemServico)).Data;
            lida.ListaItens.Single(i => i.IdDocumento == a).Selected = true;
            // Option 1 with no box or lot puts a back in its original lot.
            tela.ProcessarDevolucao(lida, 1, null, null);
            // One item is still out, so the order is not yet processed.
            Assert.NotEqual(Status.ProcessadaDevolucao, Os(devolucao.IdOrdemServico).StatusOrdemServico);
            Assert.True(Disponivel(a));
            Assert.False(Disponivel(b));

            lida = (OrdemServicoDTO)((JsonResult)tela.ObterOs(devolucao.IdOrdemServico)).Data;
            lida.ListaItens.Single(i => i.IdDocumento == b).Selected = true;
            // Option 2 puts b into the chosen box and lot. With both items back, the order is
            // processed.
            tela.ProcessarDevolucao(lida, 2, caixa, outroLote);
            Assert.Equal(Status.ProcessadaDevolucao, Os(devolucao.IdOrdemServico).StatusOrdemServico);
            Assert.True(Disponivel(b));
            // a stayed in its original lot and b moved to the new one.
            Assert.Equal(lote, new DocumentoBusiness().ObterUm(a).IdLote);
            Assert.Equal(outroLote, new DocumentoBusiness().ObterUm(b).IdLote);
            var itemB = Os(devolucao.IdOrdemServico).ItemOrdemServico.Single(i => i.IdDocumento == b);
            // The item records the box it was checked into.
            Assert.Equal(caixa, itemB.NumeroCaixaDestino);
        }

        [Fact]
        public void ImpressaoDaOSClienteEInternaComCodigoDeBarrasDescritoresELocal()
        {
            // The descriptor name gets markup so the printed copies can be checked for escaping.
            dados.Nome.NomeDescritor = "Nome <i>" + dados.Sufixo;
            new DescritorBusiness().Salvar(dados.Nome);
            // The value also carries angle brackets.
            int a = dados.NovoDocumento(dados.NovoLote(), "Ana <Souza>", "X", "A" + dados.Sufixo.ToUpper());
            NaOS(a, OrdemServico.TiposOrdemServicos.Pedido);
            var os = business.ObterUmComIncludes(business.RecuperarItensOSPorUsuario(cliente.Id, OrdemServico.TiposOrdemServicos.Pedido, Status.EmEdicao).IdOrdemServico);
            var lote = os.ItemOrdemServico.Single().Documento.Lote;
            var local = "Caixa: " + lote.Caixa.NumeroCaixa + "<br>Lote: " + lote.NomeLote;
            // The lot name differs from the box number, so the location check can't pass by
            // matching the wrong field.
            Assert.NotEqual(lote.NomeLote, lote.Caixa.NumeroCaixa.ToString());

            // The HTML templates are read from OBLEVO.Web's Content/templates folder, five levels
            // above the test binaries.
            var pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../OBLEVO.Web/Content/templates/");
            Func<string, string> modelo = nome => File.ReadAllText(pasta + nome + ".html");
            // Each copy is built from a page template and a line template.
            var copiaCliente = new OrdemServicoRelatorio(os, modelo("TemplateOSCliente"), modelo("TemplateLinhaOSCliente"), null);
            copiaCliente.Executar();
            var copiaInterna = new OrdemServicoRelatorioInterno(os, modelo("TemplateOSClienteInterno"), modelo("TemplateLinhaOSClienteInterno"), null);
            copiaInterna.Executar();

            foreach (var html in new[] { copiaCliente.retorno, copiaInterna.retorno })
            {
                // No placeholder is left unreplaced.
                Assert.DoesNotContain("[%", html);
                // Splitting on the data-URI prefix gives one more piece than there are images, so
                // each copy has exactly two PNGs.
                Assert.Equal(2, html.Split(new[] { "data:image/png;base64," }, StringSplitOptions.None).Length - 1);
                Assert.Contains("A" + dados.Sufixo.ToUpper(), html);
                // The descriptor name and the upper-cased value are HTML-escaped, and the value is
                // wrapped in <strong>.
                Assert.Contains("Nome &lt;i&gt;" + dados.Sufixo + ": <strong>ANA &lt;SOUZA&gt;</strong>", html);
                // The location prints as box, then lot, with a <br> between.
                Assert.Contains(local, html);
                Assert.Contains(dados.Setor.NomeSetor, html);
            }
        }

        [Fact]
        public void PainelListaAOSEmTramiteEmCadaFiltro()
        {
            // The order is submitted so it is in progress for the panel.
            NaOS(dados.NovoDocumento(lote, "A", "X"), OrdemServico.TiposOrdemServicos.Pedido);
            var id = Finalizar(OrdemServico.TiposOrdemServicos.Pedido, Status.EmEdicao).IdOrdemServico;
            int mantenedora = dados.Mantenedora.IdMantenedora, idCliente = dados.Cliente.IdCliente;

            // Zero leaves a filter unset. The filters narrow from none to maintainer, then client,
            // then department, and the order is found at each level.
            foreach (var filtro in new[] { new[] { 0, 0, 0 }, new[] { mantenedora, 0, 0 }, new[] { mantenedora, idCliente, 0 }, new[] { mantenedora, idCliente, dados.Setor.IdSetor } })
                Assert.Contains(id, business.RecuperarItensOSPorCliente(filtro[0], filtro[1], filtro[2]).Select(o => o.IdOrdemServico));
        }

        [Fact]
        public void AtendenteEncontraAOSSoPeloNumero()
        {
            NaOS(dados.NovoDocumento(lote, "A", "X"), OrdemServico.TiposOrdemServicos.Pedido);
            // The order is still in editing when the attendant searches for it.
            var id = business.RecuperarItensOSPorUsuario(cliente.Id, OrdemServico.TiposOrdemServicos.Pedido, Status.EmEdicao).IdOrdemServico;
            // Status and type are blank, so only the number filters.
            var form = new FormCollection { { "Item2.StatusOrdemServico", "" }, { "Item2.TipoOrdemServico", "" }, { "Item2.txtNumero", id.ToString() } };

            var tela = (ViewResult)new OrdemServicosController().IndexGerenciarOSAtendente(form);

            // The view's model is a tuple whose Item1 is the list of orders found: here only this
            // one.
            Assert.Equal(new[] { id }, ((Tuple<System.Collections.Generic.List<OrdemServico>, OrdemServico>)tela.Model).Item1.Select(o => o.IdOrdemServico));
        }

        [Fact]
        public void ClienteRemoveItemECancelaASuaOSEONaoDeOutroCliente()
        {
            NaOS(dados.NovoDocumento(lote, "A", "X"), OrdemServico.TiposOrdemServicos.Pedido);
            NaOS(dados.NovoDocumento(lote, "B", "Y"), OrdemServico.TiposOrdemServicos.Pedido);
            NaOS(dados.NovoDocumento(lote, "C", "Z"), OrdemServico.TiposOrdemServicos.Pedido);
            var id = business.RecuperarItensOSPorUsuario(cliente.Id, OrdemServico.TiposOrdemServicos.Pedido, Status.EmEdicao).IdOrdemServico;
            var item = Os(id).ItemOrdemServico.First();

            // A client user from a different fixture.
            var outro = new Dados().NovoUsuario("Cliente");
            // Cancelling another client's order is refused with 403.
            Assert.Equal(403, ((HttpStatusCodeResult)Dados.Como(new OrdemServicosController(), outro, "Cliente").CancelarOrdemServico(new OrdemServicoDTO { IdOrdemServico = id })).StatusCode);
            // These two results are not checked. The item count below shows that nothing changed.
            Dados.Como(new OrdemServicosController(), outro, "Cliente").CancelarOs(id);
            Dados.Como(new OrdemServicosController(), outro, "Cliente").ExcluirDocumentoDaOs(item.IdDocumento, item.IdItemOrdemServico);
            Assert.Equal(403, ((HttpStatusCodeResult)Dados.Como(new ItemOrdemServicosController(), outro, "Cliente").DeleteConfirmed(item.IdItemOrdemServico)).StatusCode);
            Assert.Equal(403, ((HttpStatusCodeResult)Dados.Como(new ItemOrdemServicosController(), outro, "Cliente").Details(item.IdItemOrdemServico)).StatusCode);
            // All three items are still there.
            Assert.Equal(3, Os(id).ItemOrdemServico.Count);

            // The owner can remove an item, leaving two.
            Dados.Como(new OrdemServicosController(), cliente, "Cliente").ExcluirDocumentoDaOs(item.IdDocumento, item.IdItemOrdemServico);
            Assert.Equal(2, Os(id).ItemOrdemServico.Count);
            Dados.Como(new OrdemServicosController(), cliente, "Cliente").CancelarOrdemServico(new OrdemServicoDTO { IdOrdemServico = id });

            // Once cancelled, the order no longer exists and none of its items remain.
            Assert.Null(Os(id));
            Assert.Empty(new ItemOrdemServicoBusiness().ObtemTodosItemDaOS(id));
        }
    }
}
