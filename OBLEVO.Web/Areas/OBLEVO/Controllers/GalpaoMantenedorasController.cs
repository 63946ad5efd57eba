/*
 * Manages the records that pair one galpão with one mantenedora, offering list, details, create,
 * edit and delete pages. Create and Edit first ask galpaoMantenedoraBusiness whether the same
 * galpão and mantenedora pair is already stored and block the save if it is. Each successful
 * create, edit or delete also writes an entry through historicoBusiness, naming the record's
 * IdGalpaoMantenedora. The dropdown lists of galpões and mantenedoras are rebuilt into ViewBag
 * whenever a form is shown, including when a failed post shows it again.
 */
namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    using System;
    using System.Web;
    using System.Web.Mvc;
    using global::OBLEVO.Entities.Models;
    using global::OBLEVO.Data.Business;

    /// <summary>
    /// Only users in the Administrador or Funcionário role can reach these actions.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class GalpaoMantenedorasController : BaseController
    {

        // GET: /OBLEVO/GalpaoMantenedoras/
        public ActionResult Index()
        {
            var galpaomantenedoras = galpaoMantenedoraBusiness.ObtemTodosComInclude();
            return View(galpaomantenedoras);
        }

        // GET: /OBLEVO/GalpaoMantenedoras/Details/5
        public ActionResult Details(int? id)
        {
            // A request without an id gets 400 Bad Request, while an id with no matching record
            // gets 404 Not Found.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            GalpaoMantenedora galpaomantenedora = galpaoMantenedoraBusiness.ObterUmComIncludes(id.Value);
            if (galpaomantenedora == null)
            {
                return HttpNotFound();
            }
            return View(galpaomantenedora);
        }

        // GET: /OBLEVO/GalpaoMantenedoras/Create
        public ActionResult Create()
        {
            // Each ViewBag key equals the model property it fills, which lets a dropdown named
            // after IdGalpao or IdMantenedora find its list.
            ViewBag.IdGalpao = new SelectList(galpaoMantenedoraBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao");
            ViewBag.IdMantenedora = new SelectList(galpaoMantenedoraBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora");
            return View();
        }

        // POST: /OBLEVO/GalpaoMantenedoras/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdGalpaoMantenedora,IdMantenedora,IdGalpao")] GalpaoMantenedora galpaoMantenedora)
        {
            // The duplicate check runs before ModelState.IsValid, so its error blocks the save
            // together with any binding errors. The empty key shows it as a message for the whole
            // form.
            bool existe = galpaoMantenedoraBusiness.VerificaSeExisteRegistroDuplicado(galpaoMantenedora.IdGalpao, galpaoMantenedora.IdMantenedora);
            if (existe)
            {
                ModelState.AddModelError("", "Já existe um registro com este mesmo galpão e mantenedora.");
            }

            if (ModelState.IsValid)
            {
                // The history entry is written only after this save and uses the entity's
                // IdGalpaoMantenedora as it stands at that point.
                galpaoMantenedoraBusiness.Salvar(galpaoMantenedora);

                //registrar no histórico
                this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.GalpaoMantenedora, galpaoMantenedora.IdGalpaoMantenedora, string.Empty, string.Empty, "Item criado: " + galpaoMantenedora.IdGalpaoMantenedora);

                return RedirectToAction("Index");
            }

            // ViewBag from the GET request does not carry over to this post, so the lists are
            // rebuilt here. The posted ids are passed as the selected values so the form keeps the
            // user's choices.
            ViewBag.IdGalpao = new SelectList(galpaoMantenedoraBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao", galpaoMantenedora.IdGalpao);
            ViewBag.IdMantenedora = new SelectList(galpaoMantenedoraBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora", galpaoMantenedora.IdMantenedora);
            return View(galpaoMantenedora);
        }

        // GET: /OBLEVO/GalpaoMantenedoras/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            GalpaoMantenedora galpaomantenedora = galpaoMantenedoraBusiness.ObterUmComIncludes(id.Value);
            if (galpaomantenedora == null)
            {
                return HttpNotFound();
            }

            ViewBag.IdGalpao = new SelectList(galpaoMantenedoraBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao", galpaomantenedora.IdGalpao);
            ViewBag.IdMantenedora = new SelectList(galpaoMantenedoraBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora", galpaomantenedora.IdMantenedora);
            return View(galpaomantenedora);
        }

        // POST: /OBLEVO/GalpaoMantenedoras/Edit/5
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult Edit([Bind(Include = "IdGalpaoMantenedora,IdMantenedora,IdGalpao")] GalpaoMantenedora galpaoMantenedora)
        {
            // Unlike Create, this call also passes the edited record's own id to the duplicate
            // check.
            bool existe = galpaoMantenedoraBusiness.VerificaSeExisteRegistroDuplicado(galpaoMantenedora.IdGalpao, galpaoMantenedora.IdMantenedora, galpaoMantenedora.IdGalpaoMantenedora);
            if (existe)
            {
                ModelState.AddModelError("", "Já existe um registro com este mesmo galpão e mantenedora.");
            }

            // Because of the Bind list, only IdGalpaoMantenedora, IdMantenedora and IdGalpao are
            // taken from the posted form.
            if (ModelState.IsValid)
            {
                galpaoMantenedoraBusiness.Salvar(galpaoMantenedora);
                //registrar no histórico
                this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.GalpaoMantenedora, galpaoMantenedora.IdGalpaoMantenedora, string.Empty, string.Empty, "Item editado: " + galpaoMantenedora.IdGalpaoMantenedora);

                return RedirectToAction("Index");
            }

            ViewBag.IdGalpao = new SelectList(galpaoMantenedoraBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao", galpaoMantenedora.IdGalpao);
            ViewBag.IdMantenedora = new SelectList(galpaoMantenedoraBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora", galpaoMantenedora.IdMantenedora);
            return View(galpaoMantenedora);
        }

        // GET: /OBLEVO/GalpaoMantenedoras/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            GalpaoMantenedora galpaomantenedora = galpaoMantenedoraBusiness.ObterUmComIncludes(id.Value);
            if (galpaomantenedora == null)
            {
                return HttpNotFound();
            }
            return View(galpaomantenedora);
        }

        // POST: /OBLEVO/GalpaoMantenedoras/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is looked up again by id. If it was removed after the confirmation page
            // was shown, the request gets 404 instead of trying to delete it.
            GalpaoMantenedora galpaomantenedora = galpaoMantenedoraBusiness.ObterUmComIncludes(id);
            if (galpaomantenedora == null)
            {
                return HttpNotFound();
            }

            //registrar no histórico
            this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.GalpaoMantenedora, galpaomantenedora.IdGalpaoMantenedora, string.Empty, string.Empty, "Item excluído: " + galpaomantenedora.IdGalpaoMantenedora);

            // The history entry above is saved before this call, so it stays even if the delete
            // fails.
            galpaoMantenedoraBusiness.Excluir(galpaomantenedora);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Both business objects are created along with each controller instance, and MVC creates a
        /// new controller for each request.
        /// </summary>
        private GalpaoMantenedoraBusiness galpaoMantenedoraBusiness = new GalpaoMantenedoraBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();
    }
}
