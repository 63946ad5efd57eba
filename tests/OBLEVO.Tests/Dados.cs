using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using OBLEVO.Data.DataContext;
using OBLEVO.Data.Business;
using OBLEVO.Entities.Models;
using OBLEVO.Web.Areas.OBLEVO.Controllers;

namespace OBLEVO.Tests
{
    /// <summary>
    /// Builds records in the test database through the program's business classes, each with a
    /// name of its own so tests don't see each other's rows.
    /// </summary>
    public class Dados
    {
        public readonly string Sufixo = Guid.NewGuid().ToString("N").Substring(0, 8);
        public Mantenedora Mantenedora;
        public Galpao Galpao;
        public Cliente Cliente;
        public Setor Setor;
        public ClienteTipoDocumento ClienteTipoDocumento;
        public Descritor Nome;
        public Descritor Assunto;

        /// <summary>
        /// A maintainer with a warehouse and a structure, a client with a department and a
        /// document type whose descriptors are Nome (required) and Assunto.
        /// </summary>
        public Dados()
        {
            Mantenedora = new Mantenedora { NomeMantenedora = "Mantenedora " + Sufixo, RazaoSocial = "Razao " + Sufixo, CNPJ = "00000000000100", TelefoneEmpresarial = "1133334444" };
            new MantenedoraBusiness().Salvar(Mantenedora);
            Galpao = new Galpao { NomeGalpao = "Galpao " + Sufixo };
            new GalpaoBusiness().Salvar(Galpao);
            new GalpaoMantenedoraBusiness().Salvar(new GalpaoMantenedora { IdGalpao = Galpao.IdGalpao, IdMantenedora = Mantenedora.IdMantenedora });
            new EstruturaFisicaBusiness().Salvar(new EstruturaFisica { NomeEstrutura = "Estante " + Sufixo, IdGalpao = Galpao.IdGalpao, QuantidadeMaximaCaixas = "10",
                TipoEstrutura = EstruturaFisica.TiposEstrutura.Estante, NotaEstrutura = EstruturaFisica.NotasEstrutura.Um });
            Cliente = new Cliente { NomeCliente = "Cliente " + Sufixo, EmailCliente = "cliente@teste.com", IdMantenedora = Mantenedora.IdMantenedora,
                RazaoSocial = "Razao " + Sufixo, CNPJ = "00000000000200", TelefoneEmpresarial = "1133334444" };
            new ClienteBusiness().Salvar(Cliente);
            Setor = new Setor { NomeSetor = "Setor " + Sufixo, IdCliente = Cliente.IdCliente };
            new SetorBusiness().Salvar(Setor);
            var tipo = new TipoDocumento { NomeTipoDocumento = "Tipo " + Sufixo };
            new TipoDocumentoBusiness().Salvar(tipo);
            ClienteTipoDocumento = new ClienteTipoDocumento { IdTipoDocumento = tipo.IdTipoDocumento, IdSetor = Setor.IdSetor, PrazoCorrente = 1, PrazoIntermediario = 1,
                DestinacaoFinal = ClienteTipoDocumento.DestinacoesFinais.Eliminar };
            new ClienteTipoDocumentoBusiness().Salvar(ClienteTipoDocumento);
            Nome = NovoDescritor("Nome", 1, true);
            Assunto = NovoDescritor("Assunto", 2, false);
        }

        private Descritor NovoDescritor(string nome, int ordem, bool requerido)
        {
            var descritor = new Descritor { NomeDescritor = nome + " " + Sufixo, TipoDadoDescritor = Descritor.TiposDados.Texto, TamanhoMaximo = 100 };
            new DescritorBusiness().Salvar(descritor);
            new ClienteTipoDocumentoDescritorBusiness().Salvar(new ClienteTipoDocumentoDescritor
            {
                IdClienteTipoDocumento = ClienteTipoDocumento.IdClienteTipoDocumento,
                IdDescritor = descritor.IdDescritor,
                Ordem = ordem,
                Requerido = requerido
            });
            return descritor;
        }

        /// <summary>
        /// A user of the client with the given role, who may see the client's department (ticked
        /// on Usuarios/Edit); the password is "senha123".
        /// </summary>
        public Usuario NovoUsuario(string role)
        {
            using (var db = new DataContext())
            using (var userManager = new UserManager<Usuario>(new UserStore<Usuario>(db)))
            {
                var usuario = new Usuario { UserName = role + Sufixo, Nome = role, Sobrenome = Sufixo, Email = "u@teste.com", IdCliente = Cliente.IdCliente };
                userManager.Create(usuario, "senha123");
                userManager.AddToRole(usuario.Id, role);
                new UsuariosController().Edit(db.Users.AsNoTracking().Single(u => u.Id == usuario.Id), new[] { Setor.IdSetor }, role);
                return usuario;
            }
        }

        /// <summary>
        /// The controller as a request of this signed-in user, with this role, reaches it.
        /// </summary>
        public static T Como<T>(T controller, Usuario usuario, string role) where T : Controller
        {
            var identidade = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, usuario.Id), new Claim(ClaimTypes.Name, usuario.UserName),
                new Claim(ClaimTypes.Role, role) }, "Forms");
            var http = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(null)) { User = new ClaimsPrincipal(identidade) });
            controller.ControllerContext = new ControllerContext(http, new RouteData(), controller);
            return controller;
        }

        /// <summary>
        /// Whether the authorization filters that MVC runs before this action (the method of this
        /// name that takes these parameter types) let a user with this role in.
        /// </summary>
        public static bool Autorizado(Controller controller, string role, string acao, params Type[] parametros)
        {
            var metodo = controller.GetType().GetMethod(acao, parametros);
            var descritor = new ReflectedActionDescriptor(metodo, acao, new ReflectedControllerDescriptor(controller.GetType()));
            var contexto = new AuthorizationContext(Como(controller, new Usuario { Id = "x", UserName = "x" }, role).ControllerContext, descritor);
            foreach (var filtro in FilterProviders.Providers.GetFilters(contexto, descritor).Select(f => f.Instance).OfType<AuthorizeAttribute>())
                filtro.OnAuthorization(contexto);
            return contexto.Result == null && metodo.GetCustomAttribute<NonActionAttribute>() == null;
        }

        /// <summary>
        /// A new box with one lot, made as the fast-entry screen makes them; returns the lot's id.
        /// </summary>
        public int NovoLote()
        {
            var documentoBusiness = new DocumentoBusiness();
            var caixa = documentoBusiness.CriarNovaCaixaCliente(Cliente.IdCliente);
            var comLote = documentoBusiness.CriarNovoLoteCliente(Cliente.IdCliente, Convert.ToInt32(caixa.NumeroCaixa));
            return comLote.ListaLotes[comLote.ListaLotes.Count - 1].idLote;
        }

        /// <summary>
        /// A document in the lot with these descriptor values, through the fast-entry insert.
        /// </summary>
        public int NovoDocumento(int idLote, string nome, string assunto, string codigoDeBarras = null, DateTime? data = null)
        {
            var valores = new Dictionary<string, string>
            {
                [Nome.IdDescritor.ToString()] = nome,
                [Assunto.IdDescritor.ToString()] = assunto
            };
            if (codigoDeBarras != null)
                valores["99999"] = codigoDeBarras;
            return new DocumentoBusiness().InserirDocumento(0, idLote, Cliente.IdCliente, Setor.IdSetor,
                data ?? DateTime.Today, ClienteTipoDocumento.IdClienteTipoDocumento, valores);
        }
    }
}
