/*
 * Manages ASP.NET Identity roles, which these pages call grupos. Details, Delete and Index read
 * through GrupoBusiness, while the edit GET and all writes go through RoleManager. UserManager is
 * stored but never used by the actions shown. Failed Identity operations show only their first
 * error on the form. Unlike the other controllers, no history entries are written.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using OBLEVO.Entities.Models;
using OBLEVO.Data.Business;
using OBLEVO.Data.DataContext;
namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    [Authorize(Roles = "Administrador, Funcionário")]
    public class GruposController : BaseController
    {
        public UserManager<Usuario> UserManager { get; private set; }
        public RoleManager<IdentityRole> RoleManager { get; private set; }

        /// <summary>
        /// The parameterless constructor is the one MVC uses. It chains to the two-argument
        /// constructor, building each manager on its own new DataContext, so the two managers do
        /// not share a context.
        /// </summary>
        public GruposController()
            : this(new UserManager<Usuario>(new UserStore<Usuario>(new DataContext())),
                   new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(new DataContext())))
        {
        }

        GrupoBusiness grupoBusiness = new GrupoBusiness();

        /// <summary>
        /// Lets callers supply the Identity managers directly instead of the ones built by the
        /// parameterless constructor.
        /// </summary>
        public GruposController(UserManager<Usuario> userManager, RoleManager<IdentityRole> roleManager)
        {
            UserManager = userManager;
            RoleManager = roleManager;

        }


        // GET: OBLEVO/Grupos
        public ActionResult Index()
        {
            var aspNetRoles = grupoBusiness.ObterTodos();
            return View(aspNetRoles);
        }

        // GET: OBLEVO/Grupos/Details/5
        public ActionResult Details(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            IdentityRole grupo = grupoBusiness.ObterUm(id);
            if (grupo == null)
            {
                return HttpNotFound();
            }
            return View(grupo);
        }

        // GET: OBLEVO/Grupos/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: OBLEVO/Grupos/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Id,Name")] IdentityRole grupo)
        {
            if (ModelState.IsValid)
            {
                // A new GUID string always replaces any posted Id before the role is created.
                grupo.Id = Guid.NewGuid().ToString();

                // RoleManager.Create returns an IdentityResult. When it fails, for example because
                // the role name is already taken, the first error is added to the form and the
                // view is shown again.
                var resultado = RoleManager.Create(grupo);

                if (resultado.Succeeded)
                {
                    return RedirectToAction("Index");
                }
                ModelState.AddModelError("", resultado.Errors.First());
            }

            return View(grupo);
        }

        // GET: OBLEVO/Grupos/Edit/5
        public ActionResult Edit(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // This GET edit loads through RoleManager.FindById, while Details and Delete load
            // through grupoBusiness.ObterUm.
            IdentityRole grupo = RoleManager.FindById(id);
            if (grupo == null)
            {
                return HttpNotFound();
            }
            return View(grupo);
        }

        // POST: OBLEVO/Grupos/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "Id,Name")] IdentityRole grupo)
        {
            if (ModelState.IsValid)
            {
                // The posted Id identifies which role Update changes. Only Id and Name are bound
                // from the form.
                var resultado = RoleManager.Update(grupo);
                if (resultado.Succeeded)
                {
                    return RedirectToAction("Index");
                }
                ModelState.AddModelError("", resultado.Errors.First());
            }
            return View(grupo);
        }

        // GET: OBLEVO/Grupos/Delete/5
        public ActionResult Delete(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            IdentityRole grupo = grupoBusiness.ObterUm(id);
            if (grupo == null)
            {
                return HttpNotFound();
            }
            return View(grupo);
        }

        // POST: OBLEVO/Grupos/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(string id)
        {
            // The role is looked up through GrupoBusiness and then removed through RoleManager. No
            // history entry is written.
            IdentityRole grupo = grupoBusiness.ObterUm(id);
            RoleManager.Delete(grupo);
            return RedirectToAction("Index");
        }
    }
}
