using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using OBLEVO.Data.Business;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Base of every controller of the OBLEVO area.
    /// </summary>
    public class BaseController : Controller
    {
        /// <summary>
        /// Whether the signed-in user is a Cliente user and the service order is not one of the
        /// user's client: such a user acts only on the orders of its own client.
        /// </summary>
        protected bool OrdemServicoDeOutroCliente(int idOrdemServico)
        {
            if (!User.IsInRole("Cliente"))
                return false;
            var ordemServico = new OrdemServicoBusiness().ObterUm(idOrdemServico);
            return ordemServico == null || ordemServico.IdCliente != new UsuarioBusiness().GetSingle(User.Identity.GetUserId()).IdCliente;
        }
    }
}
