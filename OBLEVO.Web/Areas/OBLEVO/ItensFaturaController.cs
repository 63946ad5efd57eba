/*
 * Handles the line items of an invoice through MVC actions that list, show, create, edit and
 * delete them. Every action uses one shared DataContext. Create, Edit and DeleteConfirmed each
 * save a history entry through historicoBusiness, then return JSON holding a success flag and a
 * URL back to the Index of the item's invoice. The contract-item dropdowns offer only items from
 * the contract of the item's invoice.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;
using OBLEVO.Entities.Models.Generics;
using Microsoft.AspNet.Identity;
using OBLEVO.Data.Business;
using static OBLEVO.Entities.Models.Historico;
using OBLEVO.Web.Models;
using OBLEVO.Web.Areas.OBLEVO.Controllers;
using System.Data.Entity.Validation;

namespace OBLEVO.Web.Areas.OBLEVO
{
    [Authorize]
    public class ItensFaturaController : BaseController
    {
        /// <summary>
        /// One context per controller instance, used by all actions of a request and released in
        /// Dispose.
        /// </summary>
        private DataContext db = new DataContext();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        /// <summary>
        /// Here id is the invoice id, not an item id; it is put in ViewBag so the view knows which
        /// invoice the listed items belong to.
        /// </summary>
        public ActionResult Index(int id)
        {
            ViewBag.IdFatura = id;

            // The query is deferred and runs only at ToList. The Include calls load the invoice,
            // the contract item and its service with each row, so the view can show the service
            // description.
            var itensFatura = db.ItensFatura
                .Include(i => i.Fatura)
                .Include(i => i.ItensContrato)
                .Include(i => i.ItensContrato.Servico)
                .Where(p => p.IdFatura == id);

            return View(itensFatura.ToList());
        }

        // GET: ItensFatura/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }

            // Find returns an entity already tracked by the context if there is one; otherwise it
            // queries by primary key.
            ItensFatura itensFatura = db.ItensFatura.Find(id);

            if (itensFatura == null)
            {
                return HttpNotFound();
            }

            return View(itensFatura);
        }

        // GET: ItensFatura/Create
        public ActionResult Create(int IdFatura)
        {
            // The invoice's IdContrato limits the dropdown below: for an invoice whose IdContrato
            // is 7, only contract items with IdContrato 7 are listed, each shown by its
            // Servico.Descricao.
            var fatura = db.Fatura.FirstOrDefault(p => p.IdFatura == IdFatura);

            ViewBag.IdFatura = new SelectList(db.Fatura, "IdFatura", "IdFatura");
            ViewBag.IdItensContrato = new SelectList(db.ItensContrato.Include("Servico")
                                                                     .Where(p => p.IdContrato == fatura.IdContrato), "IdItensContrato", "Servico.Descricao");

            // The new item starts with the invoice id and the current time as its launch date, so
            // the form opens already filled in.
            var itensFaturas = new ItensFatura();
            itensFaturas.IdFatura = IdFatura;
            itensFaturas.DataLancamento = DateTime.Now;

            return View(itensFaturas);
        }

        // POST: ItensFatura/Create
        // Para se proteger de mais ataques, ative as propriedades específicas a que você quer se conectar. Para 
        // obter mais detalhes, consulte https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(ItensFatura itensFatura)
        {
            if (ModelState.IsValid)
            {
                // The requester is set on the server from the signed-in user after validation, so
                // a posted value is overwritten.
                itensFatura.SolicitanteUserId = User.Identity.GetUserId();
                db.ItensFatura.Add(itensFatura);
                // The history entry is written only after SaveChanges, so that IdItensFatura holds
                // the key assigned on insert.
                db.SaveChanges();

                this.historicoBusiness.Salvar(TiposDeFuncionalidades.ItemFatura, itensFatura.IdItensFatura, string.Empty,
                                             string.Empty, "Item criado: " + itensFatura.IdItensFatura);

                // Instead of redirecting, the client receives JSON carrying true and the Index URL
                // built from the item's invoice id.
                var url = Url.Action("Index", "ItensFatura", new ItensFaturaModel<int>(itensFatura.IdFatura));
                return Json(new MensagemResponse<bool, string>(true, url));
            }

            //else view
            var fatura = db.Fatura.FirstOrDefault(p => p.IdFatura == itensFatura.IdFatura);

            ViewBag.IdItensContrato = new SelectList(db.ItensContrato.Include("Servico")
                                                                     .Where(p => p.IdContrato == fatura.IdContrato), "IdItensContrato", "Servico.Descricao", itensFatura.IdItensContrato);
            ViewBag.IdFatura = new SelectList(db.Fatura, "IdFatura", "IdFatura", itensFatura.IdFatura);

            return View(itensFatura);
        }

        // GET: ItensFatura/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }

            ItensFatura itensFatura = db.ItensFatura.Find(id);

            if (itensFatura == null)
            {
                return HttpNotFound();
            }
            var fatura = db.Fatura.FirstOrDefault(p => p.IdFatura == itensFatura.IdFatura);
            ViewBag.IdItensContrato = new SelectList(db.ItensContrato.Include("Servico").Where(p => p.IdContrato == fatura.IdContrato), "IdItensContrato", "Servico.Descricao", itensFatura.IdItensContrato);
            ViewBag.IdFatura = new SelectList(db.Fatura, "IdFatura", "IdFatura", itensFatura.IdFatura);

            return View(itensFatura);
        }

        // POST: ItensFatura/Edit/5
        // Para se proteger de mais ataques, ative as propriedades específicas a que você quer se conectar. Para 
        // obter mais detalhes, consulte https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ItensFatura itensFatura)
        {
            if (ModelState.IsValid)
            {
                // Valor is computed on the server as quantity times the contract item's unit
                // value; for example, Quantidade 3 and a Valor of 50 give 150.
                var item = db.ItensContrato.FirstOrDefault(c => c.IdItensContrato == itensFatura.IdItensContrato);
                var total = (itensFatura.Quantidade * item.Valor);
                itensFatura.Valor = total;
                // Marking the posted object as Modified updates every mapped column from the
                // posted values without first loading the row.
                db.Entry(itensFatura).State = System.Data.Entity.EntityState.Modified;
                // SolicitanteUserId is left out of the update, so the requester stored at creation
                // is kept whatever the post bound.
                db.Entry(itensFatura).Property(p => p.SolicitanteUserId).IsModified = false;
                db.SaveChanges();
                this.historicoBusiness.Salvar(TiposDeFuncionalidades.ItemFatura, itensFatura.IdItensFatura, string.Empty,
                                             string.Empty, "Item editado: " + itensFatura.IdItensFatura);
                var url = Url.Action("Index", "ItensFatura", new ItensFaturaModel<int>(itensFatura.IdFatura));
                return Json(new MensagemResponse<bool, string>(true, url));
            }

             //else view
            var fatura = db.Fatura.FirstOrDefault(p => p.IdFatura == itensFatura.IdFatura);
            ViewBag.IdItensContrato = new SelectList(db.ItensContrato.Include("Servico")
                                                                     .Where(p => p.IdContrato == fatura.IdContrato), "IdItensContrato", "Servico.Descricao", itensFatura.IdItensContrato);
            ViewBag.IdFatura = new SelectList(db.Fatura, "IdFatura", "IdFatura", itensFatura.IdFatura);

            return View(itensFatura);
        }

        // GET: ItensFatura/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }

            ItensFatura itensFatura = db.ItensFatura.Find(id);

            if (itensFatura == null)
            {
                return HttpNotFound();
            }

            return View(itensFatura);
        }

        // POST: ItensFatura/Delete/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            ItensFatura itensFatura = db.ItensFatura.Find(id);
            if (itensFatura == null)
            {
                return HttpNotFound();
            }

            // History is recorded before the row is removed. IdFatura can still be read from the
            // in-memory object afterwards, so the URL below still works.
            this.historicoBusiness.Salvar(TiposDeFuncionalidades.ItemFatura, itensFatura.IdItensFatura, string.Empty,
                                             string.Empty, "Item excluído: " + itensFatura.IdItensFatura);

            db.ItensFatura.Remove(itensFatura);
            db.SaveChanges();

            var url = Url.Action("Index", "ItensFatura", new ItensFaturaModel<int>(itensFatura.IdFatura));
            return Json(new MensagemResponse<bool, string>(true, url));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context is disposed only when disposing is true, meaning Dispose was called
                // explicitly and not from a finalizer.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
