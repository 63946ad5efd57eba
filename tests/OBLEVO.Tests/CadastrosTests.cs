/*
 * Drives the registration controllers directly, with models built as binding would, and checks
 * what they return: the redirect action, the view model or the model-level error. Rows are then
 * read back through business classes. Acao, Modelo and Erro cast the ActionResult, so a result of
 * the other kind throws InvalidCastException and fails the fact. Most facts make a Dados for rows
 * of their own. ComUsuario gives the invoice-item controller an HttpContext and a UrlHelper before
 * its actions run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using OBLEVO.Data.Business;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;
using OBLEVO.Entities.Models.Generics;
using OBLEVO.Web.Areas.OBLEVO;
using OBLEVO.Web.Areas.OBLEVO.Controllers;
using Xunit;

namespace OBLEVO.Tests
{
    /// <summary>
    /// Reference-data screens (maintainers to invoice items) through their controllers.
    /// </summary>
    public class CadastrosTests
    {
        /// <summary>
        /// Message the controllers put under the model-level key "" when a name conflicts.
        /// </summary>
        private const string Duplicado = "Já existe um registro com este mesmo nome.";

        /// <summary>
        /// Target action of a redirect; "Index" or "Edit" here means the save succeeded.
        /// </summary>
        private static string Acao(ActionResult resultado)
        {
            return (string)((RedirectToRouteResult)resultado).RouteValues["action"];
        }

        private static T Modelo<T>(ActionResult resultado)
        {
            return (T)((ViewResult)resultado).Model;
        }

        /// <summary>
        /// First error under the model-level key "". If the controller added none, the lookup fails
        /// with an exception instead of returning a message.
        /// </summary>
        private static string Erro(ActionResult resultado)
        {
            return ((ViewResult)resultado).ViewData.ModelState[""].Errors[0].ErrorMessage;
        }

        [Fact]
        public void MantenedoraGuardaOEnderecoERecusaNomeRepetido()
        {
            var d = new Dados();
            var controller = new MantenedorasController();
            var nova = new Mantenedora { NomeMantenedora = "M2 " + d.Sufixo, RazaoSocial = "R", CNPJ = "1", TelefoneEmpresarial = "1", Endereco = new Endereco { LogradouroEndereco = "Rua A" } };
            // Create must write the nova object's generated IdMantenedora and IdEndereco back into
            // it, since the edit below reads both from nova.
            Assert.Equal("Index", Acao(controller.Create(nova)));

            // The edit sends a new Endereco carrying the existing IdEndereco. The read below must
            // then see "Rua B" through the maintainer's include.
            controller.Edit(new Mantenedora { IdMantenedora = nova.IdMantenedora, NomeMantenedora = nova.NomeMantenedora, RazaoSocial = "R", CNPJ = "1", TelefoneEmpresarial = "1", IdEndereco = nova.IdEndereco,
                Endereco = new Endereco { IdEndereco = nova.IdEndereco.Value, LogradouroEndereco = "Rua B" } });
            Assert.Equal("Rua B", new MantenedoraBusiness().ObterUmComIncludes(nova.IdMantenedora).Endereco.LogradouroEndereco);

            // A leading space and upper case still clash with "M2 …", so the name check trims and
            // ignores case.
            Assert.Equal(Duplicado, Erro(controller.Create(new Mantenedora { NomeMantenedora = " m2 " + d.Sufixo.ToUpper() })));
            // Renaming to another maintainer's name (the one Dados made) is refused on edit as
            // well.
            Assert.Equal(Duplicado, Erro(controller.Edit(new Mantenedora { IdMantenedora = nova.IdMantenedora, NomeMantenedora = d.Mantenedora.NomeMantenedora })));

            controller.DeleteConfirmed(nova.IdMantenedora);
            // After DeleteConfirmed, ObterUm returns null rather than throwing.
            Assert.Null(new MantenedoraBusiness().ObterUm(nova.IdMantenedora));
        }

        [Fact]
        public void GalpaoGuardaOEnderecoNaEdicao()
        {
            var d = new Dados();
            var controller = new GalpoesController();
            var galpao = new Galpao { NomeGalpao = "G2 " + d.Sufixo, Endereco = new Endereco { MunicipioEndereco = "Campinas" } };
            controller.Create(galpao);
            // Same pattern as the maintainer edit: new Endereco object, existing key, changed
            // municipality.
            controller.Edit(new Galpao { IdGalpao = galpao.IdGalpao, NomeGalpao = galpao.NomeGalpao, IdEndereco = galpao.IdEndereco,
                Endereco = new Endereco { IdEndereco = galpao.IdEndereco.Value, MunicipioEndereco = "Jundiaí" } });

            Assert.Equal("Jundiaí", new GalpaoBusiness().ObterUmComIncludes(galpao.IdGalpao).Endereco.MunicipioEndereco);
        }

        [Fact]
        public void VinculoGalpaoMantenedoraSalvaSemMudancaERecusaParRepetido()
        {
            var d = new Dados();
            var outro = new Galpao { NomeGalpao = "G3 " + d.Sufixo };
            new GalpaoBusiness().Salvar(outro);
            // id is the link Dados made between its galpão and maintainer; the edits below reuse
            // it.
            int m = d.Mantenedora.IdMantenedora, id = new GalpaoMantenedoraBusiness().ObtemTodosComInclude().Single(v => v.IdGalpao == d.Galpao.IdGalpao).IdGalpaoMantenedora;
            const string repetido = "Já existe um registro com este mesmo galpão e mantenedora.";

            // Saving the link unchanged succeeds, so the duplicate check does not count the record
            // against itself.
            Assert.Equal("Index", Acao(new GalpaoMantenedorasController().Edit(new GalpaoMantenedora { IdGalpaoMantenedora = id, IdGalpao = d.Galpao.IdGalpao, IdMantenedora = m })));
            // The same galpão/maintainer pair is refused on create.
            Assert.Equal(repetido, Erro(new GalpaoMantenedorasController().Create(new GalpaoMantenedora { IdGalpao = d.Galpao.IdGalpao, IdMantenedora = m })));
            // A different galpão with the same maintainer is accepted.
            Assert.Equal("Index", Acao(new GalpaoMantenedorasController().Create(new GalpaoMantenedora { IdGalpao = outro.IdGalpao, IdMantenedora = m })));
            // Moving the original link onto the pair just created at 190 is refused.
            Assert.Equal(repetido, Erro(new GalpaoMantenedorasController().Edit(new GalpaoMantenedora { IdGalpaoMantenedora = id, IdGalpao = outro.IdGalpao, IdMantenedora = m })));
        }

        [Fact]
        public void EstruturasSaoListadasPorGalpao()
        {
            var d = new Dados();
            new EstruturasFisicasController().Create(new EstruturaFisica { NomeEstrutura = "Coluna " + d.Sufixo, IdGalpao = d.Galpao.IdGalpao, QuantidadeMaximaCaixas = "3",
                TipoEstrutura = EstruturaFisica.TiposEstrutura.Coluna, NotaEstrutura = EstruturaFisica.NotasEstrutura.Dez });

            var estruturas = new EstruturaFisicaBusiness().ObterDeUmGalpao(d.Galpao.IdGalpao).Select(e => e.NomeEstrutura);
            // The Coluna created here comes before Dados' earlier Estante, so the list is not in
            // insertion order.
            Assert.Equal(new[] { "Coluna " + d.Sufixo, "Estante " + d.Sufixo }, estruturas);
        }

        [Fact]
        public void NomesRepetidosDeClienteESetorValemDentroDaMantenedoraEDoCliente()
        {
            var d = new Dados();
            var outra = new Dados();
            var clientes = new ClientesController();
            // Same client name in the same maintainer is refused.
            Assert.Equal(Duplicado, Erro(clientes.Create(new Cliente { NomeCliente = d.Cliente.NomeCliente, IdMantenedora = d.Mantenedora.IdMantenedora })));
            // The same name under another maintainer saves, so uniqueness is per maintainer.
            Assert.Equal("Index", Acao(new ClientesController().Create(new Cliente { NomeCliente = d.Cliente.NomeCliente, IdMantenedora = outra.Mantenedora.IdMantenedora,
                EmailCliente = "c@c.com", RazaoSocial = "R", CNPJ = "1", TelefoneEmpresarial = "1" })));
            var daOutra = Modelo<List<Cliente>>(clientes.Index(new FormCollection { { "IdMantenedora", outra.Mantenedora.IdMantenedora.ToString() } }));
            // The expected names are sorted with OrderBy, so Index must return the maintainer's
            // clients ordered by name.
            Assert.Equal(new[] { d.Cliente.NomeCliente, outra.Cliente.NomeCliente }.OrderBy(n => n), daOutra.Select(c => c.NomeCliente));

            var setores = new SetoresController();
            // Lower-casing the name does not avoid the clash inside the same client.
            Assert.Equal(Duplicado, Erro(setores.Create(new Setor { NomeSetor = d.Setor.NomeSetor.ToLower(), IdCliente = d.Cliente.IdCliente })));
            Assert.Equal("Index", Acao(new SetoresController().Create(new Setor { NomeSetor = d.Setor.NomeSetor, IdCliente = outra.Cliente.IdCliente })));
            var doCliente = Modelo<List<Setor>>(setores.Index(new FormCollection { { "IdMantenedora", outra.Mantenedora.IdMantenedora.ToString() }, { "IdCliente", outra.Cliente.IdCliente.ToString() } }));
            // The other client now holds its own setor plus the copied name: 2 rows.
            Assert.Equal(2, doCliente.Count);
        }

        [Fact]
        public void ListasEmCascataTrazemSoOsFilhosEUsuarioClienteSoVeOSeuCliente()
        {
            var d = new Dados();
            var segundo = new Cliente { NomeCliente = "Outro " + d.Sufixo, EmailCliente = "c@c.com", IdMantenedora = d.Mantenedora.IdMantenedora, RazaoSocial = "R", CNPJ = "1", TelefoneEmpresarial = "1" };
            new ClienteBusiness().Salvar(segundo);
            string admin;
            // Single throws unless exactly one "admin" user already exists in the database.
            using (var db = new DataContext())
                admin = db.Users.Single(u => u.UserName == "admin").Id;

            // admin sees both clients of the maintainer, in IdCliente order with the later segundo
            // second.
            Assert.Equal(new[] { d.Cliente.IdCliente, segundo.IdCliente }, new ClienteBusiness().ObterDeUmaMantenedora(d.Mantenedora.IdMantenedora, admin).Select(c => c.IdCliente));
            // A Cliente-role user from NovoUsuario is tied to d.Cliente and sees only that client.
            Assert.Equal(new[] { d.Cliente.IdCliente }, new ClienteBusiness().ObterDeUmaMantenedora(d.Mantenedora.IdMantenedora, d.NovoUsuario("Cliente").Id).Select(c => c.IdCliente));
            Assert.Equal(new[] { d.Setor.IdSetor }, new ClienteTipoDocumentoBusiness().CarregaSetores(d.Cliente.IdCliente).Select(s => s.IdSetor));
            // segundo was saved with no setor, so its cascade list is empty.
            Assert.Empty(new ClienteTipoDocumentoBusiness().CarregaSetores(segundo.IdCliente));
        }

        [Fact]
        public void DescritorETipoDeDocumentoRecusamNomeRepetido()
        {
            var d = new Dados();
            Assert.Equal(Duplicado, Erro(new DescritoresController().Create(new Descritor { NomeDescritor = d.Nome.NomeDescritor })));

            var tipos = new TiposDocumentosController();
            var tipo = new TipoDocumento { NomeTipoDocumento = "Ata " + d.Sufixo };
            Assert.Equal("Index", Acao(tipos.Create(tipo)));
            // Leading space and lower case clash with "Ata …" just created.
            Assert.Equal(Duplicado, Erro(tipos.Create(new TipoDocumento { NomeTipoDocumento = " ata " + d.Sufixo })));
            // Saving the type unchanged succeeds.
            Assert.Equal("Index", Acao(new TiposDocumentosController().Edit(new TipoDocumento { IdTipoDocumento = tipo.IdTipoDocumento, NomeTipoDocumento = tipo.NomeTipoDocumento })));
            // The Create GET puts a SelectList of document types in ViewBag.IdTipoDocumento; the
            // new type must be among its items.
            var oferecidos = (SelectList)((ViewResult)new ClientesTiposDocumentosController().Create()).ViewBag.IdTipoDocumento;
            Assert.Contains(oferecidos, i => i.Text == tipo.NomeTipoDocumento);

            tipos.DeleteConfirmed(tipo.IdTipoDocumento);
            Assert.Null(new TipoDocumentoBusiness().ObterUm(tipo.IdTipoDocumento));
        }

        [Fact]
        public void TipoDoSetorRecebeEPerdeDescritoresEExclusaoLevaOsDescritores()
        {
            var d = new Dados();
            var controller = new ClientesTiposDocumentosController();
            var ctd = new ClienteTipoDocumento { IdSetor = d.Setor.IdSetor, IdTipoDocumento = d.ClienteTipoDocumento.IdTipoDocumento, DestinacaoFinal = ClienteTipoDocumento.DestinacoesFinais.Preservar };
            // Create on this controller redirects to Edit, not Index, and fills
            // ctd.IdClienteTipoDocumento, which the next calls use.
            Assert.Equal("Edit", Acao(controller.Create(new FormCollection(), ctd)));

            controller.AdicionarDescritor(new ClienteTipoDocumentoDescritor { IdClienteTipoDocumento = ctd.IdClienteTipoDocumento, IdDescritor = d.Assunto.IdDescritor, Ordem = 1, Requerido = true });
            // A fresh controller's Edit GET returns the type with its descriptor links and each
            // link's Descritor loaded.
            var modelo = Modelo<ClienteTipoDocumento>(new ClientesTiposDocumentosController().Edit(ctd.IdClienteTipoDocumento));
            var descritor = modelo.ClienteTipoDocumentoDescritor.Single();
            Assert.Equal(d.Assunto.NomeDescritor, descritor.Descritor.NomeDescritor);
            Assert.True(descritor.Requerido);

            controller.ExcluirDescritor(descritor.IdClienteTipoDocumentoDescritor, ctd.IdClienteTipoDocumento);
            Assert.Empty(new ClienteTipoDocumentoDescritorBusiness().ObtemTodosDescritoresDoCliente(ctd.IdClienteTipoDocumento));

            // Dados gave this type two descriptor links (Nome and Assunto). The last assert shows
            // deleting the type removes them too.
            controller.DeleteConfirmed(d.ClienteTipoDocumento.IdClienteTipoDocumento);
            Assert.Null(new ClienteTipoDocumentoBusiness().ObterUm(d.ClienteTipoDocumento.IdClienteTipoDocumento));
            Assert.Empty(new ClienteTipoDocumentoDescritorBusiness().ObtemTodosDescritoresDoCliente(d.ClienteTipoDocumento.IdClienteTipoDocumento));
        }

        [Fact]
        public void LoteSalvaSemMudancaERecusaNomeRepetidoSoNaMesmaCaixa()
        {
            var d = new Dados();
            var controller = new LotesController();
            // The box of a lot made by fast entry, so the new lot shares it.
            var idCaixa = new LoteBusiness().ObterUm(d.NovoLote()).IdCaixa;
            var lote = new Lote { IdCaixa = idCaixa, NumeroLote = "9", NomeLote = "Lote " + d.Sufixo };
            Assert.Equal("Index", Acao(controller.Create(lote)));

            // Saving the lot with its own name succeeds. PercentualLoteCheio is stored as the
            // string "50".
            Assert.Equal("Index", Acao(controller.Edit(new Lote { IdLote = lote.IdLote, IdCaixa = idCaixa, NumeroLote = "9", NomeLote = lote.NomeLote, PercentualLoteCheio = "50" })));
            Assert.Equal("50", new LoteBusiness().ObterUm(lote.IdLote).PercentualLoteCheio);
            // The same name in the same box is refused even with a different NumeroLote.
            Assert.Equal(Duplicado, Erro(controller.Create(new Lote { IdCaixa = idCaixa, NumeroLote = "10", NomeLote = lote.NomeLote })));

            // Fast entry names the first lot of every box "1"; this box's "1" saves unchanged.
            var rapido = new LoteBusiness().ObterUm(d.NovoLote());
            Assert.Equal("Index", Acao(new LotesController().Edit(new Lote { IdLote = rapido.IdLote, IdCaixa = rapido.IdCaixa, NumeroLote = "1", NomeLote = "1" })));
            // A second "1" in that box is refused on create.
            Assert.Equal(Duplicado, Erro(new LotesController().Create(new Lote { IdCaixa = rapido.IdCaixa, NumeroLote = "2", NomeLote = "1" })));
        }

        [Fact]
        public void AtividadeECriadaEditadaEExcluida()
        {
            var controller = new AtividadesController();
            // No Dados here, so a Guid keeps the title apart from other runs.
            var atividade = new Atividade { TituloAtividade = "Conferir " + Guid.NewGuid(), DescricaoAtividade = "caixas", DataCriacao = DateTime.Today, StatusAtividade = Atividade.Status.Aberta };
            Assert.Equal("Index", Acao(controller.Create(atividade)));
            // Create filled atividade.IdAtividade, so the same object is reused for the edit.
            atividade.StatusAtividade = Atividade.Status.Concluida;
            controller.Edit(atividade);
            Assert.Equal(Atividade.Status.Concluida, new AtividadeBusiness().ObterUmComIncludes(atividade.IdAtividade).StatusAtividade);

            controller.DeleteConfirmed(atividade.IdAtividade);
            // ObterUmComIncludes returns null once the activity is gone.
            Assert.Null(new AtividadeBusiness().ObterUmComIncludes(atividade.IdAtividade));
        }

        [Fact]
        public void ItemDaFaturaRecalculaOValorNaEdicaoEResponde()
        {
            var d = new Dados();
            // The contract item prices the service at 2.5 per unit.
            var item = new ItensContrato { Valor = 2.5m, Servico = new Servico { Descricao = "Guarda " + d.Sufixo, FormaDeCalculo = Servico.FormaDeCalculoServico.ContagemDeCaixas },
                Contrato = new Contrato { IdCliente = d.Cliente.IdCliente, NumeroContrato = 1, DataVigencia = DateTime.Today } };
            var fatura = new Fatura { Contrato = item.Contrato, PeriodoInicial = DateTime.Today, PeriodoFinal = DateTime.Today };
            using (var db = new DataContext())
            {
                db.ItensContrato.Add(item);
                db.Fatura.Add(fatura);
                // One SaveChanges writes Servico, Contrato, the item and the invoice and fills
                // their keys, which the invoice item below uses.
                db.SaveChanges();
            }
            var novo = new ItensFatura { IdFatura = fatura.IdFatura, IdItensContrato = item.IdItensContrato, Quantidade = 2, Valor = 1, DataLancamento = DateTime.Today };
            // Create answers with a JsonResult whose Data is a MensagemResponse; success must be
            // true.
            Assert.True(((MensagemResponse<bool, string>)((JsonResult)ComUsuario(new ItensFaturaController()).Create(novo)).Data).success);

            // The edit sends Quantidade 4 and no Valor.
            ComUsuario(new ItensFaturaController()).Edit(new ItensFatura { IdItensFatura = novo.IdItensFatura, IdFatura = fatura.IdFatura, IdItensContrato = item.IdItensContrato, Quantidade = 4, DataLancamento = DateTime.Today });
            var lista = Modelo<List<ItensFatura>>(new ItensFaturaController().Index(fatura.IdFatura));
            // Valor comes back as 10 = 4 × 2.5, the contract item's price, so the edit recomputes
            // it rather than keeping the sent value.
            Assert.Equal(10m, lista.Single().Valor);

            ComUsuario(new ItensFaturaController()).DeleteConfirmed(novo.IdItensFatura);
            using (var db = new DataContext())
                Assert.Null(db.ItensFatura.Find(novo.IdItensFatura));
        }

        private static T ComUsuario<T>(T controller) where T : Controller
        {
            var http = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(null)) { User = new ClaimsPrincipal() });
            controller.ControllerContext = new ControllerContext(http, new RouteData(), controller);
            controller.Url = new UrlHelper(new RequestContext(http, new RouteData()));
            return controller;
        }
    }
}
