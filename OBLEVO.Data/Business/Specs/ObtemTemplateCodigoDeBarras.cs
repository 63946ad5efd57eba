/*
 * Fills a fixed label sheet of fifteen slots. For each slot it asks CodigoDeBarrasBusiness for a
 * new code, renders that code as a Code 128 PNG embedded as a base64 data URI, and puts the image
 * and the code text into numbered tags of the HTML template. The finished HTML is then written to
 * the HTTP response as a downloadable attachment, and the response is ended. Executar only
 * triggers this and discards the returned string.
 */
using System;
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
	public class ObtemTemplateCodigoDeBarras : ISpec
	{
		private string HtmlTemplate { get; set; }
		private HttpResponseBase Response { get; set; }
		
		public ObtemTemplateCodigoDeBarras(string htmlTemplate, System.Web.HttpResponseBase response)
		{
			this.HtmlTemplate = htmlTemplate;
            this.Response = response;
		}
		
		public void Executar()
		{
            GerarFolhaEtiqueta();
		}

        public String GerarFolhaEtiqueta()
        {
            // The template should carry tags numbered 1 to 15. A tag numbered above 15 stays in
            // the output as literal text, and a code generated for a slot the template lacks is
            // never shown.
            int qtdLinhas = 15;
            CodigoDeBarrasBusiness codeBarBusiness = new CodigoDeBarrasBusiness();
            for (int i = 1; i <= qtdLinhas; i++)
            {
                string codigoBarras = codeBarBusiness.ObterUmNovo();

                string base64String = CodigoBarra.Criar(CodigoBarra.Tipo.Barcode128).Base64String(Color.Black, Color.White, codigoBarras);

                string replaceBody = string.Format("<img src=\"data:image/png;base64,{0}\" >", base64String);

                // For i = 3 this builds "[%Barcode3%]" and "[%TextBarcode3%]". The closing "%]"
                // keeps "[%Barcode1%]" from matching inside "[%Barcode10%]".
                string tagCodBarra = string.Format("[%Barcode{0}%]", i);
                string tagCodBarraText = string.Format("[%TextBarcode{0}%]", i);

                HtmlTemplate = HtmlTemplate.Replace(tagCodBarra, replaceBody);
                HtmlTemplate = HtmlTemplate.Replace(tagCodBarraText, codigoBarras);


            }

            Document document = new Document();
            document.Open();
            

            StyleSheet styles = new StyleSheet();
            HTMLWorker htmlParser = new HTMLWorker(document);
            document.Close();

            Response.Clear();
            Response.ClearContent();
            Response.ClearHeaders();

            Response.ContentType = "application/html";
            // The size parameter is the byte count of the filled HTML in the response's content
            // encoding, taken before the body is written.
            Response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}_{1}.html; size={2}", "Etiqueta", DateTime.Now.ToString("ddMMyyyy_hhmm"), Response.ContentEncoding.GetByteCount(HtmlTemplate)));

            Response.Write(HtmlTemplate);

            Response.Flush();
            Response.End();
            
            return HtmlTemplate;
        }
	}
}
