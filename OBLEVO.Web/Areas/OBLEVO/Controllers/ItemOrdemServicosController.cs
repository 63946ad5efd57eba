/*
 * An ASP.NET MVC controller that lists, shows, creates, edits and deletes service-order items for
 * the roles named in the Authorize attribute. Every action except the null-id shortcuts calls the
 * inherited OrdemServicoDeOutroCliente with the item's order id, and answers 403 Forbidden when it
 * returns true. Data access goes through ItemOrdemServicoBusiness, and each create, edit and
 * delete also writes a Historico entry through HistoricoBusiness. The GET form actions and the
 * failed-validation POST paths fill the same two select lists, IdDocumento and IdOrdemServico, in
 * ViewBag.
 */
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Net;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    [Authorize(Roles = "Administrador, Funcionário, Cliente")]
    public class ItemOrdemServicosController : BaseController
    {
        /// <summary>
        /// Created once per controller instance, so each request gets fresh business objects.
        /// </summary>
        ItemOrdemServicoBusiness itemOrdemServicoBusiness = new ItemOrdemServicoBusiness();
        HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        public ActionResult Index(int id)
        {
            if (OrdemServicoDeOutroCliente(id))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            // The order id goes into ViewBag so the list view can carry it forward, for example
            // into links to Create for the same order.
            ViewBag.IdOrdemServico = id;

            List<ItemOrdemServico> itens = itemOrdemServicoBusiness.ObtemTodosComInclude(id);
            return View(itens);
        }

        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // The id is only unwrapped after the null check above, so a missing id yields 400
            // rather than an exception.
            ItemOrdemServico itemOrdemServico = itemOrdemServicoBusiness.ObterUmComIncludes(id.Value);
            if (itemOrdemServico == null)
            {
                return HttpNotFound();
            }
            // The check runs only after the item is loaded, because the order id comes from the
            // stored item and not from the request.
            if (OrdemServicoDeOutroCliente(itemOrdemServico.IdOrdemServico))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            return View(itemOrdemServico);
        }

        public ActionResult Create(int IdOrdemServico)
        {
            if (OrdemServicoDeOutroCliente(IdOrdemServico))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            ViewBag.IdDocumento = new SelectList(itemOrdemServicoBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento");
            // The order list uses IdOrdemServico for both value and text, so the dropdown shows
            // the bare ids.
            ViewBag.IdOrdemServico = new SelectList(itemOrdemServicoBusiness.ObtemTodasOrdensServicos(), "IdOrdemServico", "IdOrdemServico");

            ItemOrdemServico itemOrdemServico = new ItemOrdemServico();

            // The new item is preset with the order from the request, so the form opens already
            // tied to that order.
            itemOrdemServico.IdOrdemServico = IdOrdemServico;

            return View(itemOrdemServico);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdItemOrdemServico,IdDocumento,DataDevolucao,IdOrdemServico,EntregaraNaProximaOS,ObservacaoEntrega")] ItemOrdemServico itemOrdemServico)
        {
            if (OrdemServicoDeOutroCliente(itemOrdemServico.IdOrdemServico))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            if (ModelState.IsValid)
            {
                itemOrdemServicoBusiness.Salvar(itemOrdemServico);
                // IdItemOrdemServico is read after Salvar, so the history text holds whatever key
                // Salvar leaves on the entity.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ItemOrdemServico, itemOrdemServico.IdItemOrdemServico, string.Empty, string.Empty, "Item criado: " + itemOrdemServico.IdItemOrdemServico);

                var url = Url.Action("Index", "ItemOrdemServicos", new { id = itemOrdemServico.IdOrdemServico });

                // On success this action returns JSON with actionSuccess and the Index URL for the
                // order instead of redirecting. Invalid input still gets the HTML form back.
                return Json(new { actionSuccess = true, action = url });
            }

            // Rebuilding the lists with the posted values as selection keeps the user's choices
            // when the form is shown again.
            ViewBag.IdDocumento = new SelectList(itemOrdemServicoBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento", itemOrdemServico.IdDocumento);
            ViewBag.IdOrdemServico = new SelectList(itemOrdemServicoBusiness.ObtemTodasOrdensServicos(), "IdOrdemServico", "IdOrdemServico", itemOrdemServico.IdOrdemServico);
            return View(itemOrdemServico);
        }

        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            ItemOrdemServico itemOrdemServico = itemOrdemServicoBusiness.ObterUmComIncludes(id.Value);
            if (itemOrdemServico == null)
            {
                return HttpNotFound();
            }
            if (OrdemServicoDeOutroCliente(itemOrdemServico.IdOrdemServico))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            ViewBag.IdDocumento = new SelectList(itemOrdemServicoBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento", itemOrdemServico.IdDocumento);
            ViewBag.IdOrdemServico = new SelectList(itemOrdemServicoBusiness.ObtemTodasOrdensServicos(), "IdOrdemServico", "IdOrdemServico", itemOrdemServico.IdOrdemServico);
            return View(itemOrdemServico);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdItemOrdemServico,IdDocumento,DataDevolucao,IdOrdemServico,EntregaraNaProximaOS,ObservacaoEntrega,ProcessadaDevolucao,NumeroCaixaOrigem,NumeroLoteOrigem,NumeroCaixaDestino,NumeroLoteDestino,DetalheOsEmprestimo")] ItemOrdemServico itemOrdemServico)
        {
            // The stored row is loaded so the check below can use its order id, not just the one
            // posted in the form.
            var gravado = itemOrdemServicoBusiness.ObterUm(itemOrdemServico.IdItemOrdemServico);
            // Both the posted and the stored order ids must pass. This stops an item from being
            // moved out of, or into, an order that fails the check. If no stored row exists, only
            // the posted id is checked.
            if (OrdemServicoDeOutroCliente(itemOrdemServico.IdOrdemServico) || (gravado != null && OrdemServicoDeOutroCliente(gravado.IdOrdemServico)))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            if (ModelState.IsValid)
            {
                itemOrdemServicoBusiness.Salvar(itemOrdemServico);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ItemOrdemServico, itemOrdemServico.IdItemOrdemServico, string.Empty, string.Empty, "Item editado: " + itemOrdemServico.IdItemOrdemServico);
                return RedirectToAction("Index", new { id = itemOrdemServico.IdOrdemServico });
            }
            ViewBag.IdDocumento = new SelectList(itemOrdemServicoBusiness.ObtemTodosDocumentos(), "IdDocumento", "DescricaoDocumento", itemOrdemServico.IdDocumento);
            ViewBag.IdOrdemServico = new SelectList(itemOrdemServicoBusiness.ObtemTodasOrdensServicos(), "IdOrdemServico", "IdOrdemServico", itemOrdemServico.IdOrdemServico);
            return View(itemOrdemServico);
        }

        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            ItemOrdemServico itemOrdemServico = itemOrdemServicoBusiness.ObterUmComIncludes(id.Value);
            if (itemOrdemServico == null)
            {
                return HttpNotFound();
            }
            if (OrdemServicoDeOutroCliente(itemOrdemServico.IdOrdemServico))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            return View(itemOrdemServico);
        }

        [ValidateAntiForgeryToken]
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            // The item is loaded again on POST rather than trusting the confirmation page, so a
            // deleted or foreign item gives 404 or 403 here.
            var itemOrdemServico = itemOrdemServicoBusiness.ObterUmComIncludes(id);
            if (itemOrdemServico == null)
            {
                return HttpNotFound();
            }
            if (OrdemServicoDeOutroCliente(itemOrdemServico.IdOrdemServico))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            // The history entry is saved before Excluir, while the item's id is still at hand.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ItemOrdemServico, itemOrdemServico.IdItemOrdemServico, string.Empty, string.Empty, "Item excluído: " + itemOrdemServico.IdItemOrdemServico);
            itemOrdemServicoBusiness.Excluir(itemOrdemServico);
            // The redirect uses the order id read from the entity that was loaded before the
            // deletion.
            return RedirectToAction("Index", new { id = itemOrdemServico.IdOrdemServico });
        }
    }
}
