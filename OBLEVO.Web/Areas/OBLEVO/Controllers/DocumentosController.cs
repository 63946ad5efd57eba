/*
 * Handles the document screens and their AJAX calls: a filtered document list, create, edit and
 * delete with history entries, JSON endpoints for boxes, lots, descriptors and searches, file
 * attachments kept under App_Data/Documentos, and the loan and purge listings. Actions delegate to
 * business classes, mostly the shared DocumentoBusiness and HistoricoBusiness fields. Index,
 * IncluirNaOS and DevolverOS share the filter values through TempData, so a filter posted with a
 * service-order action comes back when Index loads after the redirect. Search actions pass the
 * Cliente user's own id and pass an empty string for other roles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using OBLEVO.Data.Business;
using OBLEVO.Data.Business.Models;
using OBLEVO.Data.Business.Specs;
using OBLEVO.Entities.Models;
using OBLEVO.Infrastructure.Path;
using Newtonsoft.Json;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Every action requires one of these four roles. An action-level Authorize applies its own
    /// list on top, and both must be met, which keeps Cliente users out of Create, Edit, Delete and
    /// the other actions marked that way.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário, Cliente, Digitador")]
    public class DocumentosController : BaseController
    {
        /// <summary>
        /// MVC builds a new controller for each request, so these business objects live for one
        /// request and are shared by the actions it runs.
        /// </summary>
        private readonly DocumentoBusiness documentoBusiness = new DocumentoBusiness();
        private readonly HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        /// <summary>
        /// Chooses which filter applies and loads the list. A filter posted in the form wins and is
        /// copied into TempData with Keep. Without one, a filter left in TempData by an earlier
        /// request is reused. With neither, an empty list is shown. Cliente users go through
        /// ObtemTodosDoClienteComInclude with their own IdCliente and user id; other roles go
        /// through ObtemTodosComInclude.
        /// </summary>
        public ActionResult Index(FormCollection form)
        {            
            var ehCliente = User.IsInRole("Cliente");
            List<Documento> listaDocumentos = null;

            if (ehCliente)
            {
                UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
                // The user record supplies IdCliente and Id for the client query; a null result
                // would throw when those properties are read below.
                var usuario = usuarioBusiness.GetSingle(User.Identity.GetUserId());
                // Because && binds tighter than ||, HasKeys only guards the IdCliente test. A
                // non-empty IdSetor, IdDescritor or txtDescricao counts as a new filter on its
                // own, and absent keys read as null.
                if ((form.HasKeys() && !string.IsNullOrEmpty(form["IdCliente"])) || !string.IsNullOrEmpty(form["IdSetor"]) || !string.IsNullOrEmpty(form["IdDescritor"]) || !string.IsNullOrEmpty(form["txtDescricao"]))
                {
                    TempData["IdSetor"] = form["IdSetor"];
                    TempData["IdCliente"] = form["IdCliente"];
                    TempData["IdDescritor"] = form["IdDescritor"];
                    TempData["txtDescricao"] = form["txtDescricao"];
                    // Keep stops these entries from being dropped when this request ends, so
                    // ConfiguraListaAoCarregar and a later request can still read them.
                    TempData.Keep("IdSetor");
                    TempData.Keep("IdCliente");
                    TempData.Keep("IdDescritor");
                    TempData.Keep("txtDescricao");
                    listaDocumentos = documentoBusiness.ObtemTodosDoClienteComInclude(usuario.IdCliente, form["IdSetor"], form["IdCliente"], form["IdDescritor"], form["txtDescricao"], usuario.Id);
                }                
                else if (TempData["IdSetor"] != null || TempData["IdCliente"] != null || TempData["IdDescritor"] != null || TempData["txtDescricao"] != null)
                {
                    // TempData stores objects, so each value is turned back into a string, and a
                    // filter that was never set stays null.
                    var IdSetor = TempData["IdSetor"] == null ? null : TempData["IdSetor"].ToString();
                    var IdCliente = TempData["IdCliente"] == null ? null : TempData["IdCliente"].ToString();
                    var IdDescritor = TempData["IdDescritor"] == null ? null : TempData["IdDescritor"].ToString();
                    var txtDescricao = TempData["txtDescricao"] == null ? null : TempData["txtDescricao"].ToString();
                    listaDocumentos = documentoBusiness.ObtemTodosDoClienteComInclude(usuario.IdCliente, IdSetor, IdCliente, IdDescritor, txtDescricao, usuario.Id);
                }
                else
                {
                    // Clearing and keeping the entries leaves them null for
                    // ConfiguraListaAoCarregar, which then builds every dropdown with nothing
                    // selected.
                    TempData["IdSetor"] = null;
                    TempData["IdCliente"] = null;
                    TempData["IdDescritor"] = null;
                    TempData["txtDescricao"] = null;
                    TempData.Keep("IdSetor");
                    TempData.Keep("IdCliente");
                    TempData.Keep("IdDescritor");
                    TempData.Keep("txtDescricao");
                    // With no filter the page opens with an empty list and no query runs.
                    listaDocumentos = new List<Documento>();
                }
            }
            else
            {
                if ((form.HasKeys() && !string.IsNullOrEmpty(form["IdCliente"])) || !string.IsNullOrEmpty(form["IdSetor"]) || !string.IsNullOrEmpty(form["IdDescritor"]) || !string.IsNullOrEmpty(form["txtDescricao"]))
                {
                    TempData["IdSetor"] = form["IdSetor"];
                    TempData["IdCliente"] = form["IdCliente"];
                    TempData["IdDescritor"] = form["IdDescritor"];
                    TempData["txtDescricao"] = form["txtDescricao"];
                    TempData.Keep("IdSetor");
                    TempData.Keep("IdCliente");
                    TempData.Keep("IdDescritor");
                    TempData.Keep("txtDescricao");
                    // Same branch order as the Cliente case but without the client restriction.
                    // The argument order differs from ObtemTodosDoClienteComInclude: IdCliente
                    // comes first here.
                    listaDocumentos = documentoBusiness.ObtemTodosComInclude(form["IdCliente"], form["IdSetor"], form["IdDescritor"], form["txtDescricao"]);
                }
                else if (TempData["IdSetor"] != null || TempData["IdCliente"] != null || TempData["IdDescritor"] != null || TempData["txtDescricao"] != null)
                {
                    var IdSetor = TempData["IdSetor"] == null ? null : TempData["IdSetor"].ToString();
                    var IdCliente = TempData["IdCliente"] == null ? null : TempData["IdCliente"].ToString();
                    var IdDescritor = TempData["IdDescritor"] == null ? null : TempData["IdDescritor"].ToString();
                    var txtDescricao = TempData["txtDescricao"] == null ? null : TempData["txtDescricao"].ToString();
                    listaDocumentos = documentoBusiness.ObtemTodosComInclude(IdCliente, IdSetor, IdDescritor, txtDescricao);
                }
                else
                {
                    TempData["IdSetor"] = null;
                    TempData["IdCliente"] = null;
                    TempData["IdDescritor"] = null;
                    TempData["txtDescricao"] = null;
                    TempData.Keep("IdSetor");
                    TempData.Keep("IdCliente");
                    TempData.Keep("IdDescritor");
                    TempData.Keep("txtDescricao");
                    listaDocumentos = new List<Documento>();
                }
            }

            // Must run after the branches above, because it reads the values they left in TempData
            // to preselect the dropdowns.
            ConfiguraListaAoCarregar();
            return View(listaDocumentos);
        }

        /// <summary>
        /// Fills the ViewBag select lists for the Index filter form. Each list preselects the value
        /// held in TempData when there is one. For Cliente users the client list is fetched with
        /// the logged-in user id rather than all clients. The document type list is built with no
        /// selection.
        /// </summary>
        private void ConfiguraListaAoCarregar()
        {
            if (TempData["IdSetor"] != null)
                ViewBag.IdSetor = new SelectList(documentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor", TempData["IdSetor"]);
            else
                ViewBag.IdSetor = new SelectList(documentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor");

            if (TempData["IdCliente"] != null)
            {
                if (User.IsInRole("Cliente"))
                    ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientesDoUsuarioLogado(User.Identity.GetUserId()), "IdCliente", "NomeCliente", TempData["IdCliente"]);
                else
                    ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", TempData["IdCliente"]);
            }
            else if (User.IsInRole("Cliente"))
            {
                ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientesDoUsuarioLogado(User.Identity.GetUserId()), "IdCliente", "NomeCliente");
            }
            else
            {
                ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            }

            if (TempData["IdDescritor"] != null)
                ViewBag.IdDescritor = new SelectList(documentoBusiness.ObtemTodosDescritor(), "IdDescritor", "NomeDescritor", TempData["IdDescritor"]);
            else
                ViewBag.IdDescritor = new SelectList(documentoBusiness.ObtemTodosDescritor(), "IdDescritor", "NomeDescritor");

            // Echoes the free-text filter back so the search box keeps its text after the reload.
            if (TempData["txtDescricao"] != null)
                ViewBag.txtDescricao = TempData["txtDescricao"];
            else
                ViewBag.txtDescricao = null;

            // The text field is a nested path, so each item's label is read from
            // TempData-independent TipoDocumento.NomeTipoDocumento.
            ViewBag.IdClienteTipoDocumento = new SelectList(documentoBusiness.ObtemTodosClienteTipoDocumentos(), "IdClienteTipoDocumento", "TipoDocumento.NomeTipoDocumento");

        }

        /// <summary>
        /// A missing id gives 400 and an unknown id gives 404; Edit and Delete follow the same
        /// pattern.
        /// </summary>
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Documento documento = documentoBusiness.ObterUmComIncludes(id.Value);
            if (documento == null)
            {
                return HttpNotFound();
            }

            return View(documento);
        }

        /// <summary>
        /// Opens the creation form with the setor, client, document type and lot lists all
        /// unselected.
        /// </summary>
        [Authorize(Roles = "Administrador, Funcionário, Digitador")]
        public ActionResult Create()
        {
            ViewBag.IdSetor = new SelectList(documentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor");
            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            ViewBag.IdClienteTipoDocumento = new SelectList(documentoBusiness.ObtemTodosClienteTipoDocumentos(), "IdClienteTipoDocumento", "TipoDocumento.NomeTipoDocumento");
            ViewBag.IdLote = new SelectList(documentoBusiness.ObtemTodosLotes(), "IdLote", "NumeroLote");

            return View();
        }

        [Authorize(Roles = "Administrador, Funcionário, Digitador")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(Documento documento, FormCollection form)
        {
            // IdSetor is nullable on the model, so this check enforces it as required by adding a
            // model-level error that makes ModelState invalid.
            if (!documento.IdSetor.HasValue)
            {
                ModelState.AddModelError("", "O Setor é obrigatório.");
            }

            if (ModelState.IsValid)
            {
                // The creation timestamp comes from the server's local clock, and every new
                // document starts as available.
                documento.DataCriacaoDocumento = DateTime.Now;
                documento.Disponivel = true;
                // Runs before RetornaTodosDescritoresComValores, which builds a description only
                // when the document's CampoDocumento is non-null.
                InsereDescritoresNoDocumento(documento);
                documento.DescricaoDocumento = RetornaTodosDescritoresComValores(documento, form);
                documentoBusiness.Salvar(documento);
                // The history text embeds the description just built, so the log shows the
                // descriptor values at creation time.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Documento, documento.IdDocumento, string.Empty, string.Empty, "Item criado: " + documento.DescricaoDocumento);

                // The redirect uses the IdDocumento read after Salvar returns.
                return RedirectToAction("Edit", new { id = documento.IdDocumento });
            }

            // On a failed validation the lists are rebuilt, keeping the posted client, type and
            // lot selected.
            ViewBag.IdSetor = new SelectList(documentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor");
            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", documento.IdCliente);
            ViewBag.IdClienteTipoDocumento = new SelectList(documentoBusiness.ObtemTodosClienteTipoDocumentos(), "IdClienteTipoDocumento", "TipoDocumento.NomeTipoDocumento", documento.IdClienteTipoDocumento);
            ViewBag.IdLote = new SelectList(documentoBusiness.ObtemTodosLotes(), "IdLote", "NumeroLote", documento.IdLote);

            return View(documento);
        }

        /// <summary>
        /// Action para obter os ultimos documentos cadastrados
        /// </summary>
        public ActionResult ItensCadastrados()
        {
            // The query is materialized with ToList before it is handed to the view.
            var ultimosDocumentos = documentoBusiness.ObtemTodosUltimosCadastrados().ToList();
            return View(ultimosDocumentos);
        }

        [Authorize(Roles = "Administrador, Funcionário, Digitador")]
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Documento documento = documentoBusiness.ObterUmComIncludes(id.Value);
            if (documento == null)
            {
                return HttpNotFound();
            }

            ViewBag.IdSetor = new SelectList(documentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor", documento.IdSetor);
            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", documento.IdCliente);
            ViewBag.IdClienteTipoDocumento = new SelectList(documentoBusiness.ObtemTodosClienteTipoDocumentos(), "IdClienteTipoDocumento", "TipoDocumento.NomeTipoDocumento", documento.IdClienteTipoDocumento);
            // The lot dropdown offers only the lots of the box that holds the document's current
            // lot, read through Lote.Caixa.Lote. Both Lote and its Caixa must be loaded on the
            // document for this to work.
            ViewBag.IdLote = new SelectList(documento.Lote.Caixa.Lote, "IdLote", "NumeroLote", documento.IdLote);
            // The selected ids are also handed to the view apart from the select lists.
            ViewData["ClienteSelecionado"] = documento.IdCliente;
            ViewData["SetorSelecionado"] = documento.IdSetor;
            ViewData["TipoDocumentoSelecionado"] = documento.IdClienteTipoDocumento;
            return View(documento);
        }

        [Authorize(Roles = "Administrador, Funcionário, Digitador")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Documento documento, FormCollection form)
        {
            // Descriptor names and values arrive as two parallel form arrays,
            // item.Descritor.NomeDescritor and item.ValorCampo. Entry i of one pairs with entry i
            // of the other, both when SalvarCampos stores them and when the description is rebuilt
            // below.
            if (ModelState.IsValid)
            {
                if (form["item.Descritor.NomeDescritor"] != null && form["item.ValorCampo"] != null)
                {
                    var nomeDescritores = form.GetValues("item.Descritor.NomeDescritor");
                    var descritoresValores = form.GetValues("item.ValorCampo");
                    documentoBusiness.SalvarCampos(documento.IdDocumento, nomeDescritores, descritoresValores);
                }
                documento.DescricaoDocumento = RetornaTodosDescritoresComValores(documento, form);
                documentoBusiness.Salvar(documento);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Documento, documento.IdDocumento, string.Empty, string.Empty, "Item editado: " + documento.DescricaoDocumento);

                return RedirectToAction("Index");
            }

            // An invalid post re-runs the GET action, so the view is rebuilt from the stored
            // record and fresh select lists.
            return Edit(documento.IdDocumento);
        }

        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Documento documento = documentoBusiness.ObterUmComIncludes(id.Value);
            if (documento == null)
            {
                return HttpNotFound();
            }
            return View(documento);
        }

        /// <summary>
        /// ActionName routes this POST handler to the Delete URL that the GET confirmation page
        /// uses.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult DeleteConfirmed(int id)
        {
            var documento = documentoBusiness.ObterUmComIncludes(id);
            // The history entry is written before Excluir, while the loaded document still
            // supplies its description.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Documento, documento.IdDocumento, string.Empty, string.Empty, "Item excluído: " + documento.DescricaoDocumento);
            documentoBusiness.Excluir(documento);

            return RedirectToAction("Index");
        }

        #region AJAX

        [HttpPost]
        public ActionResult CarregaListaTiposDocumentosSetor(int idSetor)
        {
            // Returns the document types for the setor as JSON for the cascading dropdown.
            var lista = documentoBusiness.CarregaTiposDocumentos(idSetor);
            ViewData["IdSetor"] = idSetor;
            return Json(lista);
        }

        [HttpPost]
        public ActionResult GetProximaCaixaDoCliente(int idCliente)
        {
            // Only IdCliente is set on the Cliente passed in, along with the current user name.
            // The object runs through Executar and its Retorno is serialized; the lot list and the
            // download below follow the same build, Executar and read pattern.
            var proximaCaixa = new ObtemNovaCaixa(new Cliente { IdCliente = idCliente }, documentoBusiness, User.Identity.Name);
            proximaCaixa.Executar();
            return Json(proximaCaixa.Retorno);
        }

        [HttpPost]
        public ActionResult GetPossiveisCaixasCliente(int idCliente)
        {
            var listaDeCaixas = new ObterListaLotesECaixasComVagasDoCliente(new Cliente { IdCliente = idCliente }, documentoBusiness);
            listaDeCaixas.Executar();
            return Json(listaDeCaixas.Retorno);
        }


        /// <summary>
        /// AllowGet is needed because MVC's Json refuses GET requests by default.
        /// CarregaDescritoresTipoDocumento returns the same data over POST.
        /// </summary>
        [HttpGet]
        public ActionResult CarregaDescritores(int IdTipoDocumento)
        {
            var listaDescritores = documentoBusiness.ObtemDescritoresDocumento(IdTipoDocumento);
            return Json(listaDescritores, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult CarregaDescritoresTipoDocumento(int IdTipoDocumento)
        {
            var lista = documentoBusiness.ObtemDescritoresDocumento(IdTipoDocumento);
            return Json(lista);
        }

        [HttpPost]
        public ActionResult GetInfoCaixa(int idCliente, int NumeroCaixa)
        {
            // Returns IdLote mapped to NumeroLote for the first returned box whose NumeroCaixa
            // matches. For example, lots 7 "001" and 8 "002" serialize as {"7":"001","8":"002"}.
            // Dictionary.Add throws if two lots share an IdLote, and with no matching box the
            // response is JSON null.
            var lista = documentoBusiness.ObtemCaixa(idCliente, NumeroCaixa);
            foreach (var item in lista)
            {
                if (item.NumeroCaixa == NumeroCaixa)
                {
                    var dicionario = new Dictionary<string, string>();
                    foreach (var itemLote in item.Lote)
                    {
                        dicionario.Add(itemLote.IdLote.ToString(), itemLote.NumeroLote);
                    }
                    return Json(dicionario);
                }
            }
            return Json(null);
        }

        [HttpPost]
        public ActionResult NovoLote(int idCliente, int NumeroCaixa)
        {
            // Failures come back as a RetornoDTO with ExisteErro true and the exception message,
            // so the caller checks ExisteErro rather than the HTTP status.
            var retorno = new RetornoDTO();
            try
            {
                var caixa = documentoBusiness.CriarNovoLoteCliente(idCliente, NumeroCaixa);
                retorno.Dados = caixa;
                retorno.ExisteErro = false;
                return Json(retorno);
            }
            catch (Exception ex)
            {

                retorno.Mensagem = ex.Message;
                retorno.ExisteErro = true;
                return Json(retorno);
            }

        }

        [HttpPost]
        public ActionResult NovaCaixa(int idCliente)
        {
            var retorno = new RetornoDTO();
            try
            {
                var caixa = documentoBusiness.CriarNovaCaixaCliente(idCliente);
                retorno.Dados = caixa;
                retorno.ExisteErro = false;
                return Json(retorno);
            }
            catch (Exception ex)
            {

                // The exception message is appended to guidance about creating a client's first
                // box by hand.
                retorno.Mensagem = "Erro ao Criar a caixa. Caso o cliente não tenha nenhuma caixa, a primeira caixa deverá ser criada manualmente." + ex.Message;
                retorno.ExisteErro = true;
                return Json(retorno);
            }

        }

        public ActionResult NovoDocumento()
        {
            int idCliente = 0;
            if (ViewData["IdCliente"] != null)
            {
                // The cast requires the value to be a boxed int; any other type throws.
                idCliente = (int)ViewData["IdCliente"];
            }

            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", idCliente);
            return View();
        }

        /// <summary>
        /// Creates a service order for the document under the current user id. Like Index, it keeps
        /// any filter posted with the request, so the redirect to Index reloads the same filtered
        /// list through its TempData branch.
        /// </summary>
        public ActionResult IncluirNaOS(int id, FormCollection form)
        {
            var documento = documentoBusiness.ObterUmComIncludes(id);
            var ordemServicoBusiness = new OrdemServicoBusiness();
            ordemServicoBusiness.CriaNovaOS(documento, User.Identity.GetUserId());

            if ((form.HasKeys() && !string.IsNullOrEmpty(form["IdCliente"])) || !string.IsNullOrEmpty(form["IdSetor"]) || !string.IsNullOrEmpty(form["IdDescritor"]) || !string.IsNullOrEmpty(form["txtDescricao"]))
            {
                TempData["IdSetor"] = form["IdSetor"];
                TempData["IdCliente"] = form["IdCliente"];
                TempData["IdDescritor"] = form["IdDescritor"];
                TempData["txtDescricao"] = form["txtDescricao"];
                TempData.Keep("IdSetor");
                TempData.Keep("IdCliente");
                TempData.Keep("IdDescritor");
                TempData.Keep("txtDescricao");
            }

            return RedirectToAction("Index");
        }

        public ActionResult DevolverOS(int id, FormCollection form)
        {
            var documento = documentoBusiness.ObterUmComIncludes(id);
            var ordemServicoBusiness = new OrdemServicoBusiness();
            // Same flow as IncluirNaOS, but the order is created with the Devolucao type.
            ordemServicoBusiness.CriaNovaOS(documento, User.Identity.GetUserId(), OrdemServico.TiposOrdemServicos.Devolucao);

            if ((form.HasKeys() && !string.IsNullOrEmpty(form["IdCliente"])) || !string.IsNullOrEmpty(form["IdSetor"]) || !string.IsNullOrEmpty(form["IdDescritor"]) || !string.IsNullOrEmpty(form["txtDescricao"]))
            {
                TempData["IdSetor"] = form["IdSetor"];
                TempData["IdCliente"] = form["IdCliente"];
                TempData["IdDescritor"] = form["IdDescritor"];
                TempData["txtDescricao"] = form["txtDescricao"];
                TempData.Keep("IdSetor");
                TempData.Keep("IdCliente");
                TempData.Keep("IdDescritor");
                TempData.Keep("txtDescricao");
            }

            return RedirectToAction("Index");
        }



        [HttpPost]
        [Authorize(Roles = "Administrador, Funcionário, Digitador")]
        public ActionResult IncluirDocumento(int idDocumento, int idLote, int idCliente, int idSetor,
            DateTime dataDoDocumento, int idClienteTipoDocumento, IDictionary<string, string> descritores)
        {
            // The descritores dictionary is bound from the request as name-to-value pairs. The id
            // returned by InserirDocumento is sent back as {idDocumento}.
            int idInserido = documentoBusiness.InserirDocumento(idDocumento, idLote, idCliente, idSetor, dataDoDocumento, idClienteTipoDocumento, descritores);
            var retorno = new { idDocumento = idInserido };
            return Json(retorno);
        }

        [HttpPost]
        public JsonResult DocumentosDoMesmoLote(int idLote)
        {
            var lista = documentoBusiness.ObterListaDocumentosPorLote(idLote);
            return Json(lista);
        }

        [HttpPost]
        public ActionResult InformacoesDocumento(int idDocumento)
        {
            var documento = documentoBusiness.ObterDocumentoComDescritores(idDocumento);
            return Json(documento);
        }

        [HttpPost]
        [Authorize(Roles = "Administrador, Funcionário, Digitador")]
        public ActionResult ExcluirDocumento(int idDocumento, int idLote)
        {
           
            // After the delete, the remaining documents of the given lot are returned so the page
            // can redraw that lot in the same round trip.
            documentoBusiness.ExcluirDocumento(idDocumento);

            var listaDocumentos = documentoBusiness.ObterListaDocumentosPorLote(idLote);
            return Json(listaDocumentos);
        }

        /// <summary>
        /// Builds the text stored in DescricaoDocumento. With posted descriptor arrays, each entry
        /// is written as "name: value", or just the name when the value is empty, joined by ", "
        /// with the trailing ", " removed. For example, names [Tipo, Ano] with values [Contrato,
        /// ""] become "Tipo: Contrato, Ano". Without the arrays, it lists only the document type's
        /// descriptor names. A null document or null CampoDocumento yields null.
        /// </summary>
        private string RetornaTodosDescritoresComValores(Documento documento, FormCollection form)
        {
            string descricaoDoDocumento = string.Empty;
            if (documento != null && documento.CampoDocumento != null)
            {
                if (form != null && form["item.Descritor.NomeDescritor"] != null && form["item.ValorCampo"] != null)
                {
                    var nomeDescritores = form.GetValues("item.Descritor.NomeDescritor");
                    var descritoresValores = form.GetValues("item.ValorCampo");
                    // Values are read at the names' positions, so the values array must have at
                    // least as many entries as the names array. A non-null form value means at
                    // least one name, so the loop adds text and the Remove below stays in range.
                    for (int j = 0; j < nomeDescritores.Length; j++)
                    {
                        if (descritoresValores[j] != string.Empty)
                        {
                            descricaoDoDocumento = descricaoDoDocumento + nomeDescritores[j] + ": " + descritoresValores[j] + ", ";
                        }
                        else
                        {
                            descricaoDoDocumento = descricaoDoDocumento + nomeDescritores[j] + ", ";
                        }
                    }
                    descricaoDoDocumento = descricaoDoDocumento.Remove(descricaoDoDocumento.Length - 2);
                }
                else
                {
                    var clienteTipoDocumentoDescritorBusiness = new ClienteTipoDocumentoDescritorBusiness();
                    var descritores = clienteTipoDocumentoDescritorBusiness.ObtemTodosDescritoresDoTipoDocumento(documento.IdClienteTipoDocumento);
                    foreach (var item in descritores)
                    {
                        descricaoDoDocumento = descricaoDoDocumento + item.NomeDescritor + ", ";
                    }
                    // With no descriptors the string stays empty and is returned as "", since
                    // Remove(-2) would throw.
                    if (descricaoDoDocumento != string.Empty)
                        descricaoDoDocumento = descricaoDoDocumento.Remove(descricaoDoDocumento.Length - 2);
                }
            }
            else
            {
                descricaoDoDocumento = null;
            }
            return descricaoDoDocumento;
        }

        private void InsereDescritoresNoDocumento(Documento documento)
        {
            // Delegates straight to the business method of the same name.
            documentoBusiness.InsereDescritoresNoDocumento(documento);
        }


        [HttpPost]
        public ActionResult ValidacaoItensTela(int idCliente)
        {
            // Adds one line prefixed with "<br />" per empty lot of the client to Mensagem and
            // sets ExisteErro; for example, two empty lots give two lines. Mensagem stays null
            // when no lot is empty. Each lot's Caixa must be loaded for NumeroCaixa to be read.
            var retorno = new RetornoDTO();
            try
            {
                var loteBusiness = new LoteBusiness();
                var loteVazios = loteBusiness.ObterLotesVazios(idCliente);
                if (loteVazios.Count > 0)
                {
                    foreach (var item in loteVazios)
                    {
                        retorno.Mensagem += "<br /> O Lote " + item.NumeroLote + " da Caixa " + item.Caixa.NumeroCaixa + " Está Vazio.";
                    }
                    retorno.ExisteErro = true;
                }
                else
                {
                    retorno.ExisteErro = false;
                }
                return Json(retorno);
            }
            catch
            {
                retorno.ExisteErro = false;
                return Json(retorno);
            }
        }

        [HttpPost]
        public ActionResult SalvarCodigoDeBarras(string objeto, int idCliente, int idCaixa, int idLote, string codigoBarras)
        {
            // objeto chooses the target and the comparison is exact and case-sensitive. "Caixa"
            // updates the box and "Lote" updates the lot within that box. Any other value changes
            // nothing and still answers "OK".
            if (objeto == "Caixa")
            {
                var caixaBusiness = new CaixaBusiness();
                caixaBusiness.AtualizaCodigoDeBarrasCaixa(idCliente, idCaixa, codigoBarras);
            }
            if (objeto == "Lote")
            {
                var loteBusiness = new LoteBusiness();
                loteBusiness.AtualizaCodigoDeBarrasLote(idCliente, idCaixa, idLote, codigoBarras);
            }

            return Json("OK");
        }

        [HttpPost]
        public ActionResult ObtemCodigoBarras(string objeto, int idCliente, int idCaixa, int idLote)
        {
            if (objeto == "Caixa")
            {
                var caixaBusiness = new CaixaBusiness();
                var caixa = caixaBusiness.ObtemDeUmClientePorNumeroCaixa(idCliente, idCaixa);
                // A null barcode is sent as "", so the caller always receives a string. An objeto
                // that matches neither branch also gets "".
                var retorno = caixa.CodigoDeBarras == null ? "" : caixa.CodigoDeBarras;
                return Json(retorno);
            }
            if (objeto == "Lote")
            {
                var loteBusiness = new LoteBusiness();
                var lote = loteBusiness.ObterUm(idCliente, idCaixa, idLote);
                var retorno = lote.CodigoDeBarras == null ? "" : lote.CodigoDeBarras;
                return Json(retorno);
            }
            return Json("");
        }

        [HttpGet]
        public ActionResult PesquisaAvancada()
        {
            int idCliente = 0;
            if (ViewData["IdCliente"] != null)
            {
                idCliente = (int)ViewData["IdCliente"];
            }

            // The page opens with the client list and an empty document list; results come from
            // the JSON search actions.
            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", idCliente);
            ViewBag.ListaDocumentos = new List<Documento>();
            return View();
        }

        [HttpGet]
        public ActionResult AuditoriaDocumentos()
        {
            int idCliente = 0;
            if (ViewData["IdCliente"] != null)
            {
                idCliente = (int)ViewData["IdCliente"];
            }

            // Same setup as PesquisaAvancada, with an empty result list.
            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", idCliente);
            ViewBag.ListaDocumentos = new List<Documento>();
            return View();
        }

        [HttpPost]
        public ActionResult PesquisaAvancada(int? idCliente, int? idSetor, int? idClienteTipoDocumento)
        {
            ViewData["Avancada"] = "1";
            ViewData["ClienteAv"] = idCliente;
            ViewData["SetorAv"] = idSetor;
            ViewData["TipoDocumentoAv"] = idClienteTipoDocumento;

            var lista = new List<Documento>();
            return Json(lista);
        }

        [HttpPost]
        public ActionResult PesquisaDeDocumentos(int idCliente, int idSetor, int idClienteTipoDocumento, IDictionary<string, string> descritores)
        {
            ViewData["ClienteSelecionado"] = idCliente;
            ViewData["SetorSelecionado"] = idSetor;
            ViewData["TipoDocumentoSelecionado"] = idClienteTipoDocumento;
            ViewData["DescritoresPreenchidos"] = descritores;

            // Cliente users pass their user id to the search and every other role passes "".
            // Descriptor filters arrive as name-to-value pairs.
            var ehCliente = User.IsInRole("Cliente");
            var idUsuario = "";
            if (ehCliente)
            {
                UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
                var usuario = usuarioBusiness.GetSingle(User.Identity.GetUserId());
                idUsuario = usuario.Id;
            }
            var lista = documentoBusiness.PesquisaDeDocumentos(idCliente, idSetor, idClienteTipoDocumento, idUsuario, descritores);
            return Json(lista);
        }

        [HttpPost]
        public ActionResult ListaDocumentos(int idCliente, int idSetor, int idLote)
        {
            ViewData["ClienteSelecionado"] = idCliente;
            ViewData["SetorSelecionado"] = idSetor;

            // Same user-id rule as PesquisaDeDocumentos, but this overload filters by lot instead
            // of document type and descriptors.
            var ehCliente = User.IsInRole("Cliente");
            var idUsuario = "";
            if (ehCliente)
            {
                UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
                var usuario = usuarioBusiness.GetSingle(User.Identity.GetUserId());
                idUsuario = usuario.Id;
            }

            var lista = documentoBusiness.PesquisaDeDocumentos(idCliente, idSetor, idUsuario, idLote);
            return Json(lista);
        }
        #endregion
        public ActionResult VerificaDisponibilidadeDocumento(int id)
        {
            // Shows the history record returned for the document, or goes back to Index when there
            // is none.
            var historico = historicoBusiness.VerificaDisponibilidadeDocumento(id);
            if (historico != null)
                return View(historico);
            else
                return RedirectToAction("Index");
        }


        [HttpGet]
        public ActionResult GetTodasMantenedoras()
        {
            var mantenedoraBusiness = new MantenedoraBusiness();
            // AllowGet below lets this run as a plain GET; the current user id is passed to the
            // lookup.
            var lista = mantenedoraBusiness.ObtemMantenedoras(User.Identity.GetUserId());
            return Json(lista, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult GetClientesMantenedora(int idMantenedora)
        {
            var clienteBusiness = new ClienteBusiness();
            // The current user id goes along with the mantenedora id to the client lookup.
            var clientes = clienteBusiness.ObterDeUmaMantenedora(idMantenedora, User.Identity.GetUserId());
            return Json(clientes);
        }

        #region DOCUMENTOS DIGITAIS

        /// <summary>
        /// Método que faz upload do arquivo e o associa ao documento.
        /// </summary>
        [HttpPost]
        public void UploadFile(int id)
        {
            // Only the file posted under the key "UploadFile" is handled. A request with other
            // file keys passes this check, finds null below and does nothing.
            if (Request.Files.AllKeys.Any())
            {
                var arquivo = HttpContext.Request.Files["UploadFile"];
                var path = HttpContext.Server.MapPath("~/App_Data/Documentos");
                if (arquivo != null)
                {
                    ManterArquivoClass arq = new ManterArquivoClass();
                    var nomeArquivo = arquivo.FileName;
                    // The stored name comes from RetornaNomeDoArquivo and may differ from the
                    // client's file name. Arquivo keeps the stored name and Descricao keeps the
                    // original.
                    var nomeArquivoSalvar = arq.RetornaNomeDoArquivo(nomeArquivo, path);

                    // An existing file with the stored name is never overwritten; the response
                    // gets 409 Conflict instead, and no record is created.
                    if (!arq.VerificaSeArquivoExiste(nomeArquivoSalvar, path))
                    {
                        var caminhoSalvar = Path.Combine(path, nomeArquivoSalvar);
                        // Called before SaveAs with the same stored name and base path.
                        arq.RetornaPastaParaSalvar(nomeArquivoSalvar, path);
                        arquivo.SaveAs(caminhoSalvar);
                        var documentoDigital = new DocumentoDigital();
                        documentoDigital.IdDocumento = id;
                        documentoDigital.Arquivo = nomeArquivoSalvar;
                        documentoDigital.DataCriacao = DateTime.Now;
                        documentoDigital.Descricao = nomeArquivo;
                        var documentoDigitalBusiness = new DocumentoDigitalBusiness();
                        documentoDigitalBusiness.Salvar(documentoDigital);
                        // The history entry is keyed by the IdDocumentoDigital read after Salvar.
                        historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.DocumentoDigital, documentoDigital.IdDocumentoDigital, String.Empty, String.Empty, "Item criado: " + documentoDigital.Descricao);
                    }
                    else
                    {
                        ModelState.AddModelError("", "Já existe um arquivo com este nome. Renomeie o arquivo ou selecione outro");
                        Response.StatusCode = (int)HttpStatusCode.Conflict;
                    }
                }
            }
        }


        /// <summary>
        /// Método que excluí o arquivo da pasta de uploads e remove da lista do carregamento dos arquivos..
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Administrador, Funcionário")]
        public void RemoveFile(string nomeArquivo)
        {
            try
            {
                if (string.IsNullOrEmpty(nomeArquivo))
                    return;

                var path = HttpContext.Server.MapPath("~/App_Data/Documentos");
                // The base folder is normalized and given a trailing separator so the prefix test
                // below accepts only paths inside it. Without the separator, a sibling folder such
                // as "Documentos2" would also match "Documentos".
                var pastaBase = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var caminhoArquivo = Path.GetFullPath(Path.Combine(path, nomeArquivo));
                // A name that resolves outside the folder, such as "..\x.pdf", returns without
                // touching the record or the file.
                if (!caminhoArquivo.StartsWith(pastaBase, StringComparison.OrdinalIgnoreCase))
                    return;

                // The record is removed before the file is deleted. Any exception from either step
                // is caught and only added to ModelState.
                documentoBusiness.RemoverDocumentoDigital(nomeArquivo);

                System.IO.File.Delete(caminhoArquivo);
                // The history entry uses id 0 and names the file in its text.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.DocumentoDigital, 0, String.Empty, String.Empty, "Arquivo Sendo Excluido " + nomeArquivo);
            }
            catch
            {
                ModelState.AddModelError("", "Erro ao excluir arquivo");
            }
        }

        [HttpPost]
        public ActionResult AssociarArquivoADocumento(int id, string nomeArquivo)
        {
            try
            {
                var documentoDigitalBusiness = new DocumentoDigitalBusiness();
                var anexosDocumento = documentoDigitalBusiness.ObtemListaDeUmDocumentoObj(id);

                // A file already linked to the document answers "ok" without adding a second
                // record, so repeating the call leaves a single link.
                if (anexosDocumento.Where(d => d.Arquivo == nomeArquivo).Any())
                {
                    return Json(new { resultado = "ok" });
                }

                var documentoDigital = new DocumentoDigital();
                documentoDigital.IdDocumento = id;
                documentoDigital.Arquivo = nomeArquivo;
                documentoDigital.DataCriacao = DateTime.Now;
                documentoDigital.Descricao = nomeArquivo;
                
                documentoDigitalBusiness.Salvar(documentoDigital);
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.DocumentoDigital, id, String.Empty, String.Empty, "Adicionando arquivo ao documento. Arquivo " + nomeArquivo);
                return Json(new { resultado = "ok" });
            }
            catch (Exception ex)
            {
                // Failures use the shape {erro, conteudo} instead of {resultado}, so the caller
                // tells them apart by the keys.
                return Json(new { erro = "Erro.", conteudo = ex.Message });
            }
        }

        [HttpPost]
        public ActionResult GetListaAnexosDocumento(int idDocumento)
        {
            var documentoDigitalBusiness = new DocumentoDigitalBusiness();
            var lista = documentoDigitalBusiness.ObtemListaDeUmDocumento(idDocumento);
            return Json(lista);
        }


        /// <summary>
        /// Método que verifica se o arquivo existe e o salva na pasta do servidor.
        /// </summary>
        [HttpPost]
        public ContentResult UploadFiles()
        {
            try
            {
                // Walks the posted file keys and skips zero-length parts. The first file that is
                // saved ends the request with JSON {files:[{name,type,size}]} giving the stored
                // name, so later files in the same post are not read. If every file is empty or
                // already exists, the body is "".
                foreach (string file in Request.Files)
                {
                    var arquivo = Request.Files[file];
                    if (arquivo.ContentLength == 0)
                        continue;

                    var path = HttpContext.Server.MapPath("~/App_Data/Documentos");

                    ManterArquivoClass arq = new ManterArquivoClass();
                    var nomeArquivo = arquivo.FileName;
                    var nomeArquivoSalvar = arq.RetornaNomeDoArquivo(nomeArquivo, path);

                    if (!arq.VerificaSeArquivoExiste(nomeArquivoSalvar, path))
                    {
                        var caminhoSalvar = Path.Combine(path, nomeArquivoSalvar);
                        arq.RetornaPastaParaSalvar(nomeArquivoSalvar, path);
                        arquivo.SaveAs(caminhoSalvar);
                        historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.DocumentoDigital, 0, String.Empty, String.Empty, "upload do arquivo " + arquivo.FileName);

                        var estrutura = new
                        {
                            files = new[]{
                                            new {name = nomeArquivoSalvar, 
                                                type=arquivo.ContentType,
                                                size=arquivo.ContentLength

                                            }}
                        };
                        var resultado = JsonConvert.SerializeObject(estrutura);
                        return Content(resultado);
                    }
                }
            }
            catch
            {
                ModelState.AddModelError("", "Aconteceu um erro ao fazer upload da pagina. O arquivo pode estar corrompido ou pode ser de um formato invalido.");
                // Any failure sets status 500 and the response falls through to an empty body.
                Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            return Content("");
        }

        /// <summary>
        /// Method que realiza o download do arquivo que existe na pasta de uploads.
        /// </summary>
        /// <param name="id">Id do documento que será utilizado para obter o arquivo</param>
        /// <returns>Retorna o arquivo para ser baixado</returns>        
        [HttpGet]
        public ActionResult DownloadFile(int id)
        {
            var usuarioBusiness = new UsuarioBusiness();
            var usuario = usuarioBusiness.GetSingle(User.Identity.GetUserId());
            // The object receives the document id, the user record, Response and HttpContext.
            // After Executar it supplies the file content and its name. The octet-stream type
            // makes the browser save the file rather than display it.
            var especification = new EfetuarDownloadAnexoDocumento(id, usuario, Response, HttpContext);
            especification.Executar();
            return File(especification.Resultado, "application/octet-stream", especification.ResultadoNome);
        }

        #endregion

        #region EMPRESTIMO / EXPURGO

        public ActionResult VisualizarDocumentosEmprestados()
        {
            return View();
        }

        [HttpPost]
        public ActionResult ListarDocumentosEmprestados(int idCliente, int idSetor = 0)
        {

            // idSetor is 0 when the post omits it. Cliente users add their user id and other roles
            // pass "".
            var ehCliente = User.IsInRole("Cliente");
            var idUsuario = "";
            if (ehCliente)
            {
                UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
                var usuario = usuarioBusiness.GetSingle(User.Identity.GetUserId());
                idUsuario = usuario.Id;
            }
            var lista = documentoBusiness.ListagemDeDocumentosEmprestados(idCliente, idSetor, idUsuario);
            return Json(lista);
        }


        [HttpPost]
        public ActionResult EnviarDocumentosParaExpurgo(int[] ListaDocumentos)
        {

            // Each purge action passes the posted id array to the matching DocumentoBusiness
            // method and answers {resultado:"OK"} once that call returns. Only AprovarExpurgo also
            // passes the current user id.
            documentoBusiness.EnviarDocumentosParaExpurgo(ListaDocumentos);
            return Json(new { resultado = "OK" });
        }

        public ActionResult VisualizarDocumentosExpurgo()
        {
            return View();
        }

        [HttpPost]
        public ActionResult ListarDocumentosParaExpurgo()
        {
            // Same user-id rule as the other listings: Cliente users pass their id and every other
            // role passes "".
            var ehCliente = User.IsInRole("Cliente");
            var idUsuario = "";
            if (ehCliente)
            {
                UsuarioBusiness usuarioBusiness = new UsuarioBusiness();
                var usuario = usuarioBusiness.GetSingle(User.Identity.GetUserId());
                idUsuario = usuario.Id;
            }
            var lista = documentoBusiness.ListarDocumentosParaExpurgo(idUsuario);
            return Json(lista);
        }

        [HttpPost]
        public ActionResult AprovarExpurgo(int[] ListaDocumentos)
        {
            documentoBusiness.AprovarExpurgo(ListaDocumentos, User.Identity.GetUserId());
            return Json(new { resultado = "OK" });
        }

        [HttpPost]
        public ActionResult ExpurgarDocumentos(int[] ListaDocumentos)
        {
            documentoBusiness.ExpurgarDocumentos(ListaDocumentos);
            return Json(new { resultado = "OK" });
        }

        #endregion
    }
}
