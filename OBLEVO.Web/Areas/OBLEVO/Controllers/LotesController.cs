/*
 * Serves the pages for Lote records: a list filtered by client, plus details, create, edit and
 * delete, with each change logged through HistoricoBusiness. Index takes the client chosen in a
 * posted form, keeps it in TempData and lists only that client's lots, and it shows an empty list
 * until a client is chosen. Create and Edit reject a name that LoteBusiness reports as already
 * used. Every path that shows their form again builds the IdCaixa select list in ViewBag.
 * DocumentoBusiness is used only to fill the client dropdown.
 */
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    [Authorize(Roles = "Administrador, Funcionário")]
    public class LotesController : BaseController
    {
        /// <summary>
        /// MVC creates a new controller for each request, so these instances are new each time and
        /// carry no state from one request to the next.
        /// </summary>
        private LoteBusiness loteBusiness = new LoteBusiness();
        private DocumentoBusiness documentoBusiness = new DocumentoBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: OBLEVO/Lotes
        public ActionResult Index(FormCollection form)
        {
            List<Lote> lotesLista = null;

            // Filtering runs only when the form has keys and IdCliente is not empty. For example,
            // IdCliente=7 stores 7 in TempData and asks for the lots of the Cliente whose
            // IdCliente is 7. A value that is not a number makes Convert.ToInt32 throw.
            if (form.HasKeys() && !string.IsNullOrEmpty(form["IdCliente"]))
            {
                TempData["IdCliente"] = form["IdCliente"];
                // Keep stops the entry from being removed at the end of this request after it is
                // read, so later code and the next request can still see it.
                TempData.Keep("IdCliente");

                lotesLista = loteBusiness.ObtemTodosDeUmCliente(new Cliente { IdCliente = Convert.ToInt32(form["IdCliente"]) });
            }
            else
            {
                // When no client is chosen, the stored value is cleared and the view gets an empty
                // list instead of every lot.
                TempData["IdCliente"] = null;
                TempData.Keep("IdCliente");

                lotesLista = new List<Lote>();
            }

            // When a client was chosen, the dropdown preselects it, so the page shows which filter
            // produced the list.
            if (TempData["IdCliente"] != null)
                ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", TempData["IdCliente"]);
            else
                ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");

            var lotes = loteBusiness.ObtemTodosComInclude();
            return View(lotesLista);
        }

        // GET: OBLEVO/Lotes/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Lote lote = loteBusiness.ObterUmComIncludes(id.Value);
            if (lote == null)
            {
                return HttpNotFound();
            }
            return View(lote);
        }

        // GET: OBLEVO/Lotes/Create
        public ActionResult Create()
        {
            ViewBag.IdCaixa = new SelectList(loteBusiness.ObtemTodasCaixas(), "IdCaixa", "NomeCaixa");
            return View();
        }

        // POST: OBLEVO/Lotes/Create
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se associar. Para 
        // obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdLote,IdCaixa,NumeroLote,NomeLote,PercentualLoteCheio")] Lote lote)
        {
            if (ModelState.IsValid)
            {
                // The check gets the name, the IdCaixa and the IdLote. If it reports a duplicate,
                // the error is added with an empty key so it shows as a message for the whole
                // form, and the view is returned with the IdCaixa list built again.
                if (loteBusiness.ExisteRegistroMesmoNome(lote.NomeLote, lote.IdCaixa, lote.IdLote))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    ViewBag.IdCaixa = new SelectList(loteBusiness.ObtemTodasCaixas(), "IdCaixa", "NomeCaixa", lote.IdCaixa);
                    return View(lote);
                }
                else
                {
                    loteBusiness.Salvar(lote);
                    // The entry is logged after Salvar and reads IdLote from the saved entity,
                    // with the message Item criado: followed by the name.
                    historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Lote, lote.IdLote, string.Empty, string.Empty, "Item criado: " + lote.NomeLote);
                    return RedirectToAction("Index");
                }
            }

            ViewBag.IdCaixa = new SelectList(loteBusiness.ObtemTodasCaixas(), "IdCaixa", "NomeCaixa", lote.IdCaixa);
            return View(lote);
        }

        // GET: OBLEVO/Lotes/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Lote lote = loteBusiness.ObterUmComIncludes(id.Value);
            if (lote == null)
            {
                return HttpNotFound();
            }
            // The select list preselects the lot's current IdCaixa.
            ViewBag.IdCaixa = new SelectList(loteBusiness.ObtemTodasCaixas(), "IdCaixa", "NomeCaixa", lote.IdCaixa);
            return View(lote);
        }

        // POST: OBLEVO/Lotes/Edit/5
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se associar. Para 
        // obter mais detalhes, veja https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdLote,IdCaixa,NumeroLote,NomeLote,PercentualLoteCheio,CodigoDeBarras")] Lote lote)
        {
            // Edit also binds CodigoDeBarras, which Create does not, so that value can come in
            // from the edit form.
            if (ModelState.IsValid)
            {
                if (loteBusiness.ExisteRegistroMesmoNome(lote.NomeLote, lote.IdCaixa, lote.IdLote))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    ViewBag.IdCaixa = new SelectList(loteBusiness.ObtemTodasCaixas(), "IdCaixa", "NomeCaixa", lote.IdCaixa);
                    return View(lote);
                }
                else
                {
                    loteBusiness.Salvar(lote);
                    historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Lote, lote.IdLote, string.Empty, string.Empty, "Item editado: " + lote.NomeLote);
                    return RedirectToAction("Index");
                }
            }
            ViewBag.IdCaixa = new SelectList(loteBusiness.ObtemTodasCaixas(), "IdCaixa", "NomeCaixa", lote.IdCaixa);
            return View(lote);
        }

        // GET: OBLEVO/Lotes/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Lote lote = loteBusiness.ObterUmComIncludes(id.Value);
            if (lote == null)
            {
                return HttpNotFound();
            }
            return View(lote);
        }

        // POST: OBLEVO/Lotes/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The lot is loaded by id and its history entry is written before Excluir, so the
            // message still has the name of the record being removed.
            var lote = loteBusiness.ObterUmComIncludes(id);
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Lote, lote.IdLote, string.Empty, string.Empty, "Item excluído: " + lote.NomeLote);
            loteBusiness.Excluir(lote);
            return RedirectToAction("Index");
        }
    }
}
