/*
 * Serves the list, detail, create, edit and delete pages for Atividade records to any signed-in
 * user. Reads and writes go through an AtividadeBusiness instance, and each create, edit and
 * delete is also recorded through HistoricoBusiness. Details, Edit and Delete share one lookup
 * pattern: a missing id returns 400 Bad Request and an id with no record returns 404. Form pages
 * get ViewBag select lists of users, keyed by the same names as the Atividade properties
 * DestinatarioUserId and SolicitanteUserId. A successful post redirects to Index, while an invalid
 * post shows the form again with the lists rebuilt from the posted values.
 */
using Microsoft.AspNet.Identity;
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using static OBLEVO.Entities.Models.Historico;
using System.Collections.Generic;
using System.Net;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    [Authorize]
    public class AtividadesController : BaseController
    {
        /// <summary>
        /// MVC builds a new controller for each request by default, so these business objects last
        /// only for one request.
        /// </summary>
        private AtividadeBusiness business = new AtividadeBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: OBLEVO/Atividades
        public ActionResult Index()
        {
            List<Atividade> listaAtividade = business.ObtemTodosComInclude();
            return View(listaAtividade);
        }

        // GET: OBLEVO/Atividades/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Atividade atividade = business.ObterUmComIncludes((int)id);

            if (atividade == null)
            {
                return HttpNotFound();
            }

            return View(atividade);
        }

        private void PreencheListasCriacao()
        {
            // There is no Atividade yet, so nothing is preselected and options show UserName. The
            // user list is queried once for each of the two lists.
            ViewBag.DestinatarioUserId = new SelectList(business.ObtemTodosUsuarios(), "Id", "UserName");
            ViewBag.SolicitanteUserId = new SelectList(business.ObtemTodosUsuarios(), "Id", "UserName");
        }

        private void PreencheListas(Atividade atividade)
        {
            // Options show Nome, and the fourth argument preselects the stored or posted user id,
            // so the form keeps the current choices.
            ViewBag.DestinatarioUserId = new SelectList(business.ObtemTodosUsuarios(), "Id", "Nome", atividade.DestinatarioUserId);
            ViewBag.SolicitanteUserId = new SelectList(business.ObtemTodosUsuarios(), "Id", "Nome", atividade.SolicitanteUserId);
        }

        // GET: OBLEVO/Atividades/Create
        public ActionResult Create()
        {
            PreencheListasCriacao();

            return View();
        }

        // POST: OBLEVO/Atividades/Create
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se conectar. Para 
        // obter mais detalhes, consulte https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdAtividade,TituloAtividade,DescricaoAtividade,DataCriacao,DataConclusao,StatusAtividade,SolicitanteUserId,DestinatarioUserId,StatusDaAtividade")] Atividade atividade)
        {
            // The Bind list limits model binding to the named form fields and ignores any other
            // posted value. A new Atividade property must be added to the list before the form can
            // save it.
            if (ModelState.IsValid)
            {
                // The history entry is written only after Salvar returns and reads IdAtividade
                // from the same object. It records whatever id the object holds once saved.
                business.Salvar(atividade);

                //Salva no histórico
                historicoBusiness.Salvar(TiposDeFuncionalidades.Atividade, atividade.IdAtividade, "","","Item criado: " + atividade.TituloAtividade);

                return RedirectToAction("Index");
            }

            // After a failed validation the select lists are rebuilt from the posted ids, since
            // ViewBag is not kept between requests.
            PreencheListas(atividade);

            return View(atividade);
        }

        // GET: OBLEVO/Atividades/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Atividade atividade = business.ObterUmComIncludes((int)id);

            if (atividade == null)
            {
                return HttpNotFound();
            }

            PreencheListas(atividade);

            return View(atividade);
        }

        // POST: OBLEVO/Atividades/Edit/5
        // Para se proteger de mais ataques, ative as propriedades específicas às quais você quer se conectar. Para 
        // obter mais detalhes, consulte https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdAtividade,TituloAtividade,DescricaoAtividade,DataCriacao,DataConclusao,StatusAtividade,SolicitanteUserId,DestinatarioUserId,StatusDaAtividade")] Atividade atividade)
        {
            if (ModelState.IsValid)
            {
                business.Salvar(atividade);

                //Salva no histórico
                historicoBusiness.Salvar(TiposDeFuncionalidades.Atividade, atividade.IdAtividade, "", "", "Item editado: " + atividade.TituloAtividade);

                return RedirectToAction("Index");
            }

            PreencheListas(atividade);

            return View(atividade);
        }

        // GET: OBLEVO/Atividades/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Atividade atividade = business.ObterUmComIncludes((int)id);

            if (atividade == null)
            {
                return HttpNotFound();
            }

            return View(atividade);
        }

        // POST: OBLEVO/Atividades/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The history entry is saved before Excluir, so the id and title are read while the
            // record still exists.
            Atividade atividade = business.ObterUmComIncludes(id);

            //Salva no histórico
            this.historicoBusiness.Salvar(TiposDeFuncionalidades.Atividade, atividade.IdAtividade, "", "", "Item Excluido: " + atividade.TituloAtividade);

            business.Excluir(atividade);

            return RedirectToAction("Index");
        }
    }
}
