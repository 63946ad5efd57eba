namespace OBLEVO.Web.Areas.OBLEVO.Controllers {
    using System;
    using System.Web.Mvc;
    using global::OBLEVO.Web.Areas.OBLEVO.Models;
    using System.IO;
    using global::OBLEVO.Data.Business.Specs;
    using global::OBLEVO.Data.Business;

    /// <summary>
    /// Every action here needs an authenticated user, with any role.
    /// </summary>
    [Authorize]
    public class EtiquetasController : BaseController
    {
        //
        // GET: /OBLEVO/Etiquetas/
        public ActionResult Index()
        {
            return View();
        }

        //
        // GET: /OBLEVO/Etiquetas/EtiquetasCaixas?idcliente={0}
        [HttpGet]
        public ActionResult EtiquetasCaixas()
        {
            // Starts at zero, so with no client in ViewData the dropdown is built with zero as its
            // selected value.
            int idcliente = 0;

            //se houve a passagem de um ID
            idcliente = PrepararViewBagCliente(documentoBusiness, idcliente);

            return View();
        }

        #region Métodos privados
        /// <summary>
        /// Verifica se houve a passagem de parâmetro de um cliente
        /// </summary>
        /// <param name="documentoBusiness"></param>
        /// <param name="idcliente"></param>
        /// <returns></returns>
        private int PrepararViewBagCliente(DocumentoBusiness documentoBusiness, int idcliente)
        {
            // Only ViewData is read, not the query string, so a client id passed in the URL
            // reaches the dropdown only if something earlier put it into ViewData.
            if (ViewData["IdCliente"] != null)
            {
                idcliente = (int)ViewData["IdCliente"];
            }

            // The list is rebuilt on every call and the given id is marked as selected, so the
            // view shows the client that was last used.
            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", idcliente);
            return idcliente;
        }
        #endregion

        //
        // POST: /OBLEVO/Etiquetas/EtiquetasCaixas
        [HttpPost]
        public ActionResult EtiquetasCaixas(EtiquetasCaixa model)
        {
            string fileName = "TemplateEtiquetaCaixa.html";
            string corpo = System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", fileName)));

            // The generator receives the live Response and writes the labels into it, so the view
            // returned afterwards is rendered into the same response.
            var gerador = new ObtemEtiquetasCaixas(corpo, model.idCliente, model.idSetor, model.CaixaInicial, model.CaixaFinal, model.CriarCaixas, Response);

            // The history entry below is written only if this call does not throw, so a failed
            // print run is never logged.
            gerador.Executar();

            //se houve a passagem de um ID
            PrepararViewBagCliente(documentoBusiness, model.idCliente);

            //registrar no histórico
            this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.Etiqueta, 0, string.Empty, string.Empty, "Etiquetas geradas ");

            return View();

        }

        #region Etiquetas de Lote

        //
        // GET: /OBLEVO/Etiquetas/EtiquetasLote
        [HttpGet]
        public ActionResult EtiquetasLote()
        {
            // This local instance hides the controller field of the same name for the rest of this
            // action.
            var documentoBusiness = new DocumentoBusiness();
            int idcliente = 0;

            //se houve a passagem de um ID
            if (ViewData["IdCliente"] != null)
            {
                idcliente = (int)ViewData["IdCliente"];
            }

            ViewBag.IdCliente = new SelectList(documentoBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", idcliente);

            return View();
        }

        //
        // POST: /OBLEVO/Etiquetas/EtiquetasLote
        [HttpPost]
        public ActionResult EtiquetasLote(EtiquetasCaixa model)
        {
            string fileName = "TemplateEtiquetaLote.html";
            string corpo = System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", fileName)));

            // Unlike the box labels, this generator takes no CriarCaixas flag.
            var gerador = new ObtemEtiquetasLote(corpo, model.idCliente, model.idSetor
                , model.CaixaInicial, model.CaixaFinal, Response);

            gerador.Executar();

            //registrar no histórico
            this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.Etiqueta, 0, string.Empty, string.Empty, "Etiquetas de lote geradas ");

            return View();
        }

        #endregion

        #region Códigos de barras folha A4
        /// <summary>
        /// Gera uma página de códigos de barras de acordo com layout específico
        /// </summary>
        /// <returns></returns>
        public ActionResult ImprimirFolha()
        {
            string fileName = "TemplateEtiquetas.html";
            string corpo = System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", fileName)));

            var gerador = new ObtemTemplateCodigoDeBarras(corpo, Response);

            gerador.Executar();

            //registrar no histórico
            this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.Etiqueta, 0, string.Empty, string.Empty, "Etiquetas geradas ");

            // Calls Index directly rather than redirecting, so the URL stays on this action and
            // the labels are already in Response.
            return Index();
        }
        #endregion

        #region Códigos de barras folha A4 personalizado

        /// <summary>
        /// Gera uma página de etiquetas personalizadas com código de barras.
        /// </summary>
        /// <param name="modelo">Determina o tipo de layout a ser carregado</param>
        /// <param name="quantidade">Determina a quantidade de caixas geradas por número de arquivos.</param>
        /// <returns></returns>
        public ActionResult ImprimirFolhaPersonalizada(int? modelo, int? quantidade, int? idCliente)
        {
            string fileNamePrincipal = "";

            // cabeçalho
            int tamanhoImprimir = 2;
            // Models 1 and 2 load the same template with size 2; model 3 loads the mirrored
            // template with size 1. Any other value keeps size 2 and leaves the template name
            // empty.
            switch (modelo)
            {
                //template: 2 Etiquetas por A4
                case 1:
                    fileNamePrincipal = "Template2Etiquetas.html";
                    tamanhoImprimir = 2;
                    break;

                //template: 2 Etiquetas por A4
                case 2:
                    fileNamePrincipal = "Template2Etiquetas.html";
                    tamanhoImprimir = 2;
                    break;

                //template: 2 Etiquetas por A4 espelhadas
                case 3:
                    fileNamePrincipal = "Template2EtiquetasEspelho.html";

                    tamanhoImprimir = 1;

                    break;
            }

            // Checked after the switch, so a null modelo falls through the switch unmatched before
            // this shows the Index view.
            if (!modelo.HasValue || !quantidade.HasValue)
            {
                return View("Index");
            }

            string fileName = "TemplatePersonalizadaCorpo.html";
            string corpo = System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", fileName)));

            string conteudoPaginaPrincipal = System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", fileNamePrincipal)));

            // Without a client the client tags are left empty.
            var gerador = new ObtemTemplateCodigoDeBarrasPersonalizado(corpo, conteudoPaginaPrincipal, modelo.Value, quantidade.Value, idCliente, tamanhoImprimir, Response);

            gerador.Executar();

            //registrar no histórico
            this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.Etiqueta, 0, string.Empty, string.Empty, "Etiquetas Personalizadas geradas ");

            return Index();
        }

        #endregion

        //
        // /OBLEVO/Etiquetas/GerarEtiquetasCaixas
        public ActionResult GerarEtiquetasCaixas(int idCliente, int idSetor, int CaixaInicial, int CaixaFinal)
        {
            // The labels of the client's existing boxes in the range, as EtiquetasCaixas prints
            // them; missing boxes are not created.
            string fileName = "TemplateEtiquetaCaixa.html";
            string corpo = System.IO.File.ReadAllText(Server.MapPath(string.Format("~/Content/templates/{0}", fileName)));

            var gerador = new ObtemEtiquetasCaixas(corpo, idCliente, idSetor, CaixaInicial, CaixaFinal, false, Response);

            gerador.Executar();

            //registrar no histórico
            this.historicoBusiness.Salvar(global::OBLEVO.Entities.Models.Historico.TiposDeFuncionalidades.Etiqueta, 0, string.Empty, string.Empty, "Etiquetas geradas ");

            // Calls the GET overload directly, so the dropdown is built from ViewData, not from
            // the idCliente parameter.
            return EtiquetasCaixas();
        }

        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();
        private DocumentoBusiness documentoBusiness = new DocumentoBusiness();

    }
}
