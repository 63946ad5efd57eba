/*
 * Serves the MVC pages and JSON endpoints that list, create, edit, move through statuses, report
 * on and delete service orders (OrdemServico) for users in the three authorized roles. Each action
 * hands data work to OrdemServicoBusiness. Most state changes also write an entry through
 * HistoricoBusiness. Both objects are held as fields for the life of the controller instance. Form
 * pages rebuild their dropdown lists in ViewBag on every render, including after failed
 * validation, because ViewBag does not survive into a new request. Several state-changing actions
 * first call OrdemServicoDeOutroCliente and answer 403, or skip the change, when it returns true.
 * Then they redirect to a list chosen by whether the user is in the Administrador role. The
 * devolution and pedido endpoints exchange OrdemServicoDTO as JSON and mark failures with ERRO = 1
 * plus a MensagemRetorno text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using OBLEVO.Entities.Models;
using OBLEVO.Data.Business;
using OBLEVO.Data.Business.Models;
using System.IO;
using Microsoft.AspNet.Identity;
using OBLEVO.Data.Business.Specs;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Every action here needs a logged-in user in at least one of these roles; individual actions
    /// add no further role attribute, and only ExcluirDocumentoDaOs, FinalizarOs,
    /// FinalizarOsAdministrador and CancelarOs check User.IsInRole, and only to pick where to
    /// redirect.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário, Cliente")]
    public class OrdemServicosController : BaseController
    {
        /// <summary>
        /// Shared by almost every action; ObterOs declares its own local instance with the same
        /// name, which hides this field inside that method.
        /// </summary>
        OrdemServicoBusiness ordemServicoBusiness = new OrdemServicoBusiness();
        /// <summary>
        /// Records audit entries; callers pass the functionality type, the order id, two empty
        /// strings and a free-text message describing the change.
        /// </summary>
        HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: /OBLEVO/OrdemServicos/

        public ActionResult Index()
        {

            // Returns the bare view with no model; the list pages below load their own data.
            return View();
        }

        #region Atendente
        /// <summary>
        /// The posted form picks one of three modes: show every order, filter by status, type and
        /// number, or show an empty list.
        /// </summary>
        public ActionResult IndexGerenciarOSAtendente(FormCollection form)
        {
            // Stays null only until one of the three branches below assigns it, so the view always
            // gets a list, possibly empty.
            List<OrdemServico> listaOrdemServico = null;
            //Quando o form for submetido para trazer todas as ordens de serviço, virá o valor todos na variável.
            if (form.HasKeys() && form["txtTodos"] == "true,false")
            {
                // Only the exact value "true,false" selects this mode; any other value of txtTodos
                // falls through to the search check below. This is the only call that passes true
                // as the fourth argument.
                listaOrdemServico = ordemServicoBusiness.ObtemTodosComFiltros(null, null, null, true);
            }
            else
                //Quando o form de busca for submetido.
                if (form.HasKeys() && (!string.IsNullOrEmpty(form["Item2.StatusOrdemServico"]) || (!string.IsNullOrEmpty(form["Item2.TipoOrdemServico"])) || !string.IsNullOrEmpty(form["Item2.txtNumero"])))
                {
                    // The raw filter values are kept in TempData so the next request can still
                    // read them and show the same filters.
                    TempData["IdStatusOS"] = form["Item2.StatusOrdemServico"];
                    TempData["IdTipoOS"] = form["Item2.TipoOrdemServico"];
                    TempData["txtNumero"] = form["Item2.txtNumero"];
                    // Keep stops TempData from discarding these entries once they are read in this
                    // request.
                    TempData.Keep("IdStatusOS");
                    TempData.Keep("IdTipoOS");
                    TempData.Keep("txtNumero");


                    // A value that compares equal to string.Empty becomes null, so no status or
                    // type filter is applied; otherwise it is converted, e.g. "3" becomes 3. An
                    // absent field stores null, which is not string.Empty, and Convert.ToInt32
                    // turns null into 0.
                    int? idStatusTratado = (TempData["IdStatusOS"] != string.Empty) ? Convert.ToInt32(TempData["IdStatusOS"]) : (int?)null;
                    int? idTipoTratado = (TempData["IdTipoOS"] != string.Empty) ? Convert.ToInt32(TempData["IdTipoOS"]) : (int?)null;
                    // The number filter goes straight from the form, not from TempData, and may be
                    // an empty string.
                    listaOrdemServico = ordemServicoBusiness.ObtemTodosComFiltros(idStatusTratado, idTipoTratado, form["Item2.txtNumero"], false);
                }
                else
                {
                    // With no keys, or all three search fields empty, the remembered filters are
                    // cleared so the view starts blank.
                    TempData["IdStatusOS"] = null;
                    TempData["IdTipoOS"] = null;
                    TempData["txtNumero"] = null;
                    TempData.Keep("IdStatusOS");
                    TempData.Keep("IdTipoOS");
                    TempData.Keep("txtNumero");
                    // An empty list rather than null, so the view can enumerate it without a
                    // check.
                    listaOrdemServico = new List<OrdemServico>();
                }
            // The view gets a pair: Item1 is the result list and Item2 a blank order that backs
            // the search form, which is why the posted field names carry the "Item2." prefix.
            return View(new Tuple<List<OrdemServico>, OrdemServico>(listaOrdemServico, new OrdemServico()));
        }
        #endregion


        #region Administrador
        /// <summary>
        /// Builds the administrator's page for the current user's order, with client and requester
        /// dropdowns.
        /// </summary>
        public ActionResult IndexAdministrarOSCliente()
        {
            ViewBag.IdCliente = new SelectList(ordemServicoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            ViewBag.SolicitanteUserId = new SelectList(ordemServicoBusiness.ObtemTodosUsuarios(), "Id", "UserName");
            // Takes only the first order returned for the current user id with the true flag; when
            // none exists the view receives a null model.
            var ordemServico = ordemServicoBusiness.ObterTodosEspecificosComIncludes(true, User.Identity.GetUserId()).FirstOrDefault();
            // The name is blanked before rendering, so the page opens with an empty name field and
            // nothing is written back here.
            if (ordemServico != null) { ordemServico.NomeOrdemServico = string.Empty; }
            return View(ordemServico);
        }
        #endregion


        #region Cliente Interno
        /// <summary>
        /// Same lookup as the administrator page, but without the dropdowns and without clearing
        /// the order's name.
        /// </summary>
        public ActionResult IndexCliente()
        {
            var ordemServico = ordemServicoBusiness.ObterTodosEspecificosComIncludes(true, User.Identity.GetUserId()).FirstOrDefault();
            return View(ordemServico);
        }
        #endregion

        // GET: /OBLEVO/OrdemServicos/Details/5

        public ActionResult Details(int? id)
        {
            // A missing id gives 400 and an unknown id gives 404, the same guard pattern used by
            // Edit, Delete and MudarStatusOS.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            OrdemServico ordemServico = ordemServicoBusiness.ObterUm(id.Value);
            if (ordemServico == null)
            {
                return HttpNotFound();
            }
            return View(ordemServico);
        }

        // GET: /OBLEVO/OrdemServicos/Create

        public ActionResult Create()
        {
            // The logged-in user's record decides which sectors and which preselected client the
            // form offers.
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            var logado = usuarioBusiness.GetSingle(User.Identity.GetUserId());
            // A user tied to a client sees only that client's sectors; a user with no client sees
            // every sector.
            if (logado.IdCliente != null)
            {
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(logado.IdCliente.Value), "IdSetor",
                                                 "NomeSetor");
            }
            else
            {
                // Without a client id the whole sector list is offered, with nothing preselected.
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor");
            }
            // For a user tied to a client, that client is preselected in the client dropdown; the
            // list itself still contains every client.
            if (logado.IdCliente != null)
                ViewBag.IdCliente = new SelectList(ordemServicoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente",
                                                   logado.IdCliente);
            else
                ViewBag.IdCliente = new SelectList(ordemServicoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            // The remaining lists are built with no selected value, since a new order has none
            // yet.
            ViewBag.AtendenteUserId = new SelectList(ordemServicoBusiness.ObtemTodosUsuarios(), "Id", "UserName");
            ViewBag.IdOrdemServico = new SelectList(ordemServicoBusiness.ObtemTodasOrdemServicos(), "IdOrdemServico", "AtendenteUserId");
            ViewBag.IdOrdemServico = new SelectList(ordemServicoBusiness.ObtemTodasOrdemServicos(), "IdOrdemServico", "AtendenteUserId");
            ViewBag.SolicitanteUserId = new SelectList(ordemServicoBusiness.ObtemTodosUsuarios(), "Id", "UserName");
            // No model is passed, so the form starts empty apart from the dropdown preselections.
            return View();
        }

        // POST: /OBLEVO/OrdemServicos/Create

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(OrdemServico ordemServico)
        {
            // The request date comes from the server clock whatever the form posted. Binding and
            // validation have already run, so this assignment does not change ModelState.IsValid.
            ordemServico.DataPedidoOrdemServico = DateTime.Now;
            if (ModelState.IsValid)
            {
                // The requester is always the current user, overriding any posted
                // SolicitanteUserId.
                ordemServico.SolicitanteUserId = User.Identity.GetUserId();
                // Salvar runs before the history entry and the redirect because both read
                // IdOrdemServico from the saved object.
                ordemServicoBusiness.Salvar(ordemServico);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                              "Item criado: " + ordemServico.NomeOrdemServico);
                // After creation the user continues on the edit page of the new order.
                return RedirectToAction("Edit", new { id = ordemServico.IdOrdemServico });
            }

            // On validation failure the sector list is rebuilt with the same client rule as the
            // GET action, now preselecting the posted sector.
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            var logado = usuarioBusiness.GetSingle(User.Identity.GetUserId());
            if (logado.IdCliente != null)
            {
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(logado.IdCliente.Value), "IdSetor",
                                                 "NomeSetor", ordemServico.IdSetor);
            }
            else
            {
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor",
                                                 ordemServico.IdSetor);
            }
            // Refills the other dropdowns, preselecting the posted values, before the form is
            // shown again with its errors.
            InicializaViewBags(ordemServico);

            return View(ordemServico);
        }


        // GET: /OBLEVO/OrdemServicos/Edit/5

        public ActionResult Edit(int? id)
        {
            // Loads the order first so that its current sector, client and users can be
            // preselected in the dropdowns.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            OrdemServico ordemServico = ordemServicoBusiness.ObterUm(id.Value);
            if (ordemServico == null)
            {
                return HttpNotFound();
            }
            // Repeats the client-based sector rule used by Create, so a user tied to a client is
            // offered only that client's sectors.
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            var logado = usuarioBusiness.GetSingle(User.Identity.GetUserId());
            if (logado.IdCliente != null)
            {
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(logado.IdCliente.Value), "IdSetor",
                                                 "NomeSetor", ordemServico.IdSetor);
            }
            else
            {
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor",
                                                 ordemServico.IdSetor);
            }
            InicializaViewBags(ordemServico);
            return View(ordemServico);
        }

        // POST: /OBLEVO/OrdemServicos/Edit/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(OrdemServico ordemServico)
        {
            // The posted object is saved as bound from the form; no fields are reloaded from the
            // stored order first.
            if (ModelState.IsValid)
            {
                ordemServicoBusiness.Salvar(ordemServico);
                // The history text carries the name as posted, not the stored one.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                              "Item editado: " + ordemServico.NomeOrdemServico);
                return RedirectToAction("Index", new { todos = false });
            }
            // On validation failure the dropdowns are rebuilt exactly as in the GET action before
            // the form is redisplayed.
            UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
            var logado = usuarioBusiness.GetSingle(User.Identity.GetUserId());
            if (logado.IdCliente != null)
            {
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(logado.IdCliente.Value), "IdSetor",
                                                 "NomeSetor", ordemServico.IdSetor);
            }
            else
            {
                ViewBag.IdSetor = new SelectList(ordemServicoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor",
                                                 ordemServico.IdSetor);
            }
            InicializaViewBags(ordemServico);
            return View(ordemServico);
        }

        // GET: /OBLEVO/OrdemServicos/Delete/5

        public ActionResult Delete(int? id)
        {
            // Shows the confirmation page only; the removal happens in the POST action below.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            OrdemServico ordemServico = ordemServicoBusiness.ObterUm(id.Value);
            if (ordemServico == null)
            {
                return HttpNotFound();
            }
            return View(ordemServico);
        }


        // POST: /OBLEVO/OrdemServicos/Delete/5

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // When OrdemServicoDeOutroCliente returns true the request ends with 403 and nothing
            // is logged or removed.
            if (OrdemServicoDeOutroCliente(id))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            OrdemServico ordemServico = ordemServicoBusiness.ObterUm(id);
            // The history entry is written while the order is still loaded, before Excluir removes
            // it.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                              "Item excluído: " + ordemServico.NomeOrdemServico);
            ordemServicoBusiness.Excluir(ordemServico);
            return RedirectToAction("Index", new { todos = false });
        }


        // POST: /OBLEVO/OrdemServicos/ExcluirDocumentoDaOs

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExcluirDocumentoDaOs(int id, int idItemOrdemServico)
        {
            // Removes the link between one document and this order, looked up by the item id
            // together with the order id.
            ItemOrdemServicoBusiness itemOrdemServicoBusiness = new ItemOrdemServicoBusiness();
            ItemOrdemServico itemOrdemServico = itemOrdemServicoBusiness.ObterItemComDocumento(idItemOrdemServico, id);
            // A missing item, or one whose order is rejected by OrdemServicoDeOutroCliente, is
            // skipped without any message; the redirect below happens either way.
            if (itemOrdemServico != null && !OrdemServicoDeOutroCliente(itemOrdemServico.IdOrdemServico))
            {
                itemOrdemServicoBusiness.Excluir(itemOrdemServico);
            }

            // Administrators return to their administration page; every other role returns to the
            // client page.
            if (User.IsInRole("Administrador"))
            {
                return RedirectToAction("IndexAdministrarOSCliente");
            }
            return RedirectToAction("IndexCliente");
        }


        /// <summary>
        /// Fills the client, attendant, order and requester dropdowns with the given order's values
        /// preselected. The sector list is left to the caller because it depends on the logged-in
        /// user's client.
        /// </summary>
        public void InicializaViewBags(OrdemServico ordemServico)
        {
            ViewBag.IdCliente = new SelectList(ordemServicoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente",
                                                   ordemServico.IdCliente);
            ViewBag.AtendenteUserId = new SelectList(ordemServicoBusiness.ObtemTodosUsuarios(), "Id", "UserName",
                                                     ordemServico.AtendenteUserId);
            // Each order is shown by its AtendenteUserId text and keyed by IdOrdemServico.
            ViewBag.IdOrdemServico = new SelectList(ordemServicoBusiness.ObtemTodasOrdemServicos(), "IdOrdemServico",
                                                    "AtendenteUserId", ordemServico.IdOrdemServico);
            ViewBag.IdOrdemServico = new SelectList(ordemServicoBusiness.ObtemTodasOrdemServicos(), "IdOrdemServico",
                                                    "AtendenteUserId", ordemServico.IdOrdemServico);
            // Requester choices come from the same user list as attendants, keyed by Id and shown
            // by UserName.
            ViewBag.SolicitanteUserId = new SelectList(ordemServicoBusiness.ObtemTodosUsuarios(), "Id", "UserName",
                                                       ordemServico.SolicitanteUserId);
        }

        #region Acoes

        /// <summary>
        /// Sends the current order to the confirmation step: sets its status, withdraws its
        /// documents and logs the change.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult FinalizarOs(int id)
        {
            // The loop below reads ItemOrdemServico and each item's Documento, so both must be
            // filled in on the object returned here.
            OrdemServico ordemServico = ordemServicoBusiness.ObterUmComIncludes(id);
            var documentoBusiness = new DocumentoBusiness();
            if (ordemServico != null && !OrdemServicoDeOutroCliente(id))
            {
                // The status moves to AguardandoConfirmacaoCliente; the change is stored by the
                // Salvar call at the end of this block.
                ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente;
                foreach (ItemOrdemServico item in ordemServico.ItemOrdemServico)
                {
                    // Each document is reloaded by id and saved one at a time with Disponivel =
                    // false, so documents listed in this order are marked unavailable.
                    Documento documento = documentoBusiness.ObterUm(item.Documento.IdDocumento);
                    documento.Disponivel = false;
                    documentoBusiness.Salvar(documento);
                }
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                          "OS requisitada: " + ordemServico.NomeOrdemServico);
                // The order is saved after its documents, and after the history entry has been
                // written.
                ordemServicoBusiness.Salvar(ordemServico);
            }
            // Redirects by role whether or not the order was found or allowed; a null or rejected
            // order simply changes nothing.
            if (User.IsInRole("Administrador"))
            {
                return RedirectToAction("IndexAdministrarOSCliente");
            }
            return RedirectToAction("IndexCliente");
        }

        /// <summary>
        /// Works like FinalizarOs but takes a posted order, so an administrator can also rename it
        /// and change its note in the same step.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult FinalizarOsAdministrador(OrdemServico ordemPreenchida)
        {
            // Only the id is taken from the posted object; status and documents are changed on the
            // stored copy.
            OrdemServico ordemServico = ordemServicoBusiness.ObterUmComIncludes(ordemPreenchida.IdOrdemServico);
            var documentoBusiness = new DocumentoBusiness();
            if (ordemServico != null && !OrdemServicoDeOutroCliente(ordemPreenchida.IdOrdemServico))
            {
                ordemServico.StatusOrdemServico = OrdemServico.StatusOrdemServicos.AguardandoConfirmacaoCliente;
                foreach (ItemOrdemServico item in ordemServico.ItemOrdemServico)
                {
                    Documento documento = documentoBusiness.ObterUm(item.Documento.IdDocumento);
                    documento.Disponivel = false;
                    documentoBusiness.Salvar(documento);
                }
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                          "OS requisitada: " + ordemServico.NomeOrdemServico);
                // Name and note are copied only for administrators and only when a non-empty name
                // was posted. For example, name "A" with an empty note replaces both, clearing the
                // note, while an empty name leaves both untouched.
                if (User.IsInRole("Administrador"))
                {
                    if (!string.IsNullOrEmpty(ordemPreenchida.NomeOrdemServico))
                    {
                        ordemServico.NomeOrdemServico = ordemPreenchida.NomeOrdemServico;
                        ordemServico.ObservacaoOrdemServico = ordemPreenchida.ObservacaoOrdemServico;
                    }
                }
                // A single save stores the new status and any copied name and note.
                ordemServicoBusiness.Salvar(ordemServico);
            }
            if (User.IsInRole("Administrador"))
            {
                return RedirectToAction("IndexAdministrarOSCliente");
            }
            return RedirectToAction("IndexCliente");
        }

        /// <summary>
        /// Removes the whole order without writing a history entry; a missing or rejected order is
        /// ignored.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CancelarOs(int id)
        {
            OrdemServico ordemServico = ordemServicoBusiness.ObterUmComIncludes(id);
            if (ordemServico != null && !OrdemServicoDeOutroCliente(id))
            {
                ordemServicoBusiness.Excluir(ordemServico);
            }
            // The redirect depends on role only, whatever happened above.
            if (User.IsInRole("Administrador"))
            {
                return RedirectToAction("IndexAdministrarOSCliente");
            }
            return RedirectToAction("IndexCliente");
        }


        #endregion

        #region Gerenciar


        /// <summary>
        /// Lists the orders linked to the current user id through the single-argument overload,
        /// with no filter flag.
        /// </summary>
        public ActionResult IndexGerenciarOSCliente()
        {
            var osList = ordemServicoBusiness.ObterTodosEspecificosComIncludes(User.Identity.GetUserId()).ToList();
            return View(osList);
        }

        /// <summary>
        /// Shows the status change form for one order.
        /// </summary>
        public ActionResult MudarStatusOS(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            OrdemServico ordemServico = ordemServicoBusiness.ObterUm(id.Value);
            if (ordemServico == null)
            {
                return HttpNotFound();
            }
            // An order already in EmTransporteMantenedora is not shown; the user goes back to the
            // attendant list instead.
            if (ordemServico.StatusOrdemServico == OrdemServico.StatusOrdemServicos.EmTransporteMantenedora)
            {
                return RedirectToAction("IndexGerenciarOSAtendente");
            }
            return View(ordemServico);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EntregarOS(int id)
        {
            // Checked before any change, so a rejected order is neither delivered nor logged.
            if (OrdemServicoDeOutroCliente(id))
            {
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
            // The business call receives only the id, so the order is reloaded afterwards to get
            // the name for the history text.
            ordemServicoBusiness.EntregarOS(id);
            OrdemServico ordemServico = ordemServicoBusiness.ObterUm(id);
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                              "OS em processo de entrega para mantenedora: " + ordemServico.NomeOrdemServico);
            return RedirectToAction("IndexGerenciarOSCliente");
        }

        /// <summary>
        /// Posted by the status form; the business layer decides the next status from the id and
        /// the chosen delivery date and time.
        /// </summary>
        [HttpPost, ActionName("MudarStatusOS")]
        [ValidateAntiForgeryToken]
        public ActionResult MudarStatusOSConfirmed(int id, FormCollection form)
        {
            // Without a posted date, the current server time is the delivery date and the time
            // stays null.
            DateTime dataEntregaEscolhida = DateTime.Now;
            string horaEntregaEscolhida = null;
            if (form.HasKeys() && !string.IsNullOrEmpty(form["DataEntregaOrdemServico"]))
            {
                // Convert.ToDateTime reads the text with the server's current culture; text it
                // cannot read throws here, before any change is made.
                dataEntregaEscolhida = Convert.ToDateTime(form["DataEntregaOrdemServico"]);
                // The time is passed as raw text and may be null or empty even when a date was
                // given.
                horaEntregaEscolhida = form["HoraEntregaOrdemServico"];
            }
            ordemServicoBusiness.AtualizarStatusOS(id,dataEntregaEscolhida, horaEntregaEscolhida);
            // Reloaded after the update so that the history entry shows the status as it stands
            // after the change.
            OrdemServico ordemServico = ordemServicoBusiness.ObterUm(id);
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                              "Mudança de status para: " + ordemServico.StatusOrdemServico);
            return RedirectToAction("IndexGerenciarOSAtendente");
        }

        #endregion

        #region Relatórios

        /// <summary>
        ///     GERA O RELATÓRIO DA ORDEM DE SERVIÇO
        /// </summary>
        public ActionResult Relatorio(int id)
        {
            // The report classes receive the fully loaded order; it is also placed in ViewBag for
            // the view.
            OrdemServico ordemServico = ordemServicoBusiness.ObterUmComIncludes(id);
            ViewBag.OrdemServico = ordemServico;

            string nomeTemplateOs = "TemplateOSCliente.html";
            // The page template is read from disk on each request through Server.MapPath; a
            // missing file makes ReadAllText throw.
            string templateOs =
                System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", nomeTemplateOs)));

            string nomeTemplateLinhaOS = "TemplateLinhaOSCliente.html";
            // A second template holds the markup for one line of the report.
            string templateLinhaOS =
                System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", nomeTemplateLinhaOS)));


            // The report gets both templates and the current Response; after Executar, its retorno
            // field holds the content the view renders.
            OrdemServicoRelatorio relatorio = new OrdemServicoRelatorio(ordemServico, templateOs, templateLinhaOS, Response);
            relatorio.Executar();
            ViewBag.Conteudo = relatorio.retorno;
            // The named view is given explicitly so the same view is used whatever the action's
            // route name.
            return View("Relatorio");
        }

        /// <summary>
        /// Same flow as Relatorio, but with the internal-client templates and the
        /// OrdemServicoRelatorioInterno class.
        /// </summary>
        public ActionResult RelatorioInterno(int id)
        {
            OrdemServico ordemServico = ordemServicoBusiness.ObterUmComIncludes(id);
            ViewBag.OrdemServico = ordemServico;

            // Only the template names and the report class differ from Relatorio.
            string nomeTemplateOs = "TemplateOSClienteInterno.html";
            string templateOs =
                System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", nomeTemplateOs)));

            string nomeTemplateLinhaOS = "TemplateLinhaOSClienteInterno.html";
            string templateLinhaOS =
                System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", nomeTemplateLinhaOS)));


            // Executar must run before retorno is read, because retorno is copied into ViewBag
            // right after.
            OrdemServicoRelatorioInterno relatorio = new OrdemServicoRelatorioInterno(ordemServico, templateOs, templateLinhaOS, Response);
            relatorio.Executar();
            ViewBag.Conteudo = relatorio.retorno;
            return View("RelatorioInterno");
        }

        #endregion

        #region "Liberar - Devolução"

            /// <summary>
            /// Liberar a visão das OS de Devolução
            /// </summary>
            public ActionResult DevolucaoOrdemServico()
            {
                // The page loads its data later through the JSON actions below, such as ObterOs.
                return View();
            }

            /// <summary>
            /// Obter as os de devolução 
            /// </summary>
            /// <param name="id"></param>
            /// <returns>OS DTO que possui a ordem de serviço com os itens a serem manuseados</returns>
            [HttpPost]
            public ActionResult ObterOs(int id)
            {
                // Every failure becomes a JSON reply with ERRO = 1 instead of an error page, so
                // the calling script can read the message.
                try
                {
                    OrdemServicoBusiness ordemServicoBusiness = new OrdemServicoBusiness();
                    // Looks only for an order of type Devolucao; an order with the same number but
                    // another type comes back as null.
                    OrdemServicoDTO osDTO = ordemServicoBusiness.ObterUmDTO(id,OrdemServico.TiposOrdemServicos.Devolucao);

                    if (osDTO == null)
                    {
                        return Json(new { ERRO = 1, MensagemRetorno = "Não foi encontrada nenhuma ordem de serviço de Devolução com este número." });
                    }
                    else
                    {
                        // On success the DTO itself is serialized, so the reply has no ERRO field;
                        // callers can tell success apart by its absence.
                        return Json(osDTO);
                    }
                }
                catch (Exception)
                {
                    // The exception detail is discarded and only a fixed message is sent back.
                    return Json(new { ERRO = 1, MensagemRetorno = "Erro ao obter a ordem de serviço." });
                }
            }


            /// <summary>
            /// Processar a movimentação da baixa ou devolução de uma OS.
            /// </summary>
            /// <param name="OrdemServico">OsDTO para Movimentação</param>
            /// <param name="modoDestino">Identifica se o sistema deve movimentar os documentos para: Caixa, Lote ou para Serviço de Movimento</param>
            /// <param name="numeroCaixa">Número da Caixa em caso de baixa de caixa</param>
            /// <param name="numeroLote">Número do lote caso os documentos sejam baixados como avulso</param>
            [HttpPost]
            public ActionResult ProcessarDevolucao(OrdemServicoDTO OrdemServico, int modoDestino, int? numeroCaixa, int? numeroLote)
            {
                // All the work of moving the documents happens in ProcessarBaixaOS; modoDestino
                // selects box, batch or movement service, and only the matching number is expected
                // to be set.
                ordemServicoBusiness.ProcessarBaixaOS(OrdemServico, modoDestino, numeroCaixa, numeroLote);
                // Reached only when ProcessarBaixaOS did not throw; an exception here is not
                // turned into a JSON error.
                return Json(new { MensagemRetorno = "Salvo com Sucesso." });
            }

            /// <summary>
            /// Retorna a OS de Pedido de um Usuario
            /// </summary>
            [HttpGet]
            public ActionResult RecuperarOsPedidoPorUsuario()
            {
                // Looks up the current user's Pedido order that is still in EmEdicao, returned as
                // a DTO with its items.
                OrdemServicoDTO dtoOrdemServico = ordemServicoBusiness.RecuperarItensOSPorUsuario(User.Identity.GetUserId(), OrdemServico.TiposOrdemServicos.Pedido,
                    OrdemServico.StatusOrdemServicos.EmEdicao);
                // AllowGet is needed because MVC refuses to send JSON for GET requests by default.
                return Json(dtoOrdemServico, JsonRequestBehavior.AllowGet);
            }

            /// <summary>
            /// Liberar a visão para finalizar OS de Pedido
            /// </summary>
            public ActionResult FinalizarOSPedido()
            {
                // Returns the page only; the page posts to TerminarOrdemServico or
                // CancelarOrdemServico.
                return View();
            }

            /// <summary>
            /// Finalizar OS de Pedido do cliente interno
            /// </summary>
            [HttpPost]
            [ValidateAntiForgeryToken]
            public ActionResult TerminarOrdemServico(OrdemServicoDTO os)
            {
                // The check uses the id posted in the DTO; a rejected order stops with 403 before
                // anything is logged.
                if (OrdemServicoDeOutroCliente(os.IdOrdemServico))
                {
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
                // The history entry is written before FinalizarOsPedido runs, so it is logged even
                // if that call then throws.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, os.IdOrdemServico, String.Empty, String.Empty,
                                              "OS : " + os.NomeOrdemServico);
                ordemServicoBusiness.FinalizarOsPedido(os);
                // The plain "OK" string is the success signal for the calling script.
                return Json("OK");
            }

            /// <summary>
            /// Cancelar OS de Pedido do cliente interno
            /// </summary>
            [HttpPost]
            [ValidateAntiForgeryToken]
            public ActionResult CancelarOrdemServico(OrdemServicoDTO os)
            {
                // Same guard as TerminarOrdemServico, applied before the cancellation is logged.
                if (OrdemServicoDeOutroCliente(os.IdOrdemServico))
                {
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, os.IdOrdemServico, String.Empty, String.Empty,
                                              "OS Cancelada : " + os.NomeOrdemServico);
                // Excluir takes the stored entity, not the DTO, so the order is reloaded by id
                // before removal.
                OrdemServico ordemServico = ordemServicoBusiness.ObterUm(os.IdOrdemServico);
                ordemServicoBusiness.Excluir(ordemServico);
                return Json("OK");
            }  


            /// <summary>
            /// Visualizar as OS que estão em trânsito do cliente
            /// </summary>
            public ActionResult VisualizarOrdensServicoEmTramiteCliente()
            {
                // The page fetches its list through ObterListaOsAbertasCliente.
                return View();
            }

            /// <summary>
            /// Every filter defaults to 0 when the request omits it; the values are passed on
            /// unchanged to the business layer.
            /// </summary>
            [HttpPost]
            public ActionResult ObterListaOsAbertasCliente(int idMantenedora = 0,int idCliente = 0, int idSetor = 0)
            {
                List<OrdemServicoDTO> retorno = ordemServicoBusiness.RecuperarItensOSPorCliente(idMantenedora, idCliente, idSetor);
                return Json(retorno);
            }

            /// <summary>
            /// Devolution counterpart of RecuperarOsPedidoPorUsuario: type Devolucao with status
            /// EmEdicaoDevolucao for the current user.
            /// </summary>
            [HttpGet]
            public ActionResult RecuperarOsDevolucaoPorUsuario()
            {
                OrdemServicoDTO dtoOrdemServico = ordemServicoBusiness.RecuperarItensOSPorUsuario(User.Identity.GetUserId(), OrdemServico.TiposOrdemServicos.Devolucao,
                    OrdemServico.StatusOrdemServicos.EmEdicaoDevolucao);
                return Json(dtoOrdemServico, JsonRequestBehavior.AllowGet);
            }

            /// <summary>
            /// Returns the page for finishing a devolution order; the page then posts to
            /// MovimentarOs.
            /// </summary>
            public ActionResult FinalizarOSDevolucao()
            {
                return View();
            }

            /// <summary>
            /// Takes the date and time as text so that empty input can default to the current
            /// moment and bad input can be answered with a JSON message.
            /// </summary>
            [HttpPost]
            public ActionResult MovimentarOs(OrdemServicoDTO ordemServico, string data, string hora)
            {
                DateTime dataEntregaFim;
                try
                {
                    // Only an exact empty string means "now". A null date reaches DateTime.Parse,
                    // throws, and is answered with the format message below.
                    if (data == "")
                    {
                        dataEntregaFim = DateTime.Now;
                    }
                    else
                    {
                        // DateTime.Parse uses the server's current culture, while the error
                        // message describes the dd/mm/aaaa layout.
                        dataEntregaFim = DateTime.Parse(data);
                    }
                }
                catch (Exception)
                {
                    return Json(new { ERRO = 1, MensagemRetorno = "Formado de data incorreto. A data deve ser no formado dd/mm/aaaa" });
                }

                TimeSpan horaEntregaFim;
                try
                {
                    // An empty time takes the current time of day; other text goes to
                    // TimeSpan.Parse, e.g. "14:30" becomes 14 hours 30 minutes.
                    if (hora == "")
                    {
                        horaEntregaFim = DateTime.Now.TimeOfDay;
                    }
                    else
                    {
                        horaEntregaFim = TimeSpan.Parse(hora);
                    }
                }
                catch (Exception)
                {
                    return Json(new { ERRO = 1, MensagemRetorno = "Formado de hora incorreto. A hora deve ser no formado hh:mm" });
                }


                // Any failure in the update or the history write comes back as ERRO = 1 with the
                // exception's message attached.
                try
                {
                    // The time goes back out as text in hh:mm form, so "14:30" arrives as "14:30"
                    // and seconds are dropped.
                    ordemServicoBusiness.AtualizarStatusOS(ordemServico.IdOrdemServico, dataEntregaFim, horaEntregaFim.ToString(@"hh\:mm"));
                    historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.OrdemServico, ordemServico.IdOrdemServico, String.Empty, String.Empty,
                                              "OS : " + ordemServico.NomeOrdemServico + " - " + dataEntregaFim.ToString("dd/MM/yyyy") + horaEntregaFim.ToString());

                }
                catch (Exception erro)
                {
                    return Json(new { ERRO = 1, MensagemRetorno = "Erro ao movimentar a OS. Detalhe: " + erro.Message });
                }
                // ERRO = 0 is sent only on this path, after both the update and the history entry
                // succeeded.
                return Json(new { ERRO = 0, MensagemRetorno = "Os Movimentada com Sucesso!" });
            }

        #endregion



    }
}
