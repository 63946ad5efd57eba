using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    /// <summary>
    /// Base of every controller of the OBLEVO area.
    /// </summary>
    public class BaseController : Controller
    {
    }
}
