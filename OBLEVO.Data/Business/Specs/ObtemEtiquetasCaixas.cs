using System;
using System.Drawing;
using System.Text;
using System.Web;

using OBLEVO.Data.Business.Specs.CodigoDeBarras;
using OBLEVO.Entities.Models;

namespace OBLEVO.Data.Business.Specs
{
    /// <summary>
    /// Etiquetas das caixas caixaInicial a caixaFinal de um cliente, enviadas como anexo HTML.
    /// O template é a marcação de uma etiqueta, repetida e preenchida uma vez por caixa:
    /// [%IMAGEM_BARCODE%] imagem do código de barras da caixa; [%BARCODE%] texto do código;
    /// [%NUMERO_CAIXA%] número da caixa; [%NOME_CLIENTE%] nome do cliente; [%NOME_SETOR%] nome do
    /// setor. Com criarCaixas as caixas que faltam são criadas; sem ele são puladas. A caixa sem
    /// código de barras recebe um novo, que é gravado nela.
    /// </summary>
    public class ObtemEtiquetasCaixas : ISpec
    {
        private string HtmlTemplate { get; set; }
        private int IdCliente { get; set; }
        private int IdSetor { get; set; }
        private int CaixaInicial { get; set; }
        private int CaixaFinal { get; set; }
        private bool CriarCaixas { get; set; }
        private HttpResponseBase Response { get; set; }

        public ObtemEtiquetasCaixas(string htmlTemplate, int idCliente, int idSetor, int caixaInicial, int caixaFinal, bool criarCaixas, HttpResponseBase response)
        {
            HtmlTemplate = htmlTemplate;
            IdCliente = idCliente;
            IdSetor = idSetor;
            CaixaInicial = caixaInicial;
            CaixaFinal = caixaFinal;
            CriarCaixas = criarCaixas;
            Response = response;
        }

        public void Executar()
        {
            var caixaBusiness = new CaixaBusiness();
            var documentoBusiness = new DocumentoBusiness();
            var codeBarBusiness = new CodigoDeBarrasBusiness();
            string nomeCliente = new ClienteBusiness().ObterUm(IdCliente).NomeCliente;
            string nomeSetor = ObtemNomeSetor(IdSetor);
            var etiquetas = new StringBuilder();

            for (int numeroCaixa = CaixaInicial; numeroCaixa <= CaixaFinal; numeroCaixa++)
            {
                var caixa = caixaBusiness.ObtemDeUmClientePorNumeroCaixa(IdCliente, numeroCaixa);
                if (caixa == null)
                {
                    if (!CriarCaixas)
                        continue;
                    documentoBusiness.CriarNovaCaixaCliente(IdCliente, numeroCaixa);
                    caixa = caixaBusiness.ObtemDeUmClientePorNumeroCaixa(IdCliente, numeroCaixa);
                }

                if (string.IsNullOrEmpty(caixa.CodigoDeBarras))
                {
                    caixa.CodigoDeBarras = codeBarBusiness.ObterUmNovo();
                    caixaBusiness.Salvar(caixa);
                }

                etiquetas.Append(PreencheEtiqueta(HtmlTemplate, caixa.CodigoDeBarras, nomeCliente, nomeSetor, caixa.NumeroCaixa));
            }

            EnviaEtiquetas(Response, "EtiquetaCaixa", etiquetas.ToString());
        }

        /// <summary>
        /// The sector only names the label; boxes belong to the client, not to a sector.
        /// </summary>
        internal static string ObtemNomeSetor(int idSetor)
        {
            Setor setor = new SetorBusiness().ObterUm(idSetor);
            return setor != null ? setor.NomeSetor : "";
        }

        internal static string PreencheEtiqueta(string htmlTemplate, string codigoBarras, string nomeCliente, string nomeSetor, int numeroCaixa)
        {
            string base64String = CodigoBarra.Criar(CodigoBarra.Tipo.Barcode128).Base64String(Color.Black, Color.White, codigoBarras);

            return htmlTemplate
                .Replace("[%IMAGEM_BARCODE%]", string.Format("<img src=\"data:image/png;base64,{0}\" >", base64String))
                .Replace("[%BARCODE%]", HttpUtility.HtmlEncode(codigoBarras))
                .Replace("[%NUMERO_CAIXA%]", numeroCaixa.ToString())
                .Replace("[%NOME_CLIENTE%]", HttpUtility.HtmlEncode(nomeCliente))
                .Replace("[%NOME_SETOR%]", HttpUtility.HtmlEncode(nomeSetor));
        }

        /// <summary>
        /// Writes the labels to the response as an HTML attachment and ends it.
        /// </summary>
        internal static void EnviaEtiquetas(HttpResponseBase response, string nomeArquivo, string html)
        {
            response.Clear();
            response.ClearContent();
            response.ClearHeaders();

            response.ContentType = "application/html";
            response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}_{1}.html", nomeArquivo, DateTime.Now.ToString("ddMMyyyy_HHmm")));

            response.Write(html);

            response.Flush();
            response.End();
        }
    }
}
