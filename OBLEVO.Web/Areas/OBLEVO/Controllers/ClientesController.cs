/*
 * Manages Cliente records for users in the Administrador or Funcionário roles, grouped by the
 * Mantenedora each client belongs to, and answers two JSON requests. Index reads the chosen
 * Mantenedora from the posted form and keeps it in TempData. It returns only that Mantenedora's
 * clients, or an empty list when none is chosen. Create and Edit refuse a name already used within
 * the same Mantenedora before saving through ClienteBusiness, and each create, edit and delete is
 * logged through HistoricoBusiness. Create and Edit rebuild the IdMantenedora select list on each
 * render, preselecting the client's Mantenedora when the form already has one.
 */
using Microsoft.AspNet.Identity;
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using static OBLEVO.Entities.Models.Historico;
using OBLEVO.Entities.Models.Views;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// AuthorizeAttribute splits Roles on commas and trims each entry, so a user in either role is
    /// let in.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class ClientesController : BaseController
    {
        #region Ações Genéricas

        private ClienteBusiness clienteBusiness = new ClienteBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: OBLEVO/Clientes
        public ActionResult Index(FormCollection form)
        {
            // The same action handles the first visit and the filter post. With no IdMantenedora
            // value, no clients are listed at all.
            List<Cliente> listaCliente = null;
            MantenedoraBusiness mantenedoraBusiness = new MantenedoraBusiness();

            // HasKeys is false when the request carries no form fields. That case and an empty
            // IdMantenedora value both take the else branch and show the empty list.
            if (form.HasKeys() && !string.IsNullOrEmpty(form["IdMantenedora"]))
            {
                TempData["IdMantenedora"] = form["IdMantenedora"];
                // Keep makes the entry survive past this request, so the chosen Mantenedora is
                // still in TempData for the next one.
                TempData.Keep("IdMantenedora");

                // Convert.ToInt32 throws FormatException on a value that is not a number. Example:
                // IdMantenedora "3" stores "3" in TempData and lists only clients of Mantenedora
                // 3, and 3 then appears preselected in the filter list.
                listaCliente = clienteBusiness
                    .ObtemTodosComIncludeDaMantenedora(Convert.ToInt32(form["IdMantenedora"]));
            }
            else
            {
                // The null is kept as well, so the next request also finds no stored filter.
                TempData["IdMantenedora"] = null;
                TempData.Keep("IdMantenedora");

                listaCliente = new List<Cliente>();
            }

            // One of the branches above has just set TempData, so this test only tells whether a
            // filter was posted.
            if (TempData["IdMantenedora"] != null)
                ViewBag.IdMantenedora = new SelectList(mantenedoraBusiness.ObterTodos(), "IdMantenedora", "NomeMantenedora", TempData["IdMantenedora"]);
            else
                ViewBag.IdMantenedora = new SelectList(mantenedoraBusiness.ObterTodos(), "IdMantenedora", "NomeMantenedora");

            return View(listaCliente);
        }

        // GET: OBLEVO/Clientes/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Cliente cliente = clienteBusiness.ObterUmComIncludes((int)id);
            if (cliente == null)
            {
                return HttpNotFound();
            }
            return View(cliente);
        }

        // GET: OBLEVO/Clientes/Create
        public ActionResult Create()
        {
            ViewBag.IdMantenedora = new SelectList(clienteBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora");
            return View();
        }

        // POST: OBLEVO/Clientes/Create
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se conectar. Para 
        // obter mais detalhes, consulte https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdCliente,NomeCliente,EmailCliente,ContatoCliente,IdMantenedora,IdEndereco,RazaoSocial,CNPJ,InscricaoEstadual,TelefoneEmpresarial,CelularEmpresarial, Endereco")] Cliente cliente)
        {
            if (ModelState.IsValid)
            {
                // Create passes null as the third argument, while Edit passes the client's own
                // IdCliente. A match adds an error that is not tied to any field and shows the
                // form again without saving.
                if (this.clienteBusiness.ExisteRegistroMesmoNome(cliente.NomeCliente, cliente.IdMantenedora,null))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    ViewBag.IdMantenedora = new SelectList(clienteBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora", cliente.IdMantenedora);
                    return View(cliente);
                }

                // The history entry is written after Salvar and reads IdCliente from the same
                // object, so it records whatever id the object holds once saved.
                clienteBusiness.Salvar(cliente);
                historicoBusiness.Salvar(TiposDeFuncionalidades.Cliente, cliente.IdCliente, "", "", "Item criado: " + cliente.NomeCliente);

                return RedirectToAction("Index");
            }

            // This runs only when validation fails. The list is rebuilt because ViewBag is not
            // kept between requests.
            ViewBag.IdMantenedora = new SelectList(clienteBusiness.ObtemTodasMantenedoras(),
                "IdMantenedora", "NomeMantenedora", cliente.IdMantenedora);
            return View(cliente);
        }

        // GET: OBLEVO/Clientes/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Cliente cliente = clienteBusiness.ObterUmComIncludes((int)id);
            if (cliente == null)
            {
                return HttpNotFound();
            }
            ViewBag.IdMantenedora = new SelectList(clienteBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora", cliente.IdMantenedora);
            return View(cliente);
        }

        // POST: OBLEVO/Clientes/Edit/5
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se conectar. Para 
        // obter mais detalhes, consulte https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdCliente,NomeCliente,EmailCliente,ContatoCliente,IdMantenedora,IdEndereco,RazaoSocial,CNPJ,InscricaoEstadual,TelefoneEmpresarial,CelularEmpresarial, Endereco")] Cliente cliente)
        {
            if (ModelState.IsValid)
            {
                // Unlike Create, this passes the client's own IdCliente as the third argument.
                if (this.clienteBusiness.ExisteRegistroMesmoNome(cliente.NomeCliente, cliente.IdMantenedora, cliente.IdCliente))
                {
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    ViewBag.IdMantenedora = new SelectList(clienteBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora", cliente.IdMantenedora);
                    return View(cliente);
                }

                clienteBusiness.Salvar(cliente);
                historicoBusiness.Salvar(TiposDeFuncionalidades.Cliente, cliente.IdCliente, "", "", "Item editado: " + cliente.NomeCliente);

                return RedirectToAction("Index");
            }

            ViewBag.IdMantenedora = new SelectList(clienteBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora", cliente.IdMantenedora);
            return View(cliente);
        }

        // GET: OBLEVO/Clientes/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Cliente cliente = clienteBusiness.ObterUmComIncludes((int)id);
            if (cliente == null)
            {
                return HttpNotFound();
            }
            return View(cliente);
        }

        // POST: OBLEVO/Clientes/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is logged before Excluir, so its name and id are read before it is
            // removed.
            Cliente cliente = clienteBusiness.ObterUmComIncludes(id);

            //Salva a exclusão no histórico
            this.historicoBusiness.Salvar(TiposDeFuncionalidades.Cliente, cliente.IdCliente,"","","Item excluído: " + cliente.NomeCliente);

            this.clienteBusiness.Excluir(cliente);
            return RedirectToAction("Index");
        }

        #endregion Ações Genéricas

        #region Ações Específicas do Gerenciador

        /// <summary>
        /// Json without JsonRequestBehavior.AllowGet refuses GET requests, so this action needs to
        /// stay POST-only.
        /// </summary>
        [HttpPost]
        public ActionResult CarregaListaDeCliente(int idMantenedora)
        {
            // The signed-in user's id is passed along with the Mantenedora id, so the returned
            // list depends on both.
            string idUsuario = User.Identity.GetUserId();

            List<Cliente> clienteList = clienteBusiness.ObterDeUmaMantenedora(idMantenedora, idUsuario);
            return Json(clienteList);
        }

        [HttpGet]
        public ActionResult GetDetalheCliente(int idCliente)
        {
            // The response is built from the DadosCliente returned by RetornarDetalheCliente, not
            // from a Cliente entity.
            DadosCliente cliente = clienteBusiness.RetornarDetalheCliente(idCliente);
            // AllowGet is needed because this action answers GET. Without it, MVC throws instead
            // of writing the JSON.
            return Json(cliente, JsonRequestBehavior.AllowGet);
        }

        #endregion
    }
}
