/*
 * The tests drive UsuariosController and GruposController directly, then check the saved state
 * through new DataContext instances and ASP.NET Identity managers. Novo creates a user through the
 * controller, keeps the returned ActionResult in the shared static Resultado, and reads the stored
 * user back by name. Entrar checks a name and password pair the way sign-in does. Each test makes
 * its own Dados and appends its Sufixo to the names it creates. Permissions are checked with
 * Dados.Autorizado rather than by calling the actions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using OBLEVO.Data.DataContext;
using OBLEVO.Entities.Models;
using OBLEVO.Web.Areas.OBLEVO.Controllers;
using Xunit;

namespace OBLEVO.Tests
{
    /// <summary>
    /// Sign-in, users and groups through their controllers.
    /// </summary>
    public class UsuariosTests
    {
        /// <summary>The user that signs in with this name and password, as the login page checks it.</summary>
        private static Usuario Entrar(string userName, string senha)
        {
            // Find returns null when the name is unknown or the password does not match.
            using (var db = new DataContext())
                return new UserManager<Usuario>(new UserStore<Usuario>(db)).Find(userName, senha);
        }

        /// <summary>
        /// Returns null when the controller refused the user, because the lookup by name then finds
        /// nothing.
        /// </summary>
        private static Usuario Novo(Dados dados, string userName, string senha, int? idCliente, params string[] roles)
        {
            var usuario = new Usuario { UserName = userName, Nome = "N", Sobrenome = "S", Email = "e@e.com", IdCliente = idCliente, Senha = senha };
            // Callers read Resultado right after this call to see either a redirect or a view
            // carrying ModelState errors.
            Resultado = new UsuariosController().Create(usuario, roles);
            using (var db = new DataContext())
                return db.Users.FirstOrDefault(u => u.UserName == userName);
        }

        /// <summary>
        /// Each call to Novo overwrites this field, so a read of it refers only to the most recent
        /// creation.
        /// </summary>
        private static ActionResult Resultado;

        [Fact]
        public void UsuarioCriadoEntraComSeusGruposQueAEdicaoTroca()
        {
            var dados = new Dados();
            var usuario = Novo(dados, "cli" + dados.Sufixo, "segredo1", dados.Cliente.IdCliente, "Cliente");

            // A successful create redirects to the Edit action.
            Assert.Equal("Edit", ((RedirectToRouteResult)Resultado).RouteValues["action"]);
            Assert.NotNull(Entrar(usuario.UserName, "segredo1"));
            Assert.Null(Entrar(usuario.UserName, "errada"));

            // Edit is passed the role "Digitador" where the user had "Cliente", and the check
            // below expects exactly that one role afterwards.
            new UsuariosController().Edit(usuario, null, "Digitador");
            using (var db = new DataContext())
                Assert.Equal(new[] { "Digitador" }, new UserManager<Usuario>(new UserStore<Usuario>(db)).GetRoles(usuario.Id));
            // Signing in with the original password still works after the edit.
            Assert.NotNull(Entrar(usuario.UserName, "segredo1"));
        }

        [Fact]
        public void ClienteSemClienteESenhaCurtaSaoRecusados()
        {
            var dados = new Dados();
            // The "Cliente" role with a null IdCliente is refused, and the error is stored under
            // the model-level key "".
            Assert.Null(Novo(dados, "semcliente" + dados.Sufixo, "segredo1", null, "Cliente"));
            Assert.Equal("O Cliente é obrigatório.", ((ViewResult)Resultado).ViewData.ModelState[""].Errors[0].ErrorMessage);

            // A three-character password is refused.
            Assert.Null(Novo(dados, "curta" + dados.Sufixo, "abc", null, "Funcionário"));
            Assert.Equal("A senha deve ter mais de 6 digitos.", ((ViewResult)Resultado).ViewData.ModelState[""].Errors[0].ErrorMessage);

            // A null IdCliente is accepted for "Funcionário".
            Assert.NotNull(Novo(dados, "func" + dados.Sufixo, "segredo1", null, "Funcionário"));
        }

        [Fact]
        public void TrocaDeSenhaExigeASenhaAtual()
        {
            var dados = new Dados();
            var usuario = Novo(dados, "troca" + dados.Sufixo, "segredo1", null, "Funcionário");
            var controller = new UsuariosController();

            // A wrong SenhaAtual returns a view with model-level errors and leaves the old
            // password in place.
            var recusada = (ViewResult)controller.ConfigurarUsuario(new Usuario { Id = usuario.Id, SenhaAtual = "errada", Senha = "novasenha" });
            Assert.NotEmpty(recusada.ViewData.ModelState[""].Errors);
            Assert.Null(Entrar(usuario.UserName, "novasenha"));

            controller.ConfigurarUsuario(new Usuario { Id = usuario.Id, SenhaAtual = "segredo1", Senha = "novasenha" });
            Assert.NotNull(Entrar(usuario.UserName, "novasenha"));
        }

        [Fact]
        public void SoAEquipeCriaEditaEExcluiUsuariosETodosTrocamASenha()
        {
            var controller = new UsuariosController();
            // Each action name is paired with its parameter types so that a single method
            // signature is checked.
            var acoes = new[] { ("Create", new[] { typeof(Usuario), typeof(string[]) }), ("Edit", new[] { typeof(Usuario), typeof(int[]), typeof(string[]) }),
                ("DeleteConfirmed", new[] { typeof(string) }), ("AddUserToRoles", new[] { typeof(string), typeof(IList<string>) }) };
            foreach (var (acao, parametros) in acoes)
            {
                Assert.False(Dados.Autorizado(controller, "Cliente", acao, parametros), acao);
                Assert.False(Dados.Autorizado(controller, "Digitador", acao, parametros), acao);
                // Administrador may use every listed action except AddUserToRoles.
                Assert.Equal(acao != "AddUserToRoles", Dados.Autorizado(controller, "Administrador", acao, parametros));
            }
            // ConfigurarUsuario is also open to the "Cliente" role.
            Assert.True(Dados.Autorizado(controller, "Cliente", "ConfigurarUsuario", typeof(Usuario)));
        }

        [Fact]
        public void GrupoECriadoRenomeadoEExcluido()
        {
            var nome = "Grupo " + new Dados().Sufixo;
            var controller = new GruposController();
            controller.Create(new IdentityRole(nome));
            // The role is looked up by name because Create does not return its Id.
            var grupo = controller.RoleManager.Roles.Single(r => r.Name == nome);

            // The rename keeps the same Id, so FindById on that Id returns the new name.
            new GruposController().Edit(new IdentityRole(nome + " novo") { Id = grupo.Id });
            Assert.Equal(nome + " novo", new GruposController().RoleManager.FindById(grupo.Id).Name);

            new GruposController().DeleteConfirmed(grupo.Id);
            Assert.Null(new GruposController().RoleManager.FindById(grupo.Id));
        }
    }
}
