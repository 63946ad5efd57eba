/*
 * Handles the mantenedora pages through MantenedoraBusiness: list, details, create, edit and
 * delete. Create and Edit reject a name for which ExisteRegistroMesmoNome returns true. Create
 * passes null as the second argument, and Edit passes the record's own IdMantenedora. Each
 * successful save or delete writes a Historico entry of type Mantenedora. On delete, that entry is
 * written before Excluir.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using OBLEVO.Entities.Models;
using OBLEVO.Data.Business;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Only users in the Administrador or Funcionário roles reach these actions.
    /// </summary>
    [Authorize(Roles = "Administrador, Funcionário")]
    public class MantenedorasController : BaseController
    {
        MantenedoraBusiness mantenedoraBusiness = new MantenedoraBusiness();
        HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        // GET: OBLEVO/Mantenedoras
        public ActionResult Index()
        {
            var mantenedoras = mantenedoraBusiness.ObtemTodosComInclude();
            return View(mantenedoras);
        }

        // GET: OBLEVO/Mantenedoras/Details/5
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // The Details, Edit and Delete GET actions answer 400 when no id is given and 404 when
            // ObterUmComIncludes finds nothing.
            Mantenedora mantenedora = mantenedoraBusiness.ObterUmComIncludes((int)id);
            if (mantenedora == null)
            {
                return HttpNotFound();
            }
            return View(mantenedora);
        }

        // GET: OBLEVO/Mantenedoras/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: OBLEVO/Mantenedoras/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "IdMantenedora,NomeMantenedora,IdEndereco,RazaoSocial,CNPJ,InscricaoEstadual,TelefoneEmpresarial,CelularEmpresarial, Endereco")] Mantenedora mantenedora)
        {
            // Only fields in the Bind list are bound, including the nested Endereco. Any other
            // property of Mantenedora keeps its default value.
            if (ModelState.IsValid)
            {
                //Verificar se já existe uma mantenedora com o mesmo nome
                if (mantenedoraBusiness.ExisteRegistroMesmoNome(mantenedora.NomeMantenedora, null))
                {
                    //Se já existe mostrar uma mensagem na tela
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    // Returning the view instead of redirecting keeps the entered values and shows
                    // the duplicate-name message.
                    return View(mantenedora);
                }
                mantenedoraBusiness.Salvar(mantenedora);
                // This runs after Salvar, so the history entry takes IdMantenedora as it stands
                // after the save.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Mantenedora, mantenedora.IdMantenedora, string.Empty, string.Empty, "Item criado: " + mantenedora.NomeMantenedora);
                return RedirectToAction("Index");
            }
            return View(mantenedora);
        }

        // GET: OBLEVO/Mantenedoras/Edit/5
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Mantenedora mantenedora = mantenedoraBusiness.ObterUmComIncludes((int)id);
            if (mantenedora == null)
            {
                return HttpNotFound();
            }
            return View(mantenedora);
        }

        // POST: OBLEVO/Mantenedoras/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "IdMantenedora,NomeMantenedora,IdEndereco,RazaoSocial,CNPJ,InscricaoEstadual,TelefoneEmpresarial,CelularEmpresarial, Endereco")] Mantenedora mantenedora)
        {
            if (ModelState.IsValid)
            {
                //Verificar se já existe uma mantenedora com o mesmo nome
                if (mantenedoraBusiness.ExisteRegistroMesmoNome(mantenedora.NomeMantenedora, mantenedora.IdMantenedora))
                {
                    //Se já existe mostrar uma mensagem na tela
                    ModelState.AddModelError("", "Já existe um registro com este mesmo nome.");
                    return View(mantenedora);
                }
                mantenedoraBusiness.Salvar(mantenedora);
                // The history entry uses the posted NomeMantenedora, so it records the name after
                // the edit.
                historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Mantenedora, mantenedora.IdMantenedora, string.Empty, string.Empty, "Item editado: " + mantenedora.NomeMantenedora);
                return RedirectToAction("Index");
            }
            return View(mantenedora);
        }

        // GET: OBLEVO/Mantenedoras/Delete/5
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Mantenedora mantenedora = mantenedoraBusiness.ObterUmComIncludes((int)id);
            if (mantenedora == null)
            {
                return HttpNotFound();
            }
            return View(mantenedora);
        }

        // POST: OBLEVO/Mantenedoras/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is loaded again by the posted id before it is deleted.
            Mantenedora mantenedora = mantenedoraBusiness.ObterUmComIncludes(id);
            // The history is written first, while the loaded record still holds its id and name.
            // Excluir then removes it.
            historicoBusiness.Salvar(Historico.TiposDeFuncionalidades.Mantenedora, mantenedora.IdMantenedora, string.Empty, string.Empty, "Item excluído: " + mantenedora.NomeMantenedora);
            mantenedoraBusiness.Excluir(mantenedora);
            return RedirectToAction("Index");
        }
    }
}
