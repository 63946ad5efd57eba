/*
 * Manages user accounts with ASP.NET Identity. Administrators and staff can list users filtered by
 * Mantenedora, create a user with roles, edit a user's roles, sector links and password, and
 * delete a user. Any signed-in user can view a user's details and change a password by supplying
 * the current one. Users and UsuarioSetor rows are read and written through the db field, while
 * role and password operations go through UserManager and RoleManager. In the parameterless
 * constructor, each of those managers is built over its own DataContext. The private helpers
 * AddUserToRoles, CarregaSetores and ChangePassword are called only from the Create, Edit and
 * password paths.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

using OBLEVO.Data.Business;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Every action requires a signed-in user; actions that also carry Roles further restrict
    /// access to those roles.
    /// </summary>
    [Authorize]
    public class UsuariosController : BaseController
    {
        /// <summary>
        /// Used by the default controller factory; the managers get their own new DataContext
        /// instances, separate from db, so their changes are saved by those contexts rather than by
        /// db.SaveChanges.
        /// </summary>
        public UsuariosController()
            : this(new UserManager<Usuario>(new UserStore<Usuario>(new DataContext())), new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(new DataContext()))){ }

        /// <summary>
        /// Shared by every action for direct queries on Users and UsuarioSetor and for entity
        /// edits; released in Dispose.
        /// </summary>
        private readonly DataContext db = new DataContext();
        private readonly SetorBusiness setorBusiness = new SetorBusiness();
        private HistoricoBusiness historicoBusiness = new HistoricoBusiness();

        /// <summary>
        /// Lets the Identity managers be supplied from outside, for example with a different store.
        /// </summary>
        public UsuariosController(UserManager<Usuario> userManager, RoleManager<IdentityRole> roleManager)
        {
            UserManager = userManager;
            RoleManager = roleManager;
        }

        public UserManager<Usuario> UserManager { get; private set; }
        public RoleManager<IdentityRole> RoleManager { get; private set; }
        
        // GET: /Users/
        public ActionResult Index(FormCollection form)
        {
            // Each branch below assigns this before it is passed to the view.
            List<Usuario> usuarios = null;
            MantenedoraBusiness mantenedoraBusiness = new MantenedoraBusiness();
            
            // Users are fetched only when the posted form carries IdMantenedora, so a plain first
            // visit shows an empty list; a non-numeric value makes Convert.ToInt32 throw.
            if (form.HasKeys() && !String.IsNullOrEmpty(form["IdMantenedora"]))
            {
                TempData["IdMantenedora"] = form["IdMantenedora"];
                // Keep stops the value from being cleared once read, so the choice survives into
                // the next request.
                TempData.Keep("IdMantenedora");
                int idMantenedora = Convert.ToInt32(form["IdMantenedora"]);

                // Zero is the "TODAS" entry added to the dropdown below and means no filter, so
                // every user is loaded with Cliente and Mantenedora included.
                if (idMantenedora == 0)
                {
                    usuarios = db.Users.Include(x => x.Cliente).Include(q => q.Cliente.Mantenedora).ToList();
                }
                else
                {
                    // With IdMantenedora "3" only users whose Cliente has IdMantenedora 3 are
                    // returned; users with no Cliente cannot match this filter.
                    usuarios = db.Users.Include(x => x.Cliente).Include(q=> q.Cliente.Mantenedora).Where(p => p.Cliente.IdMantenedora == idMantenedora).ToList();
                }
            }
            else
            {
                TempData["IdMantenedora"] = null;
                TempData.Keep("IdMantenedora");
                usuarios = new List<Usuario>();
            }

            // Non-null only when the filter branch ran, in which case the dropdown keeps the
            // posted choice selected.
            if (TempData["IdMantenedora"] != null)
            {
                var mantenedoras = mantenedoraBusiness.ObterTodos().ToList();
                // The synthetic entry with id 0 is appended after the real Mantenedoras and is
                // never saved.
                mantenedoras.Add(new Mantenedora { IdMantenedora = 0, NomeMantenedora = "TODAS" });

                ViewBag.IdMantenedora = new SelectList(mantenedoras, "IdMantenedora", "NomeMantenedora", TempData["IdMantenedora"]);

            }
            else
            {
                var mantenedoras = mantenedoraBusiness.ObterTodos().ToList();
                mantenedoras.Add(new Mantenedora { IdMantenedora = 0, NomeMantenedora = "TODAS" });

                ViewBag.IdMantenedora = new SelectList(mantenedoras, "IdMantenedora", "NomeMantenedora");
            }
            


            return View(usuarios);
        }

        public ActionResult Details(string id)
        {
            // A missing id gives 400, and an id with no matching user gives 404.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Usuario usuario = db.Users.Find(id);
            if (usuario == null)
            {
                return HttpNotFound();
            }
            return View(usuario);
        }

        public ActionResult ConfigurarUsuario(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            // Loads the user named in the URL so the password form can be shown for that user.
            Usuario usuario = db.Users.Find(id);

            if (usuario == null)
            {
                return HttpNotFound();
            }

            return View(usuario);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ConfigurarUsuario(Usuario usuario)
        {
            if (usuario.Id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            Usuario usuarioBase = db.Users.Find(usuario.Id);

            // A password change happens only when the user exists and a new password was posted;
            // otherwise the form is shown again unchanged.
            if (usuarioBase != null && usuario.Senha != null)
            {
                // Identity checks SenhaAtual against the stored hash before setting Senha; only
                // the first error of a failure is shown.
                var resultado = UserManager.ChangePassword(usuario.Id, usuario.SenhaAtual, usuario.Senha);
                if (resultado.Succeeded)
                {
                    return RedirectToAction("Index", "Home", new { id = "" });
                }
                ModelState.AddModelError("", resultado.Errors.First());
            }

            return View(usuario);
        }

        // GET: /Users/Create
        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult Create()
        {
            // Roles are keyed by Name because AddToRole and the posted selectedRoles work with
            // role names.
            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente");
            ViewBag.RoleId = new SelectList(RoleManager.Roles.ToList(), "Name", "Name");

            return View();
        }

        //
        // POST: /Users/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult Create(Usuario usuario, params string[] selectedRoles)
        {
            // With no role boxes checked the binder may pass null, so it becomes an empty array to
            // keep the Contains calls below safe.
            selectedRoles = selectedRoles ?? new string[0];

            //Vê se usuario não é Funcionário ou Digitador para obrigar cliente a estar preenchido
            if (!selectedRoles.Contains("Funcionário") && !selectedRoles.Contains("Digitador"))
            {
                // Users without the Funcionário or Digitador role must belong to a client, and 0
                // counts as missing; for example, roles {"Administrador"} with IdCliente 0 returns
                // with the "Cliente é obrigatório" error.
                if(usuario.IdCliente == null || usuario.IdCliente == 0)
                {
                    ModelState.AddModelError("", "O Cliente é obrigatório.");
                    ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", usuario.IdCliente);
                    ViewBag.RoleId = new SelectList(RoleManager.Roles.ToList(), "Name", "Name");
                    return View(usuario);
                }
            }
           

           
            if (ModelState.IsValid)
            {
                // The password is required only when creating a user, so it is checked here
                // instead of by model validation.
                if (String.IsNullOrEmpty(usuario.Senha))
                {
                    ModelState.AddModelError("", "A senha é obrigatória.");
                    ViewBag.RoleId = new SelectList(RoleManager.Roles.ToList(), "Name", "Name");
                    ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", usuario.IdCliente);
                    return View();
                }

                //Id é gerado aqui
                usuario.Id = Guid.NewGuid().ToString();
                // Create validates the password and stores its hash together with the user, using
                // the Id generated just above.
                var resultado = UserManager.Create(usuario, usuario.Senha);

                //Add User to the selected Roles 
                if (resultado.Succeeded)
                {
                    if (selectedRoles != null)
                    {
                        // Only roles the new user does not already hold are added.
                        resultado = AddUserToRoles(usuario.Id, selectedRoles);

                        if (!resultado.Succeeded)
                        {
                            ModelState.AddModelError("", resultado.Errors.First());
                            ViewBag.RoleId = new SelectList(RoleManager.Roles.ToList(), "Name", "Name");
                            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", usuario.IdCliente);

                            return View();
                        }
                    }
                }
                else
                {
                    ModelState.AddModelError("", "A senha deve ter mais de 6 digitos.");
                    ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", usuario.IdCliente);
                    ViewBag.RoleId = new SelectList(RoleManager.Roles, "Name", "Name");
                    return View(usuario);
                }

                ViewBag.RoleId = new SelectList(RoleManager.Roles.ToList(), "Name", "Name");
                ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", usuario.IdCliente);

                // if is Change To Edit page 
                if (!selectedRoles.Contains("Funcionário"))
                {
                    // A user without the Funcionário role is sent to Edit, where sectors can be
                    // assigned; a Funcionário goes back to the list.
                    return RedirectToAction("Edit", new { id = usuario.Id });
                }

                return RedirectToAction("Index");
            }
            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", usuario.IdCliente);
            ViewBag.RoleId = new SelectList(RoleManager.Roles.ToList(), "Name", "Name");
            return View(usuario);
        }

        // Used in Create ActionMethod to Add Roles to User
        [NonAction]
        public virtual IdentityResult AddUserToRoles(string userId, IList<string> roles)
        {
            // Throws when the id is unknown, so call this only after the user has been created.
            var user = UserManager.FindById(userId);
            if (user == null)
            {
                throw new InvalidOperationException("Invalid user Id");
            }
            var userRoles = UserManager.GetRoles(userId);

            // Skips roles the user already has; for example, with held roles {A} and requested
            // {A,B}, only B is added.
            foreach (var role in roles.Where(role => !userRoles.Contains(role)))
            {
                UserManager.AddToRole(userId, role);
            }

            // The returned result comes from Update, not from the AddToRole calls.
            return UserManager.Update(user);
        }

        
        // EDIT
        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult Edit(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            Usuario user = db.Users.Find(id);
            if (user == null)
            {
                return HttpNotFound();
            }

            // The role names the user currently holds, used to pre-check the role boxes.
            IList<string> userRoles = UserManager.GetRoles(user.Id);

            // ToList runs the roles query first so that building SelectListItem happens in memory
            // rather than inside LINQ to Entities.
            user.RolesList = RoleManager.Roles.ToList().Select(x => new SelectListItem()
            {
                Selected = userRoles.Contains(x.Name),
                Text = x.Name,
                Value = x.Name
            });
            
            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", user.IdCliente);
            CarregaSetores(user);

            return View(user);
        }

        // Setores do cliente do usuário, e os que o usuário já tem, para as caixas de marcar da edição
        private void CarregaSetores(Usuario usuario)
        {
            // A user without a client gets an empty sector list; otherwise the list holds that
            // client's sectors.
            ViewBag.Setores = usuario.IdCliente == null ? new List<Setor>() : setorBusiness.CarregaSetoresDoCliente(usuario.IdCliente.Value);
            // Only the sector ids are needed, to mark which boxes start checked.
            ViewBag.SetoresDoUsuario = db.UsuarioSetor.Where(s => s.IdUsuario == usuario.Id).Select(s => s.IdSetor).ToList();
        }

        /// <summary>
        /// Função que realiza troca de senha de usuário
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="newPassword"></param>
        private void ChangePassword(string userId, string newPassword)
        {
            // Replaces the password without the current one: the old password is removed, then the
            // new one is added.
            UserManager.RemovePassword(userId);
            UserManager.AddPassword(userId, newPassword);
        }

        //
        // POST: /Users/Edit/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult Edit(Usuario usuario, int[] selectedSetor, params string[] selectedRole)
        {
            // Unchecked boxes may bind as null, so both arrays become empty and the user ends up
            // with no roles or sectors.
            selectedRole = selectedRole ?? new string[0];
            selectedSetor = selectedSetor ?? new int[0];
            if (ModelState.IsValid)
            {
                // Roles are replaced wholesale: with held {A,B} and selected {B,C}, both A and B
                // are removed, then B and C are added.
                IList<string> userRoles = UserManager.GetRoles(usuario.Id);

                //Remove All Roles
                foreach (var role in userRoles)
                {
                    UserManager.RemoveFromRole(usuario.Id, role);
                }

                //Add selected Roles
                foreach (var role in selectedRole)
                {
                    UserManager.AddToRole(usuario.Id, role);
                }

                // Marks every scalar property as changed, so the posted values overwrite the
                // stored row on SaveChanges.
                db.Entry(usuario).State = EntityState.Modified;

                //Setores marcados entram, desmarcados saem
                var setoresAtuais = db.UsuarioSetor.Where(s => s.IdUsuario == usuario.Id).ToList();
                // Deletes links to sectors that were unchecked.
                db.UsuarioSetor.RemoveRange(setoresAtuais.Where(s => !selectedSetor.Contains(s.IdSetor)));
                // Adds links for checked sectors not yet linked; with current {1,2} and selected
                // {2,3}, sector 1 is removed, 3 is added and 2 is untouched.
                db.UsuarioSetor.AddRange(selectedSetor.Except(setoresAtuais.Select(s => s.IdSetor)).Select(idSetor => new UsuarioSetor { IdUsuario = usuario.Id, IdSetor = idSetor }));
                // Saves the user row and the sector changes together; role changes were already
                // stored through UserManager.
                db.SaveChanges();

                //Editar senha
                if (usuario.Senha != null)
                {
                    // An empty password field leaves the existing password in place.
                    ChangePassword(usuario.Id, usuario.Senha);
                }
                

                return RedirectToAction("Index");

            }

            // When the model is invalid, the role boxes are rebuilt from the stored roles, not
            // from the posted selection.
            IList<string> userRolesList = UserManager.GetRoles(usuario.Id);

            usuario.RolesList = RoleManager.Roles.ToList().Select(x => new SelectListItem()
            {
                Selected = userRolesList.Contains(x.Name),
                Text = x.Name,
                Value = x.Name
            });

            ViewBag.IdCliente = new SelectList(setorBusiness.ObtemTodosClientes(), "IdCliente", "NomeCliente", usuario.IdCliente);
            CarregaSetores(usuario);

            return View(usuario);
        }


      
        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult Delete(string id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Shows a confirmation page before the POST that actually deletes.
            Usuario usuario = db.Users.Find(id);
            if (usuario == null)
            {
                return HttpNotFound();
            }
            return View(usuario);
        }
        
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Administrador, Funcionário")]
        public ActionResult DeleteConfirmed(string id)
        {
            Usuario usuario = db.Users.Find(id);
            if (usuario == null)
            {
                return HttpNotFound();
            }
            // Role memberships are removed through UserManager before the user row is removed
            // through db.
            var userRoles = UserManager.GetRoles(id);

            foreach (var role in userRoles)
            {
                UserManager.RemoveFromRole(id, role);
            }

            db.Users.Remove(usuario);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // Only db is released here; the base class then disposes its own resources.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        
    }
}
