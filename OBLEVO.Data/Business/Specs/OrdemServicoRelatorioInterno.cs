/*
 * Produces the internal HTML report of a service order. The order id is drawn as a Code 128
 * barcode and written into the page template together with the order number and type. One copy of
 * the row template is then filled per order item, and the joined rows replace
 * [%LINHA_OS_CLIENTE%]. Client, sector and address tags are filled from the items' documents along
 * the way. The result is left in retorno, and the stored response is never written to.
 */
using System;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;

using OBLEVO.Data.Business.Specs.CodigoDeBarras;
using OBLEVO.Entities.Models;

namespace OBLEVO.Data.Business.Specs
{
    public class OrdemServicoRelatorioInterno : ISpec
	{
		private OrdemServico OS { get; set; }
		private string HtmlTemplate { get; set; }
		private string HtmlTemplateLinha { get; set; }
        private HttpResponseBase Response { get; set; }
        public string retorno { get; set; }
		
		public OrdemServicoRelatorioInterno(OBLEVO.Entities.Models.OrdemServico os, string htmlTemplate, string htmlTemplateLinha, 
            System.Web.HttpResponseBase response)
		{
            OS = os;
            HtmlTemplate = htmlTemplate;
            HtmlTemplateLinha = htmlTemplateLinha;
            Response = response;
		}
		
		public void Executar()
		{
            string base64StringOS = CodigoBarra.Criar(CodigoBarra.Tipo.Barcode128).Base64String(Color.Black, Color.White, OS.IdOrdemServico.ToString());
            string replaceBodyOS = string.Format("<img src=\"data:image/png;base64,{0}\" >", base64StringOS);
            HtmlTemplate = HtmlTemplate.Replace("[%CODIGO_BARRAS_OS%]", replaceBodyOS);

            // Numero OS
            HtmlTemplate = HtmlTemplate.Replace("[%NUMERO_OS%]", OS.IdOrdemServico.ToString());
            // Any type other than Pedido is shown as Devolução.
            HtmlTemplate = HtmlTemplate.Replace("[%TIPO_OS%]", OS.TipoOrdemServico == OBLEVO.Entities.Models.OrdemServico.TiposOrdemServicos.Pedido ? "Pedido" : "Devolução");

            string linhas = "";
            // Linhas OS Cliente
            DocumentoBusiness business = new DocumentoBusiness();
            foreach (ItemOrdemServico itemOrdemServico in OS.ItemOrdemServico) {

                string htmlItemOS = HtmlTemplateLinha;

                // codigo de barras
                if (! string.IsNullOrEmpty(itemOrdemServico.Documento.CodeDeBarrasDocumento)) {
                    string base64String = CodigoBarra.Criar(CodigoBarra.Tipo.Barcode128).Base64String(Color.Black, Color.White, itemOrdemServico.Documento.CodeDeBarrasDocumento);
                    string replaceBody = string.Format("<img src=\"data:image/png;base64,{0}\" >", base64String);
                    htmlItemOS = htmlItemOS.Replace("[%IMAGEM_BARCODE%]", replaceBody);
                    htmlItemOS = htmlItemOS.Replace("[%BARCODE%]", HttpUtility.HtmlEncode(itemOrdemServico.Documento.CodeDeBarrasDocumento));
                }
                else {
                    htmlItemOS = htmlItemOS.Replace("[%IMAGEM_BARCODE%]", "");
                    htmlItemOS = htmlItemOS.Replace("[%BARCODE%]", "");
                }

                htmlItemOS = htmlItemOS.Replace("[%SEQUENCIAL_DOCUMENTO%]", itemOrdemServico.Documento.SequencialNoLote.ToString());
                htmlItemOS = htmlItemOS.Replace("[%DESCRITORES_DOCUMENTO%]", business.ObterDescricaoCompletaDocumento(itemOrdemServico.IdDocumento).ToString());

                htmlItemOS = htmlItemOS.Replace("[%LOCAL_DOCUMENTO%]", "Caixa: " + HttpUtility.HtmlEncode(itemOrdemServico.Documento.Lote.Caixa.NumeroCaixa) + "<br>Lote: " + HttpUtility.HtmlEncode(itemOrdemServico.Documento.Lote.NomeLote));
                // Item notes are encoded so that markup characters in them appear as text.
                htmlItemOS = htmlItemOS.Replace("[%OBSERVACAO_OS%]", HttpUtility.HtmlEncode(itemOrdemServico.ObservacaoEntrega));

                // This runs for every item, but the first call consumes the tags, so the page
                // shows the client, sector and address of the first item and later calls find
                // nothing to replace. With no items these tags stay in the output unreplaced.
                this.AtualizaDadosCliente(itemOrdemServico.Documento.Cliente, itemOrdemServico.Documento.Setor);

                linhas = linhas + htmlItemOS;
            }

            // An order with no items turns this placeholder into an empty string.
            HtmlTemplate = HtmlTemplate.Replace("[%LINHA_OS_CLIENTE%]", linhas);

            this.retorno = HtmlTemplate;
		}

        /// <summary>
        /// Replaces the page-level client tags, writing "-" when the client, the sector or the
        /// client's address is null. The address reads as street, a comma, then the number, for
        /// example "Rua A, 10".
        /// </summary>
        private void AtualizaDadosCliente(Cliente cliente, Setor setor)
        {
            HtmlTemplate = HtmlTemplate.Replace("[%NOME_CLIENTE%]", (cliente != null ? HttpUtility.HtmlEncode(cliente.NomeCliente) : "-")); 
            HtmlTemplate = HtmlTemplate.Replace("[%NOME_SETOR%]", (setor != null ? HttpUtility.HtmlEncode(setor.NomeSetor) : "-"));
            
            HtmlTemplate = HtmlTemplate.Replace("[%ENDERECO_CLIENTE%]", (cliente != null && cliente.Endereco != null ? HttpUtility.HtmlEncode(cliente.Endereco.LogradouroEndereco + ", " + cliente.Endereco.NumeroEndereco) : "-"));
        }
	}
}
