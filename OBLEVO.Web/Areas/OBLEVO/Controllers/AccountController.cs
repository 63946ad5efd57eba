using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Sign-in and sign-out with a forms ticket that carries the user's Id and roles.
    /// </summary>
    [Authorize]
    public class AccountController : BaseController
    {
        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public ActionResult Login(string userName, string senha, string returnUrl)
        {
            using (var db = new DataContext())
            using (var userManager = new UserManager<Usuario>(new UserStore<Usuario>(db)))
            {
                // Find returns null for an unknown name or a wrong password, and both get the same
                // message.
                var usuario = userManager.Find(userName, senha);
                if (usuario == null)
                {
                    ModelState.AddModelError("", "Usuário ou senha inválidos.");
                    ViewBag.ReturnUrl = returnUrl;
                    return View();
                }

                // UserData is the Id, a '|', then the comma-joined roles: user "u1" in roles A and
                // B gives "u1|A,B".
                var roles = string.Join(",", userManager.GetRoles(usuario.Id));
                // Expires eight hours after sign-in and is not persistent; the cookie itself has
                // no Expires.
                var ticket = new FormsAuthenticationTicket(1, usuario.UserName, DateTime.Now, DateTime.Now.AddHours(8), false, usuario.Id + "|" + roles);
                Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true });
            }
            // Only local URLs are followed. A null or external returnUrl goes to Home.
            if (Url.IsLocalUrl(returnUrl))
                return Redirect(returnUrl);
            return RedirectToAction("Index", "Home");
        }

        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            return RedirectToAction("Login");
        }
    }
}
