/*
 * Handles administration of Setor records, each tied to a client through IdCliente. It follows the
 * same read, create, edit and delete flow as the other admin controllers, and each change is
 * logged through HistoricoBusiness. Index is a filtered list: the mantenedora and client chosen in
 * the form are stored in TempData and kept for the next request, then used to query the sectors
 * and to fill the two filter drop-downs. Every action that returns a create or edit form rebuilds
 * ViewBag.IdCliente first, because ViewBag does not carry over from an earlier request.
 */
using System;
using System.Net;
using System.Web.Mvc;
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    [Authorize(Roles = "Administrador, Funcionário")]
    public class SetoresController : BaseController
    {
        /// <summary>
        /// MVC creates a controller per request by default, so these business objects live only for
        /// one request.
        /// </summary>
        private SetorBusiness setorBusiness = new SetorBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        #region Read
        // GET: Setor
        public ActionResult Index(FormCollection form)
        {
            System.Collections.Generic.List<Setor> modelSetor = null;
            // These are used only by Index to fill the mantenedora and client filters.
            MantenedoraBusiness mantenedoraBusiness = new MantenedoraBusiness();
            ClienteBusiness clienteBusiness = new ClienteBusiness();

            // Because && binds tighter than ||, the condition reads as (HasKeys and IdMantenedora
            // set) or IdCliente set. A form with only IdCliente=7 therefore takes the filtered
            // branch.
            if (form.HasKeys() && !string.IsNullOrEmpty(form["IdMantenedora"]) || !string.IsNullOrEmpty(form["IdCliente"]))
            {
                TempData["IdMantenedora"] = form["IdMantenedora"];
                TempData["IdCliente"] = form["IdCliente"];

                // Keep stops these values from being dropped once they are read, so they are still
                // there on the next request.
                TempData.Keep("IdMantenedora");
                TempData.Keep("IdCliente");

                // An empty filter becomes null instead of an id. Any other value goes through
                // Convert.ToInt32, so "3" gives 3, and text that is not a number throws
                // FormatException.
                int? idMantenedora = TempData["IdMantenedora"] != string.Empty ? (int?)Convert.ToInt32(TempData["IdMantenedora"]) : null;
                int? idCliente = TempData["IdCliente"] != string.Empty ? (int?)Convert.ToInt32(TempData["IdCliente"]) : null;

                // Either id may be null here, for example when only the client filter was chosen.
                modelSetor = setorBusiness.ObtemTodosComIncludeDaMantenedoraCliente(idMantenedora, idCliente);
            }
            else
            {
                // With no filter chosen, the stored values are cleared, and an empty list is shown
                // in place of loading every sector.
                TempData["IdMantenedora"] = null;
                TempData["IdCliente"] = null;

                TempData.Keep("IdMantenedora");
                TempData.Keep("IdCliente");

                modelSetor = new System.Collections.Generic.List<Setor>();
            }

            // TempData returns object, so these != compare an object with string.Empty, not two
            // strings.
            if (TempData["IdMantenedora"] != string.Empty || TempData["IdCliente"] != string.Empty)
            {
                ViewBag.IdMantenedora = new SelectList(mantenedoraBusiness.ObterTodos(), "IdMantenedora", "NomeMantenedora", TempData["IdMantenedora"]);
                // Convert.ToInt32 turns a null TempData value into 0, so the client list is asked
                // for mantenedora 0 when no mantenedora is stored. The stored ids are passed as
                // the selected values.
                ViewBag.IdCliente = new SelectList(clienteBusiness.DeUmaMantenedora(Convert.ToInt32(TempData["IdMantenedora"])), "IdCliente", "NomeCliente", TempData["IdCliente"]);
            }
            else
            {
                ViewBag.IdMantenedora = new SelectList(mantenedoraBusiness.ObterTodos(), "IdMantenedora", "NomeMantenedora");
                // Without a selected mantenedora, every client is offered.
                ViewBag.IdCliente = new SelectList(clienteBusiness.ObterTodos(), "IdCliente", "NomeCliente");
            }

            return View(modelSetor);
        }

        // GET: Setor/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            // The Includes variant is used by Details, Edit and both Delete actions, while Index
            // uses its own filtered query.
            Setor modelSetor = setorBusiness.ObterUmComIncludes(id.Value);
            if (modelSetor == null)
            {
                return HttpNotFound();
            }

            return View(modelSetor);
        }
        #endregion

        #region Create
        // GET: Setor/Create
        public ActionResult Create()
        {
            // The create form lists clients from SetorBusiness, not from the ClienteBusiness used
            // by the Index filter.
            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            return View();
        }

        // POST: Setor/Create
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer realizar o bind.
        // Para obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdSetor,NomeSetor,TelefoneSetor,SiglaSetor,IdCliente")] Setor setor)
        {
            if (ModelState.IsValid)
            {
                // The name check takes IdCliente too, so a duplicate is judged together with the
                // client chosen.
                if (setorBusiness.ExisteRegistroMesmoNome(setor.NomeSetor, setor.IdCliente))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    // The drop-down is rebuilt with the posted client selected, so the redisplayed
                    // form keeps the user's choice.
                    ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", setor.IdCliente);
                    return View(setor);
                }

                setorBusiness.Salvar(setor);
                // This runs only after Salvar returns, so a failed save leaves no history entry.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Setor, setor.IdSetor, string.Empty, string.Empty, "Item criado: " + setor.NomeSetor);

                return RedirectToAction("Index");
            }

            // This is the same rebuild as above, for the path where validation failed.
            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", setor.IdCliente);
            return View(setor);
        }
        #endregion

        #region Update
        // GET: Setor/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Setor modelSetor = setorBusiness.ObterUmComIncludes(id.Value);
            if (modelSetor == null)
            {
                return HttpNotFound();
            }

            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", modelSetor.IdCliente);
            return View(modelSetor);
        }

        // POST: Setor/Edit/5
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer realizar o bind.
        // Para obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdSetor,NomeSetor,TelefoneSetor,SiglaSetor,IdCliente")] Setor setor)
        {
            if (ModelState.IsValid)
            {
                // Besides the name and client, the sector's own IdSetor is passed, which Create
                // does not do.
                if (setorBusiness.ExisteRegistroMesmoNome(setor.NomeSetor, setor.IdCliente, setor.IdSetor))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", setor.IdCliente);
                    return View(setor);
                }

                setorBusiness.Salvar(setor);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Setor, setor.IdSetor, string.Empty, string.Empty, "Item editado: " + setor.NomeSetor);

                return RedirectToAction("Index");
            }

            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", setor.IdCliente);
            return View(setor);
        }
        #endregion

        #region Delete
        // GET: Setor/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Setor modelSetor = setorBusiness.ObterUmComIncludes(id.Value);
            if (modelSetor == null)
            {
                return HttpNotFound();
            }

            return View(modelSetor);
        }

        // POST: Setor/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The posted id is looked up again, and a sector already gone by the time of the post
            // gives 404.
            Setor modelSetor = setorBusiness.ObterUmComIncludes(id);
            if (modelSetor == null)
            {
                return HttpNotFound();
            }

            // The history entry is written before Excluir so the message can still read NomeSetor
            // from the loaded record.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Setor, modelSetor.IdSetor, string.Empty, string.Empty, "Item excluído: " + modelSetor.NomeSetor);

            setorBusiness.Excluir(modelSetor);

            return RedirectToAction("Index");
        }
        #endregion
    }
}
