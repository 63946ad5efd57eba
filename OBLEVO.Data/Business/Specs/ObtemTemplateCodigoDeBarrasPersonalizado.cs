/*
 * Builds a customisable label sheet. Each of Quantidade rows starts from a copy of the row
 * template, and its numbered slots are filled with codes from ObterUmNovo(8) drawn as Code 128
 * images; the row is then appended to a buffer. The buffer replaces [%CORPO_ETIQUETAS%] in the
 * page template, and the page is sent as an HTML attachment on the HTTP response, which is then
 * ended. When a client id is given, the client's name is added to every label.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;

using OBLEVO.Data.Business.Models;
using OBLEVO.Data.Business.Specs.CodigoDeBarras;
using OBLEVO.Entities.Models;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text;


namespace OBLEVO.Data.Business.Specs
{
    public class ObtemTemplateCodigoDeBarrasPersonalizado : ISpec
	{
		private string HtmlTemplateCorpo { get; set; }
		private string HtmlTemplate { get; set; }
        private int Tipo { get; set; }
        private int Quantidade { get; set; }
        private int QuantidadeColunas { get; set; }
        /// <summary>
        /// Stays 0 when the constructor receives null, and that value makes GerarFolhaEtiqueta skip
        /// the client lookup.
        /// </summary>
        private int idCliente { get; set; }
        private HttpResponseBase Response { get; set; }
		
		public ObtemTemplateCodigoDeBarrasPersonalizado( string htmltemplatecorpo, 
            string htmlTemplate, int tipo, int quantidade, int? idCliente, int colunas, System.Web.HttpResponseBase response)
		{
			this.HtmlTemplateCorpo = htmltemplatecorpo;
			this.HtmlTemplate = htmlTemplate;
            this.Response = response;
            this.Tipo = tipo;
            this.Quantidade = quantidade;
            this.QuantidadeColunas = 2;
            if (idCliente.HasValue) {
                this.idCliente = idCliente.Value;
            }
		}
		
		public void Executar()
		{
            GerarFolhaEtiqueta();
		}

        public String GerarFolhaEtiqueta()
        {
            CodigoDeBarrasBusiness codeBarBusiness = new CodigoDeBarrasBusiness();
            StringBuilder body = new StringBuilder(); ;
            string nomeCliente = "";
            // Without a client, nomeCliente stays empty, so every [%ClienteN%] tag is replaced
            // with nothing.
            if (this.idCliente > 0)
            {
                ClienteBusiness cb = new ClienteBusiness();
                Cliente cliente = cb.ObterUm(this.idCliente);
                nomeCliente = cliente.NomeCliente;
            }
            // Quantidade counts rows, not labels: with Quantidade 5 and two columns the sheet
            // holds 10 codes. A value of zero or less yields an empty body.
            for (int i = 1; i <= this.Quantidade; i++)
            {
                // Each row starts from a fresh copy of the row template so that its tags are
                // present again. Replacing in HtmlTemplate itself would leave no tags after the
                // first row.
                string LinhaCorpo = HtmlTemplate;
                // QuantidadeColunas is set to 2 in the constructor, so only slots 1 and 2 of the
                // row template are filled, and each slot gets its own new code.
                for (int j = 1; j <= this.QuantidadeColunas; j++)
                {
                    string codigoBarras = codeBarBusiness.ObterUmNovo(8);

                    string base64String = CodigoBarra.Criar(CodigoBarra.Tipo.Barcode128).Base64String(Color.Black, Color.White, codigoBarras);

                    string replaceBody = string.Format("<img style='max-height:1cm; max-width: 4cm;' src=\"data:image/png;base64,{0}\" >", base64String);

                    // Verifica em qual posição da linha do modelo que esse código de barra será colocado
                    string tagCodBarra = string.Format("[%Barcode{0}%]", j);
                    string tagCodBarraText = string.Format("[%TextBarcode{0}%]", j);
                    string tagClienteText = string.Format("[%Cliente{0}%]", j);

                    LinhaCorpo = LinhaCorpo.Replace(tagCodBarra, replaceBody);
                    LinhaCorpo = LinhaCorpo.Replace(tagCodBarraText, codigoBarras);
                    // The name is HTML-encoded so that characters such as < or & in it render as
                    // text inside the markup.
                    LinhaCorpo = LinhaCorpo.Replace(tagClienteText, HttpUtility.HtmlEncode(nomeCliente));
                }
                body.Append(LinhaCorpo);                                                
            }

            // Rows are concatenated with no separator and all go into the single body placeholder
            // of the page template.
            HtmlTemplateCorpo = HtmlTemplateCorpo.Replace("[%CORPO_ETIQUETAS%]", body.ToString());

            Document document = new Document();
            document.Open();
            
            StyleSheet styles = new StyleSheet();
            HTMLWorker htmlParser = new HTMLWorker(document);
            document.Close();

            Response.Clear();
            Response.ClearContent();
            Response.ClearHeaders();

            Response.ContentType = "application/html";
            // The attachment name uses the current local time, and size is the encoded byte count
            // of the full page.
            Response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}_{1}.html; size={2}", "Etiqueta", DateTime.Now.ToString("ddMMyyyy_hhmm"), Response.ContentEncoding.GetByteCount(HtmlTemplateCorpo)));

            Response.Write(HtmlTemplateCorpo);

            Response.Flush();
            Response.End();
            
            return HtmlTemplate;
        }
	}
}
