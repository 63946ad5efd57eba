/*
 * Serves the create, read, update and delete pages for EstruturaFisica records, limited by role,
 * and logs each create, edit and delete through HistoricoBusiness. The GET actions for Details,
 * Edit and Delete follow one pattern: a missing id returns 400 and an id with no record returns
 * 404. The Create and Edit forms need the IdGalpao select list in ViewBag, so every path that
 * renders those views builds it again. A POST endpoint also returns, as JSON, the structures that
 * belong to one Galpao.
 */
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using System;
using System.Net;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// A user in either of the listed roles is allowed in, because the comma-separated string is
    /// split and each role is checked.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class EstruturasFisicasController : BaseController
    {
        /// <summary>
        /// MVC builds a new controller for each request, so these business objects are created
        /// fresh each time and are not shared between requests.
        /// </summary>
        private EstruturaFisicaBusiness estruturaFisicaBusiness = new EstruturaFisicaBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: OBLEVO/EstruturasFisicas
        public ActionResult Index()
        {
            var estruturasFisicas = estruturaFisicaBusiness.ObtemTodosComInclude();
            return View(estruturasFisicas);
        }

        // GET: OBLEVO/EstruturasFisicas/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            EstruturaFisica estruturaFisica = estruturaFisicaBusiness.ObterUmComIncludes(id.Value);
            if (estruturaFisica == null)
            {
                return HttpNotFound();
            }
            return View(estruturaFisica);
        }

        // GET: OBLEVO/EstruturasFisicas/Create
        public ActionResult Create()
        {
            // The list posts IdGalpao as its value and shows NomeGalpao as its text, with nothing
            // preselected.
            ViewBag.IdGalpao = new SelectList(estruturaFisicaBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao");
            return View();
        }

        // POST: OBLEVO/EstruturasFisicas/Create
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se associar. Para 
        // obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdEstruturaFisica,IdChildren,TipoEstrutura,NomeEstrutura,IdGalpao,QuantidadeMaximaCaixas,NotaEstrutura,CodeDeBarrasEstrutura,ObservacaoEstrutura")] EstruturaFisica estruturaFisica)
        {
            // Only the properties named in Bind are filled from the form, and if validation fails
            // nothing is saved and the form is shown again.
            if (ModelState.IsValid)
            {
                estruturaFisicaBusiness.Salvar(estruturaFisica);
                // The history entry reads IdEstruturaFisica after Salvar and passes empty strings
                // for the two middle text arguments, with a message such as Item criado: followed
                // by the name.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.EstruturaFisica, estruturaFisica.IdEstruturaFisica, string.Empty, string.Empty, "Item criado: " + estruturaFisica.NomeEstrutura);
                return RedirectToAction("Index");
            }

            // ViewBag does not carry over from the GET request, so the list is built again with
            // the posted IdGalpao preselected, which keeps the user's choice while errors are
            // shown.
            ViewBag.IdGalpao = new SelectList(estruturaFisicaBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao", estruturaFisica.IdGalpao);
            return View(estruturaFisica);
        }

        // GET: OBLEVO/EstruturasFisicas/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            EstruturaFisica estruturaFisica = estruturaFisicaBusiness.ObterUmComIncludes(id.Value);
            if (estruturaFisica == null)
            {
                return HttpNotFound();
            }
            // Preselects the structure's current IdGalpao so the edit form opens on the stored
            // value.
            ViewBag.IdGalpao = new SelectList(estruturaFisicaBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao", estruturaFisica.IdGalpao);
            return View(estruturaFisica);
        }

        // POST: OBLEVO/EstruturasFisicas/Edit/5
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se associar. Para 
        // obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdEstruturaFisica,IdChildren,TipoEstrutura,NomeEstrutura,IdGalpao,QuantidadeMaximaCaixas,NotaEstrutura,CodeDeBarrasEstrutura,ObservacaoEstrutura")] EstruturaFisica estruturaFisica)
        {
            if (ModelState.IsValid)
            {
                estruturaFisicaBusiness.Salvar(estruturaFisica);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.EstruturaFisica, estruturaFisica.IdEstruturaFisica, string.Empty, string.Empty, "Item editado: " + estruturaFisica.NomeEstrutura);
                return RedirectToAction("Index");
            }
            ViewBag.IdGalpao = new SelectList(estruturaFisicaBusiness.ObtemTodosGalpoes(), "IdGalpao", "NomeGalpao", estruturaFisica.IdGalpao);
            return View(estruturaFisica);
        }

        // GET: OBLEVO/EstruturasFisicas/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            EstruturaFisica estruturaFisica = estruturaFisicaBusiness.ObterUmComIncludes(id.Value);
            if (estruturaFisica == null)
            {
                return HttpNotFound();
            }
            return View(estruturaFisica);
        }

        // POST: OBLEVO/EstruturasFisicas/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is loaded again by id, and an id that no longer exists returns 404 before
            // any history is written.
            var estruturaFisica = estruturaFisicaBusiness.ObterUmComIncludes(id);
            if (estruturaFisica == null)
            {
                return HttpNotFound();
            }
            // The history entry is saved before Excluir, while the loaded entity still supplies
            // its id and name for the message.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.EstruturaFisica, estruturaFisica.IdEstruturaFisica, string.Empty, string.Empty, "Item excluído: " + estruturaFisica.NomeEstrutura);
            estruturaFisicaBusiness.Excluir(estruturaFisica);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Only POST reaches this action, and it returns the list from ObterDeUmGalpao serialized
        /// as JSON instead of a view.
        /// </summary>
        [HttpPost]
        public ActionResult CarregaEstruturasDoGalpao(int idGalpao)
        {
            var estruturas = estruturaFisicaBusiness.ObterDeUmGalpao(idGalpao);
            return Json(estruturas);
        }
    }
}
