/*
 * Each test builds its own fixture with a new Dados and drives DocumentoBusiness and the
 * controllers as the screens do. It reads every result back through a fresh business object. Entry
 * follows one order: a box for the client, then a lot in that box, then documents in the lot. The
 * tests then check how descriptor values reach the document's description, how a posted Edit form
 * is paired up, which roles reach which actions and how a user's departments limit what they see.
 * Blank search values are also checked.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using OBLEVO.Data.Business;
using OBLEVO.Data.Business.Specs;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;
using OBLEVO.Web.Areas.OBLEVO.Controllers;
using Xunit;

namespace OBLEVO.Tests
{
    /// <summary>
    /// The document screens' paths: fast entry by box and lot, the client's list, availability,
    /// attachments and the search rules that BancoDeDadosTests leaves out.
    /// </summary>
    public class DocumentosTests
    {
        /// <summary>
        /// Fast entry end to end. Two documents go into one new lot, Ana first and Rui second. Ana
        /// is read back, one descriptor is changed and she is saved again under her own id. Rui is
        /// then deleted.
        /// </summary>
        [Fact]
        public void EntradaRapidaCriaCaixaLoteEDocumentosEEditaSemPerderAData()
        {
            var dados = new Dados();
            var negocio = new DocumentoBusiness();
            var caixa = negocio.CriarNovaCaixaCliente(dados.Cliente.IdCliente);
            // CriarNovoLoteCliente takes the box number as an int, so NumeroCaixa is converted.
            // The test takes the last entry of the returned ListaLotes as the lot it just made.
            var idLote = negocio.CriarNovoLoteCliente(dados.Cliente.IdCliente, Convert.ToInt32(caixa.NumeroCaixa)).ListaLotes.Last().idLote;
            var primeiro = dados.NovoDocumento(idLote, "Ana", "contrato", null, new DateTime(2020, 2, 3));
            var segundo = dados.NovoDocumento(idLote, "Rui", "recibo");

            var lote = new DocumentoBusiness().ObterListaDocumentosPorLote(idLote);
            // The lot lists its newest document first but keeps the insertion sequence on each
            // one: Rui comes first with 2, then Ana with 1.
            Assert.Equal(new[] { segundo, primeiro }, lote.Select(d => d.IdDocumento));
            Assert.Equal(new[] { 2, 1 }, lote.Select(d => d.SequencialDocumentoLote));

            var lido = new DocumentoBusiness().ObterDocumentoComDescritores(primeiro);
            Assert.Equal("2020-02-03", lido.DataDocumento);
            // Descriptor values are read back upper-cased: "Ana" is stored as "ANA".
            Assert.Equal("ANA", lido.Descritores.Single(d => d.idDescritor == dados.Nome.IdDescritor).ValorDescritor);
            // The edit posts descriptor values keyed by the descriptor id's text, which is the
            // same shape the entry path takes. Only the Assunto value is replaced.
            var valores = lido.Descritores.ToDictionary(d => d.idDescritor.ToString(), d => d.ValorDescritor);
            valores[dados.Assunto.IdDescritor.ToString()] = "aditivo";
            new DocumentoBusiness().InserirDocumento(primeiro, idLote, dados.Cliente.IdCliente, dados.Setor.IdSetor,
                DateTime.Parse(lido.DataDocumento), lido.IdTipoDocumento, valores);

            var editado = new DocumentoBusiness().ObterUmComIncludes(primeiro);
            // The date survived the string round trip: 3 Feb 2020 is read back as 3 Feb 2020.
            Assert.Equal(new DateTime(2020, 2, 3), editado.DataDoDocumento);
            // The description is rebuilt from the new values, each upper-cased and wrapped in <B>.
            Assert.Contains("<B>ADITIVO</B>", editado.DescricaoDocumento);

            new DocumentoBusiness().ExcluirDocumento(segundo);
            // After Rui is deleted, Ana is the only document left in the lot.
            Assert.Equal(new[] { primeiro }, new DocumentoBusiness().ObterListaDocumentosPorLote(idLote).Select(d => d.IdDocumento));
        }

        /// <summary>
        /// A value with a comma, an ampersand or an accent must come through whole, both in the
        /// description and when an edit posts the values back.
        /// </summary>
        [Fact]
        public void ValoresDosDescritoresComVirgulaEAcentoSaoLidosInteiros()
        {
            var dados = new Dados();
            var id = dados.NovoDocumento(dados.NovoLote(), "Certidão", "a & b");
            // The description is passed through WebUtility.HtmlDecode before matching. The checks
            // therefore hold whether or not "&" and "Ã" are stored as entities.
            var descricao = WebUtility.HtmlDecode(new DocumentoBusiness().ObterUm(id).DescricaoDocumento);
            Assert.Contains("<B>CERTIDÃO</B>", descricao);
            Assert.Contains("<B>A & B</B>", descricao);

            // Documentos/Edit posts one name and one value for each descriptor.
            var form = new FormCollection();
            // FormCollection is a NameValueCollection, so its indexer joins the two values under
            // item.ValorCampo with commas, as "Rua A, 10,lote 8". The comma inside the first value
            // tests that Edit still pairs each value whole with its descriptor by position.
            form.Add("item.Descritor.NomeDescritor", dados.Nome.NomeDescritor);
            form.Add("item.ValorCampo", "Rua A, 10");
            form.Add("item.Descritor.NomeDescritor", dados.Assunto.NomeDescritor);
            form.Add("item.ValorCampo", "lote 8");
            new DocumentosController().Edit(new DocumentoBusiness().ObterUm(id), form);
            // The stored field rows are keyed by descriptor id so each value can be checked
            // against its own descriptor.
            var valores = new CampoDocumentoBusiness().ObtemTodosComIncludeDoDescritor(id).ToDictionary(c => c.IdDescritor, c => c.ValorCampo);
            Assert.Equal("Rua A, 10", valores[dados.Nome.IdDescritor]);
            Assert.Equal("lote 8", valores[dados.Assunto.IdDescritor]);
        }

        /// <summary>
        /// With no description posted, Edit must rebuild it. A document whose type has descriptors
        /// gets the posted values. A document whose type has none gets an empty string.
        /// </summary>
        [Fact]
        public void EditSemDescricaoNoFormularioARefazDosDescritoresOuDeixaVazia()
        {
            var dados = new Dados();
            var rapido = dados.NovoDocumento(dados.NovoLote(), "Ana", "contrato");
            // A new document type with no descriptors linked to it. It gives the second document
            // nothing to build a description from.
            var tipo = new TipoDocumento { NomeTipoDocumento = "Sem descritores " + dados.Sufixo };
            new TipoDocumentoBusiness().Salvar(tipo);
            // The type is tied to the fixture's department with a one-year current term, a
            // one-year intermediate term and final destination Eliminar.
            var semDescritores = new ClienteTipoDocumento { IdTipoDocumento = tipo.IdTipoDocumento, IdSetor = dados.Setor.IdSetor, PrazoCorrente = 1, PrazoIntermediario = 1,
                DestinacaoFinal = ClienteTipoDocumento.DestinacoesFinais.Eliminar };
            new ClienteTipoDocumentoBusiness().Salvar(semDescritores);
            var criado = new Documento { IdCliente = dados.Cliente.IdCliente, IdSetor = dados.Setor.IdSetor, IdClienteTipoDocumento = semDescritores.IdClienteTipoDocumento,
                IdLote = new DocumentoBusiness().ObterUm(rapido).IdLote, DataDoDocumento = new DateTime(2020, 1, 1) };
            // Created through the controller with an empty form, so the new document has no field
            // values.
            new DocumentosController().Create(criado, new FormCollection());

            // Documentos/Edit posts no description: the bound document has none.
            var form = new FormCollection();
            form.Add("item.Descritor.NomeDescritor", dados.Nome.NomeDescritor);
            form.Add("item.ValorCampo", "R&D 2");
            form.Add("item.Descritor.NomeDescritor", dados.Assunto.NomeDescritor);
            form.Add("item.ValorCampo", "");
            // The fast-entry document gets the form with "R&D 2" for Nome and a blank Assunto. The
            // descriptor-less one gets an empty form.
            foreach (var (id, formulario) in new[] { (rapido, form), (criado.IdDocumento, new FormCollection()) })
            {
                var postado = new DocumentoBusiness().ObterUm(id);
                postado.DescricaoDocumento = null;
                // A redirect shows that each edit was accepted.
                Assert.IsType<RedirectToRouteResult>(new DocumentosController().Edit(postado, formulario));
            }

            // The rebuilt description keeps "R&D 2". Its ampersand and space survive, and it is
            // already upper case.
            Assert.Contains("R&D 2", new DocumentoBusiness().ObterUm(rapido).DescricaoDocumento);
            // With no descriptors, the description is an empty string, not null.
            Assert.Equal("", new DocumentoBusiness().ObterUm(criado.IdDocumento).DescricaoDocumento);
        }

        /// <summary>
        /// Refusals on entry: a blank mandatory descriptor, a future date and a full box. A lot
        /// left with no documents is reported as empty.
        /// </summary>
        [Fact]
        public void EntradaRapidaRecusaObrigatorioVazioDataFuturaECaixaCheiaEApontaLoteVazio()
        {
            var dados = new Dados();
            // Before any lot exists, the proposal for the client's next box is "Caixa 1".
            var proxima = new ObtemNovaCaixa(dados.Cliente, new DocumentoBusiness(), "");
            proxima.Executar();
            Assert.Equal("Caixa 1", proxima.Retorno.Descricao);

            var idLote = dados.NovoLote();
            // The fixture treats Nome as mandatory, so a blank name is refused with this exact
            // message.
            Assert.Equal("Descritor Obrigatório não preenchido", Assert.Throws<Exception>(() => dados.NovoDocumento(idLote, "", "sem nome")).Message);
            // A date of tomorrow is refused even though the other values are valid.
            Assert.Equal("A Data Não pode ser maior que a data atual.", Assert.Throws<Exception>(() => dados.NovoDocumento(idLote, "Ana", "", null, DateTime.Now.AddDays(1))).Message);
            // Neither refused document left a row in the lot.
            Assert.Empty(new DocumentoBusiness().ObterListaDocumentosPorLote(idLote));
            // The lot from NovoLote now has no documents, so it is the only empty lot listed for
            // the client.
            Assert.Equal(new[] { idLote }, new LoteBusiness().ObterLotesVazios(dados.Cliente.IdCliente).Select(l => l.IdLote));

            // NovoLote put the first lot in box 1, and these two calls bring box 1 to three lots.
            new DocumentoBusiness().CriarNovoLoteCliente(dados.Cliente.IdCliente, 1);
            new DocumentoBusiness().CriarNovoLoteCliente(dados.Cliente.IdCliente, 1);
            // A fourth lot in box 1 is refused with this message.
            Assert.Equal("Caixa Cheia. É Necessário criar uma nova Caixa.",
                Assert.Throws<Exception>(() => new DocumentoBusiness().CriarNovoLoteCliente(dados.Cliente.IdCliente, 1)).Message);
        }

        /// <summary>
        /// A client user sees only documents from the departments ticked on their account. This
        /// holds in the client's list and in the search.
        /// </summary>
        [Fact]
        public void UsuarioClienteVeOsPropriosDocumentosSoDosSeusSetores()
        {
            var dados = new Dados();
            var idLote = dados.NovoLote();
            var doSetor = dados.NovoDocumento(idLote, "Ana", "contrato");
            var outroSetor = new Setor { NomeSetor = "Outro " + dados.Sufixo, IdCliente = dados.Cliente.IdCliente };
            new SetorBusiness().Salvar(outroSetor);
            // Descriptor values are keyed by the descriptor id's text, here only Nome = "Rui".
            var rui = new Dictionary<string, string> { [dados.Nome.IdDescritor.ToString()] = "Rui" };
            // Id 0 creates a new document: same lot and client, but in the other department.
            var doOutro = new DocumentoBusiness().InserirDocumento(0, idLote, dados.Cliente.IdCliente, outroSetor.IdSetor, DateTime.Today,
                dados.ClienteTipoDocumento.IdClienteTipoDocumento, rui);
            // The first assertions show the new client user starting with access to dados.Setor
            // only.
            var usuario = dados.NovoUsuario("Cliente");
            // The queries are lambdas so they run again after the user's departments change. The
            // nulls leave the list's other filters unset.
            Func<IEnumerable<int>> lista = () => new DocumentoBusiness().ObtemTodosDoClienteComInclude(dados.Cliente.IdCliente, null, null, null, null, usuario.Id).Select(d => d.IdDocumento);
            Func<IEnumerable<int>> pesquisa = () => new DocumentoBusiness().PesquisaDeDocumentos(dados.Cliente.IdCliente, outroSetor.IdSetor,
                dados.ClienteTipoDocumento.IdClienteTipoDocumento, usuario.Id, rui).Select(d => d.IdDocumento);

            Assert.Equal(new[] { doSetor }, lista());
            Assert.Empty(pesquisa());
            // The overload taking a lot id also finds nothing in the other department for this
            // user.
            var auditoria = new DocumentoBusiness().PesquisaDeDocumentos(dados.Cliente.IdCliente, outroSetor.IdSetor, usuario.Id, idLote);
            Assert.Empty(auditoria);

            // Usuarios/Edit with only the other department ticked
            using (var db = new DataContext())
                new UsuariosController().Edit(db.Users.AsNoTracking().Single(u => u.Id == usuario.Id), new[] { outroSetor.IdSetor }, "Cliente");
            // Ticking only the other department replaces the user's set rather than adding to it.
            // doSetor drops out of the list and doOutro appears in both queries.
            Assert.Equal(new[] { doOutro }, lista());
            Assert.Equal(new[] { doOutro }, pesquisa());
        }

        /// <summary>
        /// Checks each action's authorization by role. Dados.Autorizado is given the parameter
        /// types so it picks the right overload.
        /// </summary>
        [Fact]
        public void SoAEquipeExcluiDocumentosEAnexosEOClienteNaoLancaNemApaga()
        {
            var controller = new DocumentosController();
            // IncluirDocumento's parameter types, used to find its overload for Digitador and
            // Cliente.
            var inclusao = new[] { typeof(int), typeof(int), typeof(int), typeof(int), typeof(DateTime), typeof(int), typeof(IDictionary<string, string>) };
            // Administrador and Funcionário may delete a document and remove an attachment.
            foreach (var role in new[] { "Administrador", "Funcionário" })
                Assert.True(Dados.Autorizado(controller, role, "DeleteConfirmed", typeof(int)) && Dados.Autorizado(controller, role, "RemoveFile", typeof(string)));
            // Digitador may do neither.
            Assert.False(Dados.Autorizado(controller, "Digitador", "DeleteConfirmed", typeof(int)) || Dados.Autorizado(controller, "Digitador", "RemoveFile", typeof(string)));
            // Digitador may still take a document out of a lot and put one in.
            Assert.True(Dados.Autorizado(controller, "Digitador", "ExcluirDocumento", typeof(int), typeof(int)) && Dados.Autorizado(controller, "Digitador", "IncluirDocumento", inclusao));

            // Cliente may call none of the four actions.
            foreach (var (acao, parametros) in new[] { ("DeleteConfirmed", new[] { typeof(int) }), ("ExcluirDocumento", new[] { typeof(int), typeof(int) }),
                ("IncluirDocumento", inclusao), ("RemoveFile", new[] { typeof(string) }) })
                Assert.False(Dados.Autorizado(controller, "Cliente", acao, parametros), acao);
            // Cliente may still view a document's details.
            Assert.True(Dados.Autorizado(controller, "Cliente", "Details", typeof(int?)));
        }

        /// <summary>
        /// A document that was never sent out has no current holder, so availability gives null.
        /// </summary>
        [Fact]
        public void DocumentoQueNuncaSaiuNaoTemQuemOTenha()
        {
            var dados = new Dados();
            var id = dados.NovoDocumento(dados.NovoLote(), "Ana", "contrato");

            Assert.Null(new HistoricoBusiness().VerificaDisponibilidadeDocumento(id));
        }

        /// <summary>
        /// Attachments are listed per document and flagged in the lot listing. Removal is by file
        /// name. When several are saved, the one that is fetched is checked.
        /// </summary>
        [Fact]
        public void AnexoListadoDoDocumentoERemovidoPeloNome()
        {
            var dados = new Dados();
            var id = dados.NovoDocumento(dados.NovoLote(), "Ana", "contrato");
            var arquivo = "anexo" + dados.Sufixo + ".txt";
            // Only the attachment record is saved here. Arquivo and Descricao both hold the
            // suffixed name, so the test's files don't clash by name.
            new DocumentoDigitalBusiness().Salvar(new DocumentoDigital { IdDocumento = id, Arquivo = arquivo, Descricao = arquivo, DataCriacao = DateTime.Now });

            Assert.Equal(new[] { arquivo }, new DocumentoDigitalBusiness().ObtemListaDeUmDocumento(id).Select(a => a.Arquivo));
            // The lot listing marks the document as having an attachment.
            Assert.True(new DocumentoBusiness().ObterListaDocumentosPorLote(new DocumentoBusiness().ObterUm(id).IdLote).Single().TemAnexo);

            // The attachment is removed by its file name, not by the document's id.
            new DocumentoBusiness().RemoverDocumentoDigital(arquivo);
            Assert.Empty(new DocumentoDigitalBusiness().ObtemListaDeUmDocumento(id));

            // With two copies, the download takes the latest.
            foreach (var nome in new[] { "a" + arquivo, "b" + arquivo })
                new DocumentoDigitalBusiness().Salvar(new DocumentoDigital { IdDocumento = id, Arquivo = nome, Descricao = nome, DataCriacao = DateTime.Now });
            // The "b" copy is saved second, and it is the one returned.
            Assert.Equal("b" + arquivo, new DocumentoDigitalBusiness().ObtemUmDeUmDocumento(id).Arquivo);
        }

        /// <summary>
        /// A search whose descriptor values are all blank returns every document of that type in
        /// the department. Purged documents are left out, and so are another client's documents
        /// with the same values.
        /// </summary>
        [Fact]
        public void PesquisaSemValoresTrazOTipoDoSetorMenosOsExpurgados()
        {
            var dados = new Dados();
            var idLote = dados.NovoLote();
            var ana = dados.NovoDocumento(idLote, "Ana", "contrato");
            var expurgado = dados.NovoDocumento(idLote, "Rui", "recibo");
            // The Rui document is purged, so it must not appear in the results.
            new DocumentoBusiness().ExpurgarDocumentos(new[] { expurgado });
            // A second fixture with its own client holds a matching "Ana" document. The search
            // must not return it.
            var outros = new Dados();
            outros.NovoDocumento(outros.NovoLote(), "Ana", "contrato");

            // Every value is blank, including the one under the extra key "99999", so none of them
            // narrows the search.
            var vazios = new Dictionary<string, string> { [dados.Nome.IdDescritor.ToString()] = "", ["99999"] = "" };
            var achados = new DocumentoBusiness().PesquisaDeDocumentos(dados.Cliente.IdCliente, dados.Setor.IdSetor,
                dados.ClienteTipoDocumento.IdClienteTipoDocumento, "", vazios);

            Assert.Equal(new[] { ana }, achados.Select(d => d.IdDocumento));
            // The one document found reports Emprestado as 0, and it was never sent out.
            Assert.Equal(0, achados.Single().Emprestado);
        }
    }
}
