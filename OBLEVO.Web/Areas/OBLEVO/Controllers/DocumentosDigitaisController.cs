/*
 * Handles the digital-document pages: listing, showing, creating, editing and deleting records
 * through DocumentoDigitalBusiness, and sending stored files back as downloads. Create saves the
 * uploaded file under App_Data/Documentos through ManterArquivoClass and keeps only the resulting
 * file name in the record's Arquivo field. Arquivo later rebuilds the full path from that name and
 * the same folder, so both actions must use the same folder. Each create, edit and delete that
 * goes through also writes a Historico entry. On delete, that entry is written before the record
 * is removed.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using OBLEVO.Entities.Models;
using OBLEVO.Data.Business;
using OBLEVO.Infrastructure.Path;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Only signed-in users in the Administrador or Funcionário roles reach any action here.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class DocumentosDigitaisController : BaseController
    {
        /// <summary>
        /// With the default MVC controller factory a new controller is built per request, so these
        /// business objects are not shared between requests.
        /// </summary>
        DocumentoDigitalBusiness documentoDigitalBusiness = new DocumentoDigitalBusiness();
        HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: OBLEVO/DocumentosDigitais
        public ActionResult Index()
        {
            var documentosDigitais = documentoDigitalBusiness.ObtemTodosComInclude();
            return View(documentosDigitais);
        }

        // GET: OBLEVO/DocumentosDigitais/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            DocumentoDigital documentoDigital = documentoDigitalBusiness.ObterUmComIncludes((int)id);
            if (documentoDigital == null)
            {
                return HttpNotFound();
            }
            return View(documentoDigital);
        }

        // GET: OBLEVO/DocumentosDigitais/Create
        public ActionResult Create()
        {
            // The view reads ViewBag.IdDocumento to fill the document drop-down, using IdDocumento
            // as the value and DescricaoDocumento as the text.
            ViewBag.IdDocumento = new SelectList(documentoDigitalBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento");
            return View();
        }

        // POST: OBLEVO/DocumentosDigitais/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(DocumentoDigital documentoDigital, HttpPostedFileBase fileUpload)
        {
            // A missing upload is recorded as a model error so that ModelState.IsValid is false.
            // The form is then shown again before fileUpload.FileName could be read from a null
            // reference.
            if (fileUpload == null)
            {
                ModelState.AddModelError("", "É necessário selecionar um arquivo");
            }
            if (ModelState.IsValid)
            {
                //Pegar o caminho da pasta
                string caminho = Server.MapPath("~/App_Data/Documentos");

                var info = new ManterArquivoClass();
                // The name check happens before anything is written. When the helper reports the
                // name as taken, no file is saved, no record is created and the form returns with
                // an error.
                bool seExiste = info.VerificaSeArquivoExiste(fileUpload.FileName, caminho);

                //Verifica se já existe um arquivo com o mesmo nome
                if (!seExiste)
                {
                    // The name returned here is what Arquivo later passes back to
                    // RetornaInformacoesDoArquivo together with the same folder to find the file
                    // again.
                    string nomeArquivo = info.RetornaNomeDoArquivo(fileUpload.FileName, caminho);

                    string caminhoParaSalvar = info.RetornaPastaParaSalvar(nomeArquivo, caminho);

                    fileUpload.SaveAs(caminhoParaSalvar);
                    // Arquivo and DataCriacao are set on the server just before saving, so any
                    // posted values for them are replaced.
                    documentoDigital.Arquivo = nomeArquivo;
                    documentoDigital.DataCriacao = DateTime.Now;
                    documentoDigitalBusiness.Salvar(documentoDigital);
                    // This runs after Salvar, so the history entry uses IdDocumentoDigital as it
                    // stands after the save.
                    historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.DocumentoDigital, documentoDigital.IdDocumentoDigital, string.Empty, string.Empty, "Item criado: " + documentoDigital.Descricao);
                    return RedirectToAction("Index");
                }
                else
                {
                    ModelState.AddModelError("", "Já existe um arquivo com este nome. Renomeie o arquivo ou selecione outro");
                }
            }
            // ViewBag is not kept between requests, so the drop-down is rebuilt here with the
            // posted IdDocumento preselected before the form is shown again.
            ViewBag.IdDocumento = new SelectList(documentoDigitalBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento", documentoDigital.IdDocumento);
            return View(documentoDigital);
        }

        // GET: OBLEVO/DocumentosDigitais/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            DocumentoDigital documentoDigital = documentoDigitalBusiness.ObterUmComIncludes((int)id);
            if (documentoDigital == null)
            {
                return HttpNotFound();
            }

            ViewBag.IdDocumento = new SelectList(documentoDigitalBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento", documentoDigital.IdDocumento);
            
            return View(documentoDigital);
        }

        /// <summary>
        /// Returns the stored file under its stored name. A null id, an empty content type or a
        /// path outside the documents folder returns null, which MVC turns into an empty response.
        /// An unknown id throws an HTTP 404.
        /// </summary>
        public FileResult Arquivo(int? id)
        {
            if (id == null)
            {
                return null;
            }

            var documentoDigital = documentoDigitalBusiness.ObterUmComIncludes((int)id);
            if (documentoDigital == null)
            {
                throw new HttpException((int)HttpStatusCode.NotFound, "Documento digital não encontrado.");
            }
            string caminho = Server.MapPath("~/App_Data/Documentos");
            string caminhoCompleto = string.Empty;

            var info = new ManterArquivoClass();
            // The helper returns the content type and, through the out parameter, the full path.
            // An empty content type is taken to mean there is nothing to send.
            string contentType = info.RetornaInformacoesDoArquivo(caminho, documentoDigital.Arquivo, out caminhoCompleto);
            
            // Both tests must pass before the file is sent: the helper has to supply a content
            // type, and the resolved path has to lie inside the documents folder.
            if (contentType != string.Empty && EstaDentroDaPasta(caminhoCompleto, caminho))
            {
                return File(caminhoCompleto, contentType, documentoDigital.Arquivo);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// GetFullPath resolves relative segments such as ".." before comparing. The folder gets
        /// exactly one trailing separator, so a folder that already ends in one is not doubled.
        /// Example: with folder C:\App_Data\Documentos, the file C:\App_Data\Documentos\a.pdf
        /// passes, while C:\App_Data\DocumentosOld\a.pdf fails the case-insensitive prefix test. A
        /// null or empty argument returns false.
        /// </summary>
        private static bool EstaDentroDaPasta(string arquivo, string pasta)
        {
            if (string.IsNullOrEmpty(arquivo) || string.IsNullOrEmpty(pasta))
            {
                return false;
            }
            string pastaCompleta = System.IO.Path.GetFullPath(pasta).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string arquivoCompleto = System.IO.Path.GetFullPath(arquivo);
            return arquivoCompleto.StartsWith(pastaCompleta, StringComparison.OrdinalIgnoreCase);
        }

        // POST: OBLEVO/DocumentosDigitais/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdDocumentoDigital,IdDocumento,Arquivo,DataCriacao,Descricao,Extensao")] DocumentoDigital documentoDigital)
        {
            // Only the fields in the Bind list are taken from the form, and no file is accepted
            // here. Editing therefore changes the record, including Arquivo as posted, but never
            // the stored file.
            if (ModelState.IsValid)
            {
                documentoDigitalBusiness.Salvar(documentoDigital);
                // The history entry uses the posted Descricao, so it records the new description.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.DocumentoDigital, documentoDigital.IdDocumentoDigital, string.Empty, string.Empty, "Item editado: " + documentoDigital.Descricao);
                return RedirectToAction("Index");
            }
            ViewBag.IdDocumento = new SelectList(documentoDigitalBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento", documentoDigital.IdDocumento);
            return View(documentoDigital);
        }

        // GET: OBLEVO/DocumentosDigitais/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // The GET delete only shows the record for confirmation. Removal happens in
            // DeleteConfirmed, which the ActionName attribute maps to a POST on the same Delete
            // URL.
            DocumentoDigital documentoDigital = documentoDigitalBusiness.ObterUmComIncludes((int)id);
            if (documentoDigital == null)
            {
                return HttpNotFound();
            }
            return View(documentoDigital);
        }

        // POST: OBLEVO/DocumentosDigitais/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            DocumentoDigital documentoDigital = documentoDigitalBusiness.ObterUmComIncludes(id);
            if (documentoDigital == null)
            {
                return HttpNotFound();
            }
            // The history entry is written while the loaded record still exists, so its id and
            // description are available. Excluir runs afterwards.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.DocumentoDigital, documentoDigital.IdDocumentoDigital, string.Empty, string.Empty, "Item excluído: " + documentoDigital.Descricao);
            documentoDigitalBusiness.Excluir(documentoDigital);
            return RedirectToAction("Index");
        }
    }
}
