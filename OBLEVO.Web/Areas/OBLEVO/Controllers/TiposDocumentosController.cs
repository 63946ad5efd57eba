using System.Net;
using System.Web.Mvc;
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// The document types that ClientesTiposDocumentos offers; same shape as DescritoresController.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class TiposDocumentosController : BaseController
    {
        private TipoDocumentoBusiness tipoDocumentoBusiness = new TipoDocumentoBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        public ActionResult Index()
        {
            return View(tipoDocumentoBusiness.ObterTodos());
        }

        public ActionResult Details(int? id)
        {
            // Details, Edit and Delete differ only in the view that Carrega renders.
            return Carrega(id);
        }

        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdTipoDocumento,NomeTipoDocumento")] TipoDocumento tipoDocumento)
        {
            // A null id makes the duplicate check compare against every existing type.
            return Grava(tipoDocumento, null, "Item criado: ");
        }

        public ActionResult Edit(int? id)
        {
            return Carrega(id);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdTipoDocumento,NomeTipoDocumento")] TipoDocumento tipoDocumento)
        {
            // Passing its own id keeps the type being edited from counting as a duplicate of
            // itself.
            return Grava(tipoDocumento, tipoDocumento.IdTipoDocumento, "Item editado: ");
        }

        public ActionResult Delete(int? id)
        {
            return Carrega(id);
        }

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            TipoDocumento tipoDocumento = tipoDocumentoBusiness.ObterUm(id);
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.TipoDocumento, tipoDocumento.IdTipoDocumento, string.Empty, string.Empty, "Item excluído: " + tipoDocumento.NomeTipoDocumento);
            tipoDocumentoBusiness.Excluir(tipoDocumento);
            return RedirectToAction("Index");
        }

        private ActionResult Carrega(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            TipoDocumento tipoDocumento = tipoDocumentoBusiness.ObterUm(id.Value);
            if (tipoDocumento == null)
            {
                return HttpNotFound();
            }
            return View(tipoDocumento);
        }

        /// <summary>
        /// Create and edit share this path. acao is the prefix of the history text, and id is null
        /// when creating.
        /// </summary>
        private ActionResult Grava(TipoDocumento tipoDocumento, int? id, string acao)
        {
            if (ModelState.IsValid)
            {
                if (tipoDocumentoBusiness.ExisteRegistroMesmoNome(tipoDocumento.NomeTipoDocumento, id))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    // This form has no dropdowns, so no ViewBag has to be rebuilt before it is
                    // shown again.
                    return View(tipoDocumento);
                }
                tipoDocumentoBusiness.Salvar(tipoDocumento);
                // The history entry is written after Salvar so that a new type's generated
                // IdTipoDocumento is recorded.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.TipoDocumento, tipoDocumento.IdTipoDocumento, string.Empty, string.Empty, acao + tipoDocumento.NomeTipoDocumento);
                return RedirectToAction("Index");
            }
            return View(tipoDocumento);
        }
    }
}
