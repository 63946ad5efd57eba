/*
 * Builds the HTML service-order report by replacing bracketed placeholders in a page template and
 * in a per-item row template, leaving the finished markup in retorno. Executar first fills the
 * order-level fields, including a Code 128 barcode of the order number embedded as a base64 PNG
 * data URI. It then builds one row per order item and joins the rows into [%LINHA_OS_CLIENTE%].
 * Customer, sector and address come from item documents through AtualizaDadosCliente.
 */
namespace OBLEVO.Data.Business.Specs
{
    using OBLEVO.Entities.Models;
    using OBLEVO.Data.Business.Specs.CodigoDeBarras;
    using System;
    using System.Drawing;
    using System.Web;

    public partial class OrdemServicoRelatorio : OBLEVO.Data.Business.Specs.ISpec
    {
        private OrdemServico OS { get; set; }
        /// <summary>
        /// Each Replace rewrites this property in place, so after Executar it no longer holds the
        /// raw template and a second run finds no placeholders left.
        /// </summary>
        private string HtmlTemplate { get; set; }
        /// <summary>
        /// Copied fresh for each item and never modified, so every row starts from the same
        /// placeholders.
        /// </summary>
        private string HtmlTemplateLinha { get; set; }
        private HttpResponseBase Response { get; set; }
        /// <summary>
        /// Holds the filled report once Executar finishes; until then it keeps its default value.
        /// </summary>
        public string retorno { get; set; }

        public OrdemServicoRelatorio(OrdemServico os, string htmlTemplate, string htmlTemplateLinha, HttpResponseBase response)
        {
            OS = os;
            HtmlTemplate = htmlTemplate;
            HtmlTemplateLinha = htmlTemplateLinha;
            Response = response;
        }

