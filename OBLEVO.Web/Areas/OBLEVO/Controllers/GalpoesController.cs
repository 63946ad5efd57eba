/*
 * Handles the galpão pages through GalpaoBusiness: list, details, create, edit and delete, plus a
 * JSON list of ids and names. Create and Edit reject a name for which ExisteRegistroMesmoNome
 * returns true. Create passes null as the second argument, and Edit passes the record's own
 * IdGalpao. Each successful save or delete writes a Historico entry of type Galpao. On delete,
 * that entry is written before the record is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using OBLEVO.Entities.Models;
using OBLEVO.Data.Business;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Only users in the Administrador or Funcionário roles reach these actions, including the JSON
    /// list.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class GalpoesController : BaseController
    {
        GalpaoBusiness galpaoBusiness = new GalpaoBusiness();
        HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: OBLEVO/Galpoes
        public ActionResult Index()
        {
            var galpoes = galpaoBusiness.ObtemTodosComInclude();
            return View(galpoes);
        }

        // GET: OBLEVO/Galpoes/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // The Details, Edit and Delete GET actions all load through ObterUmComIncludes. They
            // answer 400 when no id is given and 404 when no record matches.
            Galpao galpao = galpaoBusiness.ObterUmComIncludes((int)id);
            if (galpao == null)
            {
                return HttpNotFound();
            }
            return View(galpao);
        }

        // GET: OBLEVO/Galpoes/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: OBLEVO/Galpoes/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdGalpao,NomeGalpao,ContatoGalpao,EmailGalpao,IdEndereco, Endereco")] Galpao galpao)
        {
            // The Bind list includes Endereco, so the nested address posted with the form is bound
            // together with the galpão fields.
            if (ModelState.IsValid)
            {
                //Verificar se já existe um galpão com o mesmo nome
                if (galpaoBusiness.ExisteRegistroMesmoNome(galpao.NomeGalpao, null))
                {
                    //Se já existe mostrar uma mensagem na tela
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    // Returning the view instead of redirecting keeps what the user typed,
                    // together with the duplicate-name message.
                    return View(galpao);
                }
                galpaoBusiness.Salvar(galpao);
                // This runs after Salvar, so the history entry takes IdGalpao as it stands after
                // the save.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Galpao, galpao.IdGalpao, string.Empty, string.Empty, "Item criado: " + galpao.NomeGalpao);
                return RedirectToAction("Index");
            }
            return View(galpao);
        }

        // GET: OBLEVO/Galpoes/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Galpao galpao = galpaoBusiness.ObterUmComIncludes((int)id);
            if (galpao == null)
            {
                return HttpNotFound();
            }
            return View(galpao);
        }

        // POST: OBLEVO/Galpoes/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdGalpao,NomeGalpao,ContatoGalpao,EmailGalpao,IdEndereco, Endereco")] Galpao galpao)
        {
            if (ModelState.IsValid)
            {
                //Verificar se já existe um galpão com o mesmo nome
                if (galpaoBusiness.ExisteRegistroMesmoNome(galpao.NomeGalpao, galpao.IdGalpao))
                {
                    //Se já existe mostrar uma mensagem na tela
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    return View(galpao);
                }
                galpaoBusiness.Salvar(galpao);
                // The history entry uses the posted NomeGalpao, so it shows the name after the
                // edit.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Galpao, galpao.IdGalpao, string.Empty, string.Empty, "Item editado: " + galpao.NomeGalpao);
                return RedirectToAction("Index");
            }
            return View(galpao);
        }

        // GET: OBLEVO/Galpoes/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Galpao galpao = galpaoBusiness.ObterUmComIncludes((int)id);
            if (galpao == null)
            {
                return HttpNotFound();
            }
            return View(galpao);
        }

        // POST: OBLEVO/Galpoes/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is loaded again by id so that a 404 is returned if it no longer exists.
            Galpao galpao = galpaoBusiness.ObterUmComIncludes(id);
            if (galpao == null)
            {
                return HttpNotFound();
            }
            // The history is written before Excluir while the record is still loaded, so its id
            // and name can be recorded.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Galpao, galpao.IdGalpao, string.Empty, string.Empty, "Item excluido: " + galpao.NomeGalpao);
            galpaoBusiness.Excluir(galpao);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Returns every galpão as an object holding only Id and Nome, for example
        /// [{"Id":1,"Nome":"Central"}]. With no records it returns an empty array.
        /// </summary>
        [HttpGet]
        public JsonResult GetListaGalpoes()
        {
            var galpoes = galpaoBusiness.ObterTodos().ToList();
            var jsonList = new List<object>();

            foreach (var galpao in galpoes)
            {
                jsonList.Add(new { Id = galpao.IdGalpao, Nome = galpao.NomeGalpao });
            }

            // AllowGet is required because MVC refuses to serve JSON to a GET request by default.
            return Json(jsonList, JsonRequestBehavior.AllowGet);
        }
    }
}
