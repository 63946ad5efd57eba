/*
 * Handles administration of Descritor records: listing, viewing, creating, editing and deleting
 * them through DescritorBusiness, and writing a HistoricoBusiness entry for each create, edit and
 * delete. Each lookup action (Details, Edit and Delete on GET) follows the same order: it rejects
 * a missing id with 400, loads the record, and answers 404 if the record is not found. The POST
 * actions first check the anti-forgery token, then the model state, then the name uniqueness. They
 * save, log to history and redirect to Index. The history entry is written just before the record
 * is removed on delete and just after it is saved on create and edit.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Mvc;
using OBLEVO.Data;
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Users in either listed role can reach every action here; others are refused before any
    /// action runs.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class DescritoresController : BaseController
    {
        /// <summary>
        /// MVC creates a controller per request by default, so these business objects are not
        /// shared across requests.
        /// </summary>
        private DescritorBusiness descritorBusiness = new DescritorBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        #region Read
        // GET: Descritores
        public ActionResult Index()
        {
            IEnumerable<Descritor> modelDescritor = descritorBusiness.ObterTodos();

            return View(modelDescritor);
        }

        // GET: Descritor/Details/5
        public ActionResult Details(int? id)
        {
            // A missing id is a malformed request (400), kept apart from an id that matches no
            // record (404 below).
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Descritor modelDescritor = descritorBusiness.ObterUm(id.Value);
            if (modelDescritor == null)
            {
                return HttpNotFound();
            }

            return View(modelDescritor);
        }
        #endregion

        #region Create
        // GET: Descritor/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: Descritor/Create
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer realizar o bind.
        // Para obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdDescritor,NomeDescritor,TipoDadoDescritor,TamanhoMaximo")] Descritor descritor)
        {
            // When validation fails, the same view is returned with the bound values, so the user
            // sees the errors and the entered data.
            if (ModelState.IsValid)
            {
                // The name is checked before saving, so a duplicate name adds a form-level error
                // and nothing is saved or logged.
                if (descritorBusiness.ExisteRegistroMesmoNome(descritor.NomeDescritor))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    return View(descritor);
                }

                descritorBusiness.Salvar(descritor);

                // This runs after Salvar, so if saving throws, no history entry is written. The
                // two empty strings fill the middle arguments for every Descritor entry in this
                // controller.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Descritor, descritor.IdDescritor, string.Empty, string.Empty, "Item criado: " + descritor.NomeDescritor);

                return RedirectToAction("Index");
            }

            return View(descritor);
        }
        #endregion

        #region Update
        // GET: Descritores/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Descritor modelDescritor = descritorBusiness.ObterUm(id.Value);
            if (modelDescritor == null)
            {
                return HttpNotFound();
            }

            return View(modelDescritor);
        }

        // POST: Descritores/Edit/5
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer realizar o bind.
        // Para obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdDescritor,NomeDescritor,TipoDadoDescritor,TamanhoMaximo")] Descritor descritor)
        {
            if (ModelState.IsValid)
            {
                // Unlike Create, the record's own IdDescritor is passed along with the name.
                if (descritorBusiness.ExisteRegistroMesmoNome(descritor.NomeDescritor, descritor.IdDescritor))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    return View(descritor);
                }

                descritorBusiness.Salvar(descritor);

                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Descritor, descritor.IdDescritor, string.Empty, string.Empty, "Item editado: " + descritor.NomeDescritor);

                return RedirectToAction("Index");
            }

            return View(descritor);
        }
        #endregion

        #region Delete
        // GET: Descritor/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Descritor modelDescritor = descritorBusiness.ObterUm(id.Value);
            if (modelDescritor == null)
            {
                return HttpNotFound();
            }

            return View(modelDescritor);
        }

        // POST: Descritor/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is loaded again from the posted id rather than bound from the form, so
            // the name logged below is the stored one.
            Descritor modelDescritor = descritorBusiness.ObterUm(id);
            if (modelDescritor == null)
            {
                return HttpNotFound();
            }

            // History is written before Excluir, while modelDescritor still holds the name used in
            // the message.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Descritor, modelDescritor.IdDescritor, string.Empty, string.Empty, "Item excluído: " + modelDescritor.NomeDescritor);

            descritorBusiness.Excluir(modelDescritor);

            return RedirectToAction("Index");
        }
        #endregion
    }
}
