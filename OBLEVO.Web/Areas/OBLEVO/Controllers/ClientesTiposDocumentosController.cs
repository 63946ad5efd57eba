/*
 * Serves the pages for creating, listing, editing and deleting a client's document-type records,
 * and for attaching or removing descriptors on each record. Index stores the chosen client id in
 * TempData so that later requests, including redirects back to Index, can list that client's
 * records. Each save or delete passes through ClienteTipoDocumentoBusiness or
 * ClienteTipoDocumentoDescritorBusiness and writes a matching HistoricoBusiness entry. Descriptor
 * actions always redirect back to the Edit page of their parent record.
 * CarregaListaDeSetoresDoCliente returns a client's sectors as JSON.
 */
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Role check applies to every action in the controller.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário, Digitador, Cliente")]
    public class ClientesTiposDocumentosController : BaseController
    {
        /// <summary>
        /// A new business instance is created with each controller instance, and every action here
        /// uses it for reads and saves.
        /// </summary>
        private ClienteTipoDocumentoBusiness clienteTipoDocumentoBusiness = new ClienteTipoDocumentoBusiness();
        /// <summary>
        /// Writes the audit entries that follow each create, edit and delete.
        /// </summary>
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        #region "Métodos do Controller"

        /// <summary>
        /// Picks the client filter in priority order: a non-empty posted IdCliente, then a value
        /// left in TempData, otherwise an empty list. For example, posting IdCliente=7 stores "7"
        /// and lists client 7's records, and a later plain GET to Index reuses 7 from TempData.
        /// </summary>
        public ActionResult Index(FormCollection form)
        {
            List<ClienteTipoDocumento> lstClientesTemporalidades = null;

            if (form.HasKeys() && !String.IsNullOrEmpty(form["IdCliente"]))
            {
                TempData["IdCliente"] = form["IdCliente"];
                // Keep stops the TempData entry from being discarded after this request, so a
                // later redirect to Index still finds the client id.
                TempData.Keep("IdCliente");

                lstClientesTemporalidades = clienteTipoDocumentoBusiness.ObtemTodosComIncludeDoCliente(Convert.ToInt32(form["IdCliente"]));
            }
            else if (TempData["IdCliente"] != null)
            {
                lstClientesTemporalidades = clienteTipoDocumentoBusiness.ObtemTodosComIncludeDoCliente(Convert.ToInt32(TempData["IdCliente"]));
            }
            else
            {
                TempData["IdCliente"] = null;
                TempData.Keep("IdCliente");

                lstClientesTemporalidades = new List<ClienteTipoDocumento>();
            }

            // When a client id is known, the dropdown preselects it; otherwise no client is
            // selected.
            if (TempData["IdCliente"] != null)
            {
                ViewBag.IdCliente = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", TempData["IdCliente"]);
            }
            else
            {
                ViewBag.IdCliente = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            }

            return View(lstClientesTemporalidades);
        }

        // GET: OBLEVO/ClientesTiposDocumentos/Details/5
        public ActionResult Details(int? id)
        {
            // A missing id returns 400, while an id with no matching record returns 404.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            ClienteTipoDocumento clienteTemporalidade = clienteTipoDocumentoBusiness.ObterUmComIncludes((int)id);

            if (clienteTemporalidade == null)
            {
                return HttpNotFound();
            }

            return View(clienteTemporalidade);
        }

        // GET: OBLEVO/ClientesTiposDocumentos/Create
        public ActionResult Create()
        {
            ViewBag.IdMantenedora = new SelectList(clienteTipoDocumentoBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora");
            // The filter on id 0 leaves the client and sector lists holding only entries whose id
            // is 0, so the form opens with no real client or sector choices.
            ViewBag.IdCliente = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosClientes().Where(p => p.IdCliente == 0), "IdCliente", "NomeCliente");
            ViewBag.IdSetor = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosSetores().Where(p => p.IdSetor == 0), "IdSetor", "NomeSetor");
            ViewBag.IdTipoDocumento = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosTiposDocumentos(), "IdTipoDocumento", "NomeTipoDocumento");
            return View();
        }

        // POST: OBLEVO/ClientesTiposDocumentos/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(FormCollection form, [Bind(Include = "IdClienteTipoDocumento,TotalPrazo,IdTipoDocumento,PrazoCorrente,PrazoIntermediario,IdSetor,CodigoDeClassificacao,Observacao,DestinacaoFinal")] ClienteTipoDocumento clienteTipoDocumento)
        {
            // The Bind list leaves out IdCliente, so the client is read from the raw form and only
            // used to reselect the dropdown if validation fails.
            if (ModelState.IsValid)
            {
                // The history entry and the redirect both read IdClienteTipoDocumento after Salvar
                // has run.
                clienteTipoDocumentoBusiness.Salvar(clienteTipoDocumento);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ClienteTipoDocumento, clienteTipoDocumento.IdClienteTipoDocumento, String.Empty, String.Empty, "Item criado: " + clienteTipoDocumento.Observacao);

                return RedirectToAction("Edit", new { id = clienteTipoDocumento.IdClienteTipoDocumento });
            }

            // Defaults to 0 when the form has no client, so the redisplayed dropdown shows no real
            // selection. A posted "12" instead reselects client 12.
            var idDoCliente = 0;
            if (!String.IsNullOrEmpty(form["IdCliente"]))
            {
                idDoCliente = Convert.ToInt32(form["IdCliente"]);
            }

            ViewBag.IdMantenedora = new SelectList(clienteTipoDocumentoBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora");
            ViewBag.IdSetor = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor", clienteTipoDocumento.IdSetor);
            ViewBag.IdTipoDocumento = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosTiposDocumentos(), "IdTipoDocumento", "NomeTipoDocumento", clienteTipoDocumento.IdTipoDocumento);
            ViewBag.IdCliente = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", idDoCliente);
            return View(clienteTipoDocumento);
        }

        // GET: OBLEVO/ClientesTiposDocumentos/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            ClienteTipoDocumento clienteTipoDocumento = clienteTipoDocumentoBusiness.ObterUmComIncludes((int)id);

            if (clienteTipoDocumento == null)
            {
                return HttpNotFound();
            }

            ViewBag.IdMantenedora = new SelectList(clienteTipoDocumentoBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora");
            ViewBag.IdSetor = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor", clienteTipoDocumento.IdSetor);
            ViewBag.IdTipoDocumento = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosTiposDocumentos(), "IdTipoDocumento", "NomeTipoDocumento", clienteTipoDocumento.IdTipoDocumento);
            // Reads the client through the Setor navigation property, so the record loaded by
            // ObterUmComIncludes must carry its Setor; a null Setor would throw here.
            ViewBag.IdCliente = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", clienteTipoDocumento.Setor.IdCliente);
            // Descriptor list for the add-descriptor form on the Edit page, which posts to
            // AdicionarDescritor.
            ViewBag.IdDescritor = new SelectList(new DescritorBusiness().ObterTodos(), "IdDescritor", "NomeDescritor");

            return View(clienteTipoDocumento);
        }

        // POST: OBLEVO/ClientesTiposDocumentos/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdClienteTipoDocumento,IdTipoDocumento,PrazoCorrente,PrazoIntermediario,IdSetor,CodigoDeClassificacao,Observacao,DestinacaoFinal")] ClienteTipoDocumento clienteTipoDocumento)
        {
            // TotalPrazo is not in this Bind list, unlike in Create, so it is not taken from the
            // posted form here.
            if (ModelState.IsValid)
            {
                clienteTipoDocumentoBusiness.Salvar(clienteTipoDocumento);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ClienteTipoDocumento, clienteTipoDocumento.IdClienteTipoDocumento, String.Empty, String.Empty, "Item editado: " + clienteTipoDocumento.Observacao);

                // Index then relies on the client id kept in TempData to show the same client's
                // list.
                return RedirectToAction("Index");
            }

            ViewBag.IdMantenedora = new SelectList(clienteTipoDocumentoBusiness.ObtemTodasMantenedoras(), "IdMantenedora", "NomeMantenedora");
            ViewBag.IdSetor = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor", clienteTipoDocumento.IdSetor);
            ViewBag.IdTipoDocumento = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosTiposDocumentos(), "IdTipoDocumento", "NomeTipoDocumento", clienteTipoDocumento.IdTipoDocumento);
            // Unlike the GET Edit, no client is preselected when the form is redisplayed.
            ViewBag.IdCliente = new SelectList(clienteTipoDocumentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");

            return View(clienteTipoDocumento);
        }

        // GET: OBLEVO/ClientesTiposDocumentos/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            ClienteTipoDocumento clienteTemporalidade = clienteTipoDocumentoBusiness.ObterUmComIncludes((int)id);

            if (clienteTemporalidade == null)
            {
                return HttpNotFound();
            }

            return View(clienteTemporalidade);
        }

        // POST: OBLEVO/ClientesTiposDocumentos/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // Loads the record with its descriptors before it is deleted; a missing id gives 404.
            ClienteTipoDocumento clienteTipoDocumento = clienteTipoDocumentoBusiness.ObterUmComDescritores(id);
            if (clienteTipoDocumento == null)
            {
                return HttpNotFound();
            }
            // History is written before Excluir while Observacao is still on the loaded entity.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ClienteTipoDocumento, clienteTipoDocumento.IdClienteTipoDocumento, String.Empty, String.Empty, "Item excluído: " + clienteTipoDocumento.Observacao);
            clienteTipoDocumentoBusiness.Excluir(clienteTipoDocumento);
            
            return RedirectToAction("Index");
        }

        // POST: OBLEVO/ClientesTiposDocumentos/AdicionarDescritor (from Edit: a descriptor of the type)
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AdicionarDescritor([Bind(Include = "IdClienteTipoDocumento,IdDescritor,Ordem,Requerido")] ClienteTipoDocumentoDescritor descritor)
        {
            // An invalid descriptor is not saved, and the user is still redirected to Edit without
            // an error message.
            if (ModelState.IsValid)
            {
                new ClienteTipoDocumentoDescritorBusiness().Salvar(descritor);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ClienteTipoDocumentoDescritor, descritor.IdClienteTipoDocumentoDescritor, String.Empty, String.Empty, "Item criado: " + descritor.IdDescritor);
            }
            // Returns to the parent record's Edit page using the posted IdClienteTipoDocumento.
            return RedirectToAction("Edit", new { id = descritor.IdClienteTipoDocumento });
        }

        // POST: OBLEVO/ClientesTiposDocumentos/ExcluirDescritor/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ExcluirDescritor(int id, int idClienteTipoDocumento)
        {
            // Only the descriptor id is logged, because the descriptor itself is never loaded
            // here.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.ClienteTipoDocumentoDescritor, id, String.Empty, String.Empty, "Item excluído: " + id);
            // Passes a new entity that carries only the key to Excluir. The second parameter is
            // used only to choose the redirect target.
            new ClienteTipoDocumentoDescritorBusiness().Excluir(new ClienteTipoDocumentoDescritor { IdClienteTipoDocumentoDescritor = id });
            return RedirectToAction("Edit", new { id = idClienteTipoDocumento });
        }

        /// <summary>
        /// Metodo para carregar os Setores do Cliente
        /// </summary>
        [Authorize(Roles = "Administrador, Funcionário, Digitador, Cliente")]
        [HttpPost]
        public ActionResult CarregaListaDeSetoresDoCliente(int idCliente)
        {
            // Returns the sectors of the given client.
            List<Setor> lstSetores = clienteTipoDocumentoBusiness.CarregaSetores(idCliente);
            ViewData["IdCliente"] = idCliente;
            ViewData["IdSetor"] = 0;
            ViewData["IdTemporalidade"] = 0;
            ViewData["ModoDestino"] = 0;

            // The action accepts only POST, which fits Json's default refusal of GET requests.
            return Json(lstSetores);
        }

        #endregion
    }
}