        public void Executar()
        {
            // The same Code 128 generator is used for item barcodes, with black bars on white.
            var imagemOS = CodigoDeBarras.CodigoBarra.Criar(CodigoDeBarras.CodigoBarra.Tipo.Barcode128).Base64String(Color.Black, Color.White, OS.IdOrdemServico.ToString());
            var imagemOSHtml = string.Format("<img src=\"data:image/png;base64,{0}\" >", imagemOS);
            HtmlTemplate = HtmlTemplate.Replace("[%CODIGO_BARRAS_OS%]", imagemOSHtml);
            //Insere as Informações da OS
            HtmlTemplate = HtmlTemplate.Replace("[%NUMERO_OS%]", OS.IdOrdemServico.ToString());
            var strLogoCliente = ObtemLogoCliente(OS.Cliente);
            HtmlTemplate = HtmlTemplate.Replace("[%LOGO_MANTENEDORA%]", strLogoCliente);
            // Any order type other than Pedido is labelled Devolução.
            HtmlTemplate = HtmlTemplate.Replace("[%TIPO_OS%]", OS.TipoOrdemServico == OrdemServico.TiposOrdemServicos.Pedido ? "Pedido" : "Devolução");

            HtmlTemplate = HtmlTemplate.Replace("[%NOME_MANTENEDORA%]", HttpUtility.HtmlEncode(OS.Cliente.Mantenedora.NomeMantenedora));

            // Formats as day/month/year with a 24-hour clock and minutes.
            HtmlTemplate = HtmlTemplate.Replace("[%DATA_HORA_REQUISITADO%]", OS.DataPedidoOrdemServico.ToString("dd/MM/yyyy HH:mm"));
            string requerente = "";
            // The system user's name is shown only when a user is linked and has a non-empty name;
            // otherwise only the requester named on the order appears.
            if ((OS.SolicitanteUser != null) && (!String.IsNullOrEmpty(OS.SolicitanteUser.Nome)))
            {
                requerente = "Requisitado por " + HttpUtility.HtmlEncode(OS.SolicitanteUser.Nome) + "<br />Requerente: " + HttpUtility.HtmlEncode(OS.NomeOrdemServico);
            }
            else
            {
                requerente = "Requerente: " + HttpUtility.HtmlEncode(OS.NomeOrdemServico);
            }
            HtmlTemplate = HtmlTemplate.Replace("[%REQUERENTE_CLIENTE%]", requerente);
            var osItemHtml = "";
            DocumentoBusiness business = new DocumentoBusiness();
            foreach (var itemOrdemServico in OS.ItemOrdemServico)
            {
                // Adicionar informações dos Itens da OS
                var htmlItemOS = HtmlTemplateLinha;
                //Se o documento tiver barcode insere a imagem no relatório.
                if (!String.IsNullOrEmpty(itemOrdemServico.Documento.CodeDeBarrasDocumento))
                {
                    // Documents with a null or empty barcode get both barcode placeholders cleared
                    // instead.
                    var imagemBarCode = CodigoDeBarras.CodigoBarra.Criar(CodigoDeBarras.CodigoBarra.Tipo.Barcode128).Base64String(Color.Black, Color.White, itemOrdemServico.Documento.CodeDeBarrasDocumento);
                    var imagemBarCodeHtml = string.Format("<img src=\"data:image/png;base64,{0}\" >", imagemBarCode);
                    htmlItemOS = htmlItemOS.Replace("[%IMAGEM_BARCODE%]", imagemBarCodeHtml);
                    htmlItemOS = htmlItemOS.Replace("[%BARCODE%]", HttpUtility.HtmlEncode(itemOrdemServico.Documento.CodeDeBarrasDocumento));
                }
                else
                {
                    htmlItemOS = htmlItemOS.Replace("[%IMAGEM_BARCODE%]", "");
                    htmlItemOS = htmlItemOS.Replace("[%BARCODE%]", "");
                }
                htmlItemOS = htmlItemOS.Replace("[%SEQUENCIAL_DOCUMENTO%]", itemOrdemServico.Documento.SequencialNoLote.ToString());
                // The full description comes already encoded, with its own <strong> and <br> markup.
                htmlItemOS = htmlItemOS.Replace("[%DESCRITORES_DOCUMENTO%]", business.ObterDescricaoCompletaDocumento(itemOrdemServico.IdDocumento).ToString());
                htmlItemOS = htmlItemOS.Replace("[%LOCAL_DOCUMENTO%]", "Caixa: " + HttpUtility.HtmlEncode(itemOrdemServico.Documento.Lote.Caixa.NumeroCaixa) + "<br>Lote: " + HttpUtility.HtmlEncode(itemOrdemServico.Documento.Lote.NomeLote));
                htmlItemOS = htmlItemOS.Replace("[%OBSERVACAO_OS%]", HttpUtility.HtmlEncode(itemOrdemServico.ObservacaoEntrega));
                // Runs for every item, but the first call already replaces every occurrence of the
                // customer placeholders, so only the first item's document sets them. With no
                // items, those placeholders stay in the output.
                AtualizaDadosCliente(itemOrdemServico.Documento.Cliente, itemOrdemServico.Documento.Setor);
                osItemHtml += htmlItemOS;
            }
            // All rows are joined in item order with no separator.
            HtmlTemplate = HtmlTemplate.Replace("[%LINHA_OS_CLIENTE%]", osItemHtml);

            retorno = HtmlTemplate;
        }

        private void AtualizaDadosCliente(Cliente cliente, Setor setor)
        {
            // A missing customer or sector prints "-" instead of failing.
            HtmlTemplate = HtmlTemplate.Replace("[%NOME_CLIENTE%]", cliente != null?HttpUtility.HtmlEncode(cliente.NomeCliente):"-");
            HtmlTemplate = HtmlTemplate.Replace("[%NOME_SETOR%]", setor != null ? HttpUtility.HtmlEncode(setor.NomeSetor) : "-");
            // Address renders as "street, number", or "-" when either the customer or the address
            // is missing.
            HtmlTemplate = HtmlTemplate.Replace("[%ENDERECO_CLIENTE%]", cliente != null && cliente.Endereco != null ? HttpUtility.HtmlEncode(cliente.Endereco.LogradouroEndereco + ", " + cliente.Endereco.NumeroEndereco) : "-");
        }
    }
}
