/*
 * Serves report pages and their data. The expurgo page keeps its client, sector and year filters
 * across requests in TempData and uses them to preselect its dropdowns. AJAX POST actions return
 * expurgo, inventory and client summary data as JSON. Missing inventory filters are mapped to 0
 * before they reach ViewsBusiness. The Excel export has the business layer write its output
 * straight to the HTTP response, and then renders the inventory view.
 */
using OBLEVO.Data.Business;
using OBLEVO.Data.Business.Models;
using OBLEVO.Entities.Models;
using OBLEVO.Entities.Models.Views;
using OBLEVO.Web.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Security.Principal;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Only users in the Administrador or Funcionário roles reach any action here.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class RelatoriosController : BaseController
    {
        /// <summary>
        /// One instance is created per controller instance and serves both the dropdown lists and
        /// the expurgo searches.
        /// </summary>
        private DocumentoBusiness documentoBusiness = new DocumentoBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        #region Relatorios
        public ActionResult InventarioCliente()
        {
            return View();
        }

        /// <summary>
        /// Posted filters win; without them, values kept in TempData from an earlier request are
        /// reused, and only when neither exists is the state reset.
        /// </summary>
        public ActionResult Expurgo(FormCollection form)
        {
            List<Documento> documentos = null;
            // A client counts only when the form has keys, but a sector or year alone also counts
            // as a new filter.
            if ((form.HasKeys() && !string.IsNullOrEmpty(form["IdCliente"])) ||
                (!string.IsNullOrEmpty(form["IdSetor"]) || !string.IsNullOrEmpty(form["Ano"])))
            {
                TempData["IdSetor"] = form["IdSetor"];
                TempData["IdCliente"] = form["IdCliente"];
                TempData["Ano"] = form["Ano"];

                // Keep retains these values past this request, so a later request can still
                // preselect them.
                TempData.Keep("IdSetor");
                TempData.Keep("IdCliente");
                TempData.Keep("Ano");
            }
            else
            {
                if (TempData["IdSetor"] != null || TempData["IdCliente"] != null || TempData["Ano"] != null)
                {
                    string setor = ""; string cliente = ""; string ano = "";
                    if (TempData["IdSetor"] != null)
                        setor = TempData["IdSetor"].ToString();
                    if (TempData["IdCliente"] != null)
                        cliente = TempData["IdCliente"].ToString();
                    if (TempData["Ano"] != null)
                        ano = TempData["Ano"].ToString();
                }
                else
                {
                    // Nulls are stored explicitly so that ConfiguraListaAoCarregar builds lists
                    // with no selected item.
                    TempData["IdSetor"] = null;
                    TempData["IdCliente"] = null;
                    TempData["Ano"] = null;

                    TempData.Keep("IdSetor");
                    TempData.Keep("IdCliente");
                    TempData.Keep("Ano");

                    // An empty list, unlike null, tells the view that the filter was reset; either
                    // way Setores below comes out empty.
                    documentos = new List<Documento>();

                }
            }

            // This must run after the TempData writes above, since it reads them to choose the
            // selected items.
            ConfiguraListaAoCarregar();

            ViewBag.Documentos = documentos;
            ViewBag.Setores = documentos == null ? new List<Setor>() : documentos.Select(d => d.Setor).Distinct().ToList();
            return View();
        }

        public ActionResult ResumoCliente()
        {
            return View();
        }

        [HttpPost]
        public ActionResult RecuperarResumoCliente(int idCliente)
        {
            ViewsBusiness viewBusiness = new ViewsBusiness();

            List<ResumoCliente> resumo = viewBusiness.ObterRelatorioResumoCliente(idCliente);

            return Json(resumo);
        }

        /// <summary>
        /// Each TempData value that is present becomes the selected value of its SelectList,
        /// matched against the IdSetor or IdCliente field of the listed items.
        /// </summary>
        private void ConfiguraListaAoCarregar()
        {
            if (TempData["IdSetor"] != null)
            {
                ViewBag.IdSetor = new SelectList(documentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor", TempData["IdSetor"]);
            }
            else
            {
                ViewBag.IdSetor = new SelectList(documentoBusiness.ObtemTodosSetores(), "IdSetor", "NomeSetor");
            }

            if (TempData["IdCliente"] != null)
            {
                ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", TempData["IdCliente"]);
            }
            else
            {
                ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            }
        }

        [HttpPost]
        public ActionResult RecuperarListaDocumentosExpurgo(int idCliente, int idSetor, int Ano, int ModoPesquisa)
        {
            List<DocumentoDTO> documentos = new List<DocumentoDTO>();

            // Mode 1 searches by client, sector and year, passed as strings; any other mode lists
            // approved documents for the client and sector and ignores Ano.
            if (ModoPesquisa == 1)
            {
                documentos = documentoBusiness.ObtemTodosDoClienteSetorComIncludeParaExpurgo(idCliente.ToString(), idSetor.ToString(), Ano.ToString());
            }
            else
            {
                documentos = documentoBusiness.ObtemTodosDoClienteSetorAprovadosParaExpurgo(idCliente, idSetor);
            }

            return Json(documentos);
        }

        [HttpPost]
        public ActionResult RecuperarListaDocumentosInventario(int? idMantenedora, int? idCliente, int? idSetor)
        {
            // A missing filter is passed on as 0.
            int mnt = idMantenedora == null ? 0 : (int)idMantenedora;
            int cli = idCliente == null ? 0 : (int)idCliente;
            int stor = idSetor == null ? 0 : (int)idSetor;

            var dados = new ViewsBusiness().ObterDadosRelatorioInventario(mnt, cli, stor);
            JsonResult resultado = Json(dados);
            // Raises the serializer's default length limit so that large inventory results can
            // still be serialized.
            resultado.MaxJsonLength = Int32.MaxValue;
            return resultado;
        }

        public ActionResult RecuperarListaDocumentosInventarioExcel(int? idMantenedora, int? idCliente, int? idSetor, int? idClienteTipoDocumento)
        {
            int mnt = idMantenedora == null ? 0 : (int)idMantenedora;
            int cli = idCliente == null ? 0 : (int)idCliente;
            int stor = idSetor == null ? 0 : (int)idSetor;
            int ctd = idClienteTipoDocumento == null ? 0 : (int)idClienteTipoDocumento;

            ViewsBusiness viewBusiness = new ViewsBusiness();

           // The business method receives Response and writes the file into it itself, so this
           // action serializes nothing.
           viewBusiness.ObterDadosRelatorioInventarioExcel(mnt, cli, stor, ctd, Response);

            // The inventory view is rendered into the same response after the file has been
            // written.
            return InventarioCliente();
        }
        #endregion
    }
}
