/*
 * Handles the field values attached to one document: it lists them for a document, shows one, and
 * creates, edits and deletes them. Reads and writes go through the CampoDocumentoBusiness field.
 * Successful create, edit and delete posts each also write an entry through HistoricoBusiness. The
 * Create and Edit posts return JSON holding a success flag and the URL of the document's list,
 * while the Delete post redirects. When a Create or Edit post fails validation, the form is shown
 * again with the descriptor dropdown rebuilt.
 */
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using System.Collections.Generic;
using System.Net;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    [Authorize(Roles = "Administrador, Funcionário, Digitador")]
    public class CamposDocumentosController : BaseController
    {
        /// <summary>
        /// Both business objects are built along with the controller, and every action in this
        /// class uses them.
        /// </summary>
        CampoDocumentoBusiness campoDocumentoBusiness = new CampoDocumentoBusiness();
        HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: CamposDocumentos
        public ActionResult Index(int id)
        {
            // Here id is the document's id, not a field's id. It goes to the view through ViewBag
            // next to the document's fields.
            ViewBag.IdDocumento = id;
            List<CampoDocumento> campoDocumentos = campoDocumentoBusiness.ObtemTodosComIncludeDoDescritor(id);
            return View(campoDocumentos);
        }

        // GET: CamposDocumentos/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                // A missing id returns 400 before any lookup is made, and an id with no matching
                // record returns 404.
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CampoDocumento campoDocumento = campoDocumentoBusiness.ObterUmComIncludes((int)id);
            if (campoDocumento == null)
            {
                return HttpNotFound();
            }
            return View(campoDocumento);
        }

        // GET: CamposDocumentos/Create
        public ActionResult Create(int IdDocumento)
        {
            // Dropdown of all descriptors, with IdDescritor as the value and NomeDescritor as the
            // shown text. Nothing is preselected on a new form.
            ViewBag.IdDescritor = new SelectList(campoDocumentoBusiness.ObtemTodosDescritores(), "IdDescritor", "NomeDescritor");
            ViewBag.IdDocumento = IdDocumento;
            return View();
        }

        // POST: CamposDocumentos/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdCampoDocumento,IdDocumento,IdDescritor,ValorCampo")] CampoDocumento campoDocumento)
        {
            // Only the four properties named in Bind are taken from the post. Validation happens
            // before anything is saved or logged.
            if (ModelState.IsValid)
            {
                campoDocumentoBusiness.Salvar(campoDocumento);
                // The history entry is written after the save, using the text "Item criado: "
                // followed by the field value. Both empty-string arguments are passed as they are.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.CampoDocumento, campoDocumento.IdCampoDocumento, string.Empty, string.Empty, "Item criado: " + campoDocumento.ValorCampo);
                string url = Url.Action("Index", "CamposDocumentos", new { id = campoDocumento.IdDocumento });
                // Answers with JSON instead of a redirect, so the calling page receives the URL of
                // this document's field list.
                return Json(new { success = true, url });
            }
            // ViewBag does not survive into the POST, so the list is built again with the posted
            // descriptor selected.
            ViewBag.IdDescritor = new SelectList(campoDocumentoBusiness.ObtemTodosDescritores(), "IdDescritor", "NomeDescritor", campoDocumento.IdDescritor);
            return View(campoDocumento);
        }

        // GET: CamposDocumentos/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CampoDocumento campoDocumento =campoDocumentoBusiness.ObterUmComIncludes((int)id);
            if (campoDocumento == null)
            {
                return HttpNotFound();
            }

            ViewBag.IdDescritor = new SelectList(campoDocumentoBusiness.ObtemTodosDescritores(), "IdDescritor", "NomeDescritor", campoDocumento.IdDescritor);
            return View(campoDocumento);
        }

        // POST: CamposDocumentos/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdCampoDocumento,IdDocumento,IdDescritor,ValorCampo")] CampoDocumento campoDocumento)
        {
            if (ModelState.IsValid)
            {
                // Edit calls the same Salvar method as Create. Only the history text differs
                // between the two.
                campoDocumentoBusiness.Salvar(campoDocumento);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.CampoDocumento, campoDocumento.IdCampoDocumento, string.Empty, string.Empty, "Item editado: " + campoDocumento.ValorCampo);
                string url = Url.Action("Index", "CamposDocumentos", new { id = campoDocumento.IdDocumento });
                return Json(new { success = true, url });
            }
            ViewBag.IdDescritor = new SelectList(campoDocumentoBusiness.ObtemTodosDescritores(), "IdDescritor", "NomeDescritor", campoDocumento.IdDescritor);
            return View(campoDocumento);
        }

        // GET: CamposDocumentos/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            CampoDocumento campoDocumento = campoDocumentoBusiness.ObterUmComIncludes((int)id);
            if (campoDocumento == null)
            {
                return HttpNotFound();
            }
            return View(campoDocumento);
        }

        // POST: CamposDocumentos/Delete/5
        [ActionName("Delete")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            CampoDocumento campoDocumento = campoDocumentoBusiness.ObterUmComIncludes(id);
            // The history entry is written before Excluir, while the loaded entity still gives its
            // id and value.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.CampoDocumento, campoDocumento.IdCampoDocumento, string.Empty, string.Empty,"Item ecluído: " + campoDocumento.ValorCampo);            
            campoDocumentoBusiness.Excluir(campoDocumento);
            // Goes back to the list of the document this field belonged to, taken from the entity
            // that was loaded.
            return RedirectToAction("Index", new { id = campoDocumento.IdDocumento });
        }
    }
}
