/*
 * Reads the stored file of a digital document from the App_Data/Documentos folder, exposes its
 * bytes and file name through Resultado and ResultadoNome, and writes it to the HTTP response as a
 * download. While the file is open, it records one billing entry for the download through
 * FaturaBusiness, but only when the user belongs to a client. Executar is meant to run once after
 * construction, and it ends the response itself.
 */
using System.IO;
using System.Web;
using OBLEVO.Data.Repository;
using OBLEVO.Entities.Models;
using static OBLEVO.Entities.Models.Servico;

namespace OBLEVO.Data.Business.Specs
{
    public class EfetuarDownloadAnexoDocumento : ISpec
    {
        private HttpResponseBase Response { get; set; }
        private int IdDocumento { get; set; }
        private HttpContextBase Context { get; set; }
        private Entities.Models.Usuario Usuario { get; set; }

        public string ResultadoNome { get; set; }
        public byte[] Resultado { get; set; } 

        public EfetuarDownloadAnexoDocumento(int idDocumento, Entities.Models.Usuario usuario, HttpResponseBase response, HttpContextBase context)
        {
            IdDocumento = idDocumento;
            Response = response;
            Context = context;
            Usuario = usuario;
        }

        public void Executar()
        {
            DocumentoDigitalBusiness documentoDigitalBusiness = new DocumentoDigitalBusiness();

            DocumentoDigital documentoDigital = documentoDigitalBusiness.ObtemUmDeUmDocumento(IdDocumento);

            var filePath = Context.Server.MapPath("~/App_Data/Documentos");
            var completeFilePath = Path.Combine(filePath, documentoDigital.Arquivo);

            byte[] fileContent;
            using (var fileStream = new FileStream(completeFilePath, FileMode.Open))
            {
                // The buffer is sized from the file length cast to int, so the whole file is held
                // in memory before it is sent.
                fileContent = new byte[(int)fileStream.Length];

                fileStream.Read(fileContent, 0, (int)fileStream.Length);

                Resultado = fileContent;
                ResultadoNome = documentoDigital.Arquivo;

                // This must run after ResultadoNome is set, because the billing entry uses that
                // name as its detail text.
                RegistrarLancamentoDownloadDocumento();

                fileStream.Close();
            }

            Response.ContentType = "application/octet-stream";
            // The attachment disposition makes the browser save the file under the stored file
            // name instead of showing it.
            Response.AddHeader("content-disposition", "attachment; filename=\"" + documentoDigital.Arquivo + "\"");
            Response.BinaryWrite(fileContent);
            Response.End();
            Response.Flush();
        }

        private void RegistrarLancamentoDownloadDocumento()
        {
            // Users without a client id are not billed. Each download is recorded with quantity 1.
            if (Usuario.IdCliente.HasValue)
            {
                FaturaBusiness faturaBusiness = new FaturaBusiness();

                faturaBusiness.SalvarItemComposicaoFatura(FormaDeCalculoServico.DownloadDeAnexos, Usuario.Id, Usuario.IdCliente, ResultadoNome, 1);
            }
        }
    }
}
