/*
 * Covers the purge cycle, the inventory and client summary reports, and label and barcode output.
 * The constructor sets an "admin" principal on the current thread, and xUnit builds a new instance
 * for each test. Code that writes to an HTTP response gets a Resposta, whose captured text and
 * bytes the tests then parse. The spreadsheet is read with Open XML, the label HTML with regular
 * expressions, and each embedded PNG by reading its bars back with ZXing. Contexto and Servidor
 * give a controller a response to write to and map "~/" paths onto the OBLEVO.Web folder five
 * levels above the test binaries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using DocumentFormat.OpenXml.Packaging;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using Text = DocumentFormat.OpenXml.Spreadsheet.Text;
using OBLEVO.Data.Business;
using OBLEVO.Data.Business.Specs;
using OBLEVO.Data.Business.Specs.CodigoDeBarras;
using OBLEVO.Entities.Models.Views;
using OBLEVO.Web.Areas.OBLEVO.Controllers;
using Xunit;

namespace OBLEVO.Tests
{
    /// <summary>
    /// Purge, inventory and client summary reports, and the label pages with their Code 128 images.
    /// </summary>
    public class ExpurgoRelatoriosEtiquetasTests
    {
        /// <summary>
        /// The identity has no roles, only the name "admin".
        /// </summary>
        public ExpurgoRelatoriosEtiquetasTests()
        {
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("admin"), new string[0]);
        }

        /// <summary>
        /// A document dated 2010 is due for purge this year and one dated today is not. The old one
        /// goes through each step: listed, sent, seen by a client user, approved and purged.
        /// Afterwards neither list holds it and the inventory shows only the new document.
        /// </summary>
        [Fact]
        public void DocumentoVencidoESolicitadoAprovadoEExpurgado()
        {
            var dados = new Dados();
            int idLote = dados.NovoLote();
            int antigo = dados.NovoDocumento(idLote, "antigo", "x", null, new DateTime(2010, 1, 1));
            int novo = dados.NovoDocumento(idLote, "novo", "x");
            // The purge listing takes the client, department and year as strings.
            string cliente = dados.Cliente.IdCliente.ToString(), setor = dados.Setor.IdSetor.ToString(), ano = DateTime.Today.Year.ToString();
            var documentoBusiness = new DocumentoBusiness();

            Assert.Equal(new[] { antigo }, documentoBusiness.ObtemTodosDoClienteSetorComIncludeParaExpurgo(cliente, setor, ano).Select(d => d.IdDocumento));
            // After sending, the document appears in the client user's list of documents awaiting
            // approval.
            documentoBusiness.EnviarDocumentosParaExpurgo(new[] { antigo });
            var usuario = dados.NovoUsuario("Cliente");
            Assert.Equal(new[] { antigo }, new DocumentoBusiness().ListarDocumentosParaExpurgo(usuario.Id).Select(d => d.IdDocumento));
            // The approval is recorded with the client user's id, and the document then appears in
            // the approved list.
            documentoBusiness.AprovarExpurgo(new[] { antigo }, usuario.Id);
            Assert.Equal(new[] { antigo }, new DocumentoBusiness().ObtemTodosDoClienteSetorAprovadosParaExpurgo(dados.Cliente.IdCliente, dados.Setor.IdSetor).Select(d => d.IdDocumento));
            documentoBusiness.ExpurgarDocumentos(new[] { antigo });

            var depois = new DocumentoBusiness();
            Assert.Empty(depois.ObtemTodosDoClienteSetorComIncludeParaExpurgo(cliente, setor, ano));
            Assert.Empty(depois.ObtemTodosDoClienteSetorAprovadosParaExpurgo(dados.Cliente.IdCliente, dados.Setor.IdSetor));
            // The inventory action answers with a JsonResult whose Data is a List of
            // RelatorioInventarioCliente.
            var tela = (JsonResult)new RelatoriosController().RecuperarListaDocumentosInventario(dados.Mantenedora.IdMantenedora, dados.Cliente.IdCliente, null);
            var inventario = (List<RelatorioInventarioCliente>)tela.Data;
            // The purged document no longer appears in the inventory.
            Assert.Equal(new[] { novo }, inventario.Select(i => i.IdDocumento));
        }

        /// <summary>
        /// A document becomes due in the year of its date plus the current and intermediate terms.
        /// Here that is 2020 + 1 + 1 = 2022.
        /// </summary>
        [Fact]
        public void PrazoVenceNoAnoDoDocumentoMaisPrazoCorrenteEIntermediario()
        {
            var dados = new Dados(); // PrazoCorrente 1 + PrazoIntermediario 1
            dados.NovoDocumento(dados.NovoLote(), "doc", "x", null, new DateTime(2020, 12, 31));
            string cliente = dados.Cliente.IdCliente.ToString(), setor = dados.Setor.IdSetor.ToString();
            var documentoBusiness = new DocumentoBusiness();

            // 2021 is still inside the terms, so nothing is listed.
            Assert.Empty(documentoBusiness.ObtemTodosDoClienteSetorComIncludeParaExpurgo(cliente, setor, "2021"));
            // 2022 is the year the document is due.
            Assert.Single(documentoBusiness.ObtemTodosDoClienteSetorComIncludeParaExpurgo(cliente, setor, "2022"));
            // An empty year lists nothing.
            Assert.Empty(documentoBusiness.ObtemTodosDoClienteSetorComIncludeParaExpurgo(cliente, setor, ""));
        }

        /// <summary>
        /// The inventory exported as a spreadsheet has one header row and one row per document.
        /// Descriptor text is upper-cased and the &lt;B&gt; tags are dropped.
        /// </summary>
        [Fact]
        public void InventarioExportadoComoPlanilha()
        {
            var dados = new Dados();
            dados.NovoDocumento(dados.NovoLote(), "contrato", "aluguel");
            var resposta = new Resposta();

            new ViewsBusiness().ObterDadosRelatorioInventarioExcel(dados.Mantenedora.IdMantenedora, dados.Cliente.IdCliente, 0, 0, resposta);

            // ToArray copies the written bytes, and a new stream starts at position 0. The Bytes
            // stream itself is left at its end after the writes.
            using (var planilha = SpreadsheetDocument.Open(new MemoryStream(resposta.Bytes.ToArray()), false))
            {
                // Each row's Text elements are read directly. The test therefore expects cell text
                // written inside the sheet rather than kept in a shared string table.
                var linhas = planilha.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>()
                    .Select(r => r.Descendants<Text>().Select(t => t.Text).ToArray()).ToList();
                // One header row plus the single document's row.
                Assert.Equal(2, linhas.Count);
                Assert.Equal(new[] { "Cliente", "Setor", "Lote", "Caixa", "Documento" }, linhas[0].Take(5));
                // The first box and its first lot both appear as "1".
                Assert.Equal(new[] { dados.Cliente.NomeCliente, dados.Setor.NomeSetor, "1", "1" }, linhas[1].Take(4));
                // The description column keeps the values upper-cased, as "CONTRATO".
                Assert.Contains("CONTRATO", linhas[1][4]);
                Assert.DoesNotContain("<B>", linhas[1][4]);
            }
        }

        /// <summary>
        /// The summary has one row per lot, including a lot with no documents. The client detail
        /// gives the lowest box, the highest box and the box count.
        /// </summary>
        [Fact]
        public void ResumoTrazUmaLinhaPorLoteComSeusDocumentos()
        {
            var dados = new Dados();
            int idLote = dados.NovoLote();
            dados.NovoDocumento(idLote, "a", "x");
            dados.NovoDocumento(idLote, "b", "x");
            var segundo = new DocumentoBusiness().CriarNovoLoteCliente(dados.Cliente.IdCliente, 1);
            dados.NovoDocumento(segundo.ListaLotes.Last().idLote, "c", "x");
            // A second NovoLote starts box 2 with lot 1 and no documents.
            dados.NovoLote();

            var resumo = new ViewsBusiness().ObterRelatorioResumoCliente(dados.Cliente.IdCliente);
            // Rows read as box/lot:count. Box 1 lot 1 has a and b, box 1 lot 2 has c, and box 2
            // lot 1 is empty.
            Assert.Equal(new[] { "1/1:2", "1/2:1", "2/1:0" }, resumo.Select(r => r.NumeroCaixaCliente + "/" + r.NumeroLote + ":" + r.TotalDocumentos));
            var detalhe = new ClienteBusiness().RetornarDetalheCliente(dados.Cliente.IdCliente);
            // Boxes 1 and 2 give a lowest box of 1, a highest box of 2 and a count of 2.
            Assert.Equal(new[] { 1, 2, 2 }, new[] { detalhe.MenorCaixa, detalhe.MaiorCaixa, detalhe.quantidadeCaixas });
        }

        /// <summary>
        /// Box labels for 1 to 3 with the creation flag set. The boxes are looked up by number
        /// afterwards and found, and each label's code matches the stored one and decodes from its
        /// image.
        /// </summary>
        [Fact]
        public void EtiquetasDasCaixasCriamAsQueFaltamComCodigoLegivel()
        {
            var dados = new Dados();
            var resposta = new Resposta();

            // The template's placeholders are the box number, the department name, the bar code
            // text and the bar code image.
            new ObtemEtiquetasCaixas("<p>[%NUMERO_CAIXA%] [%NOME_SETOR%] [%BARCODE%] [%IMAGEM_BARCODE%]</p>", dados.Cliente.IdCliente, dados.Setor.IdSetor, 1, 3, true, resposta).Executar();

            // Groups capture the box number as a single digit, the bar code text and the PNG's
            // base64 data.
            var etiquetas = Regex.Matches(resposta.Texto.ToString(), @"<p>(\d) " + dados.Setor.NomeSetor + @" (\w+) <img src=""data:image/png;base64,([^""]+)"" ></p>");
            Assert.Equal(new[] { "1", "2", "3" }, etiquetas.Cast<Match>().Select(m => m.Groups[1].Value));
            var caixaBusiness = new CaixaBusiness();
            foreach (Match m in etiquetas)
            {
                // The box exists after the labels are made, and its stored code is the one
                // printed.
                Assert.Equal(m.Groups[2].Value, caixaBusiness.ObtemDeUmClientePorNumeroCaixa(dados.Cliente.IdCliente, int.Parse(m.Groups[1].Value)).CodigoDeBarras);
                // The printed image decodes to the same text as the printed code.
                Assert.Equal(m.Groups[2].Value, LeCode128(new Bitmap(new MemoryStream(Convert.FromBase64String(m.Groups[3].Value)))));
            }
        }

        /// <summary>
        /// With two boxes and a range of 2 to 3, only box 2 gets a label. The controller writes
        /// through Contexto's Response into resposta.
        /// </summary>
        [Fact]
        public void EtiquetasDeUmIntervaloSaoAsDasCaixasDoClienteNele()
        {
            var dados = new Dados();
            dados.NovoLote();
            dados.NovoLote();
            var resposta = new Resposta();
            var controller = new EtiquetasController();
            // The controller needs a ControllerContext for Response and Server, so it gets
            // Contexto around resposta.
            controller.ControllerContext = new ControllerContext(new Contexto(resposta), new RouteData(), controller);

            controller.GerarEtiquetasCaixas(dados.Cliente.IdCliente, dados.Setor.IdSetor, 2, 3);

            // Box 3 does not exist, and no label is made for it here.
            Assert.Equal(new[] { "Caixa 2" }, Regex.Matches(resposta.Texto.ToString(), @"Caixa \d+").Cast<Match>().Select(m => m.Value));
            Assert.Contains(dados.Cliente.NomeCliente, resposta.Texto.ToString());
        }

        /// <summary>
        /// A lot label is made for each lot of each box in the range that exists. Box 1 has two
        /// lots, and boxes 2 and 3 don't exist.
        /// </summary>
        [Fact]
        public void EtiquetasDeLoteUmaPorLoteDasCaixasExistentes()
        {
            var dados = new Dados();
            dados.NovoLote();
            new DocumentoBusiness().CriarNovoLoteCliente(dados.Cliente.IdCliente, 1);
            var resposta = new Resposta();

            new ObtemEtiquetasLote("[%NUMERO_CAIXA%]-[%NUMERO_LOTE%];", dados.Cliente.IdCliente, dados.Setor.IdSetor, 1, 3, resposta).Executar();

            // Box-lot pairs in order: box 1 lot 1, then box 1 lot 2.
            Assert.Equal("1-1;1-2;", resposta.Texto.ToString());
        }

        /// <summary>
        /// A standard sheet fills each TextBarcode placeholder with a different code. A custom
        /// sheet repeats a two-cell row template inside the body placeholder.
        /// </summary>
        [Fact]
        public void FolhasDeCodigosNovosPadraoEPersonalizada()
        {
            var dados = new Dados();
            var padrao = new Resposta();
            var modelo = string.Concat(Enumerable.Range(1, 15).Select(i => "[%TextBarcode" + i + "%];"));
            new ObtemTemplateCodigoDeBarras(modelo, padrao).Executar();
            // The 15 placeholders get 15 distinct codes.
            Assert.Equal(15, padrao.Texto.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct().Count());

            var personalizada = new Resposta();
            new ObtemTemplateCodigoDeBarrasPersonalizado("<table>[%CORPO_ETIQUETAS%]</table>", "<tr><td>[%Cliente1%] [%TextBarcode1%]</td><td>[%Cliente2%] [%TextBarcode2%]</td></tr>",
                1, 2, dados.Cliente.IdCliente, 2, personalizada).Executar();
            // Four cells, each with the client's name and an eight-character code, which is two
            // rows of the two-cell template.
            Assert.Equal(4, Regex.Matches(personalizada.Texto.ToString(), "<td>" + dados.Cliente.NomeCliente + @" \w{8}</td>").Count);
        }

        [Fact]
        public void CodigoDeBarrasDesenhaOTextoEmCode128()
        {
            // Mixed case, digits and punctuation must survive drawing and reading back.
            var imagem = (Bitmap)CodigoBarra.Criar(CodigoBarra.Tipo.Barcode128).DesenharImagem(Color.Black, Color.White, "Ab-12.z9");
            Assert.Equal("Ab-12.z9", LeCode128(imagem));
        }

        /// <summary>The text of the Code 128 bar code in the image, read by ZXing.</summary>
        private static string LeCode128(Bitmap imagem)
        {
            // Reading is restricted to CODE_128.
            var leitor = new ZXing.BarcodeReader { Options = { PossibleFormats = new[] { ZXing.BarcodeFormat.CODE_128 } } };
            return leitor.Decode(imagem).Text;
        }

        /// <summary>A request whose files are the web root's and whose response is kept.</summary>
        private class Contexto : HttpContextBase
        {
            /// <summary>
            /// The response given to the controller, which is a Resposta in these tests.
            /// </summary>
            private readonly HttpResponseBase resposta;
            public Contexto(HttpResponseBase resposta) { this.resposta = resposta; }
            public override HttpResponseBase Response { get { return resposta; } }
            /// <summary>
            /// Each access to Server returns a new Servidor.
            /// </summary>
            public override HttpServerUtilityBase Server { get { return new Servidor(); } }
        }

        private class Servidor : HttpServerUtilityBase
        {
            public override string MapPath(string path)
            {
                // The leading "~" and "/" are trimmed so Path.Combine doesn't treat the path as
                // rooted and drop the folder before it.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../OBLEVO.Web/", path.TrimStart('~', '/'));
            }
        }

        /// <summary>Keeps what the program writes to the response.</summary>
        private class Resposta : HttpResponseBase
        {
            /// <summary>
            /// Everything passed to Write, in order.
            /// </summary>
            public readonly StringBuilder Texto = new StringBuilder();
            /// <summary>
            /// Everything passed to BinaryWrite, such as the spreadsheet's bytes.
            /// </summary>
            public readonly MemoryStream Bytes = new MemoryStream();
            public override string ContentType { get; set; }
            public override string Charset { get; set; }
            /// <summary>
            /// Code that reads ContentEncoding before setting it gets UTF-8.
            /// </summary>
            public override Encoding ContentEncoding { get; set; } = Encoding.UTF8;
            /// <summary>
            /// Clearing does nothing, so text already captured is kept.
            /// </summary>
            public override void Clear() { }
            public override void ClearContent() { }
            public override void ClearHeaders() { }
            public override void AddHeader(string name, string value) { }
            /// <summary>
            /// Only Write and BinaryWrite keep anything; the other members are no-ops.
            /// </summary>
            public override void Write(string s) { Texto.Append(s); }
            public override void BinaryWrite(byte[] buffer) { Bytes.Write(buffer, 0, buffer.Length); }
            public override void Flush() { }
            /// <summary>
            /// End does nothing, so code that ends the response returns normally and the test goes
            /// on.
            /// </summary>
            public override void End() { }
        }
    }
}
