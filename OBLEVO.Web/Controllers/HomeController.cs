using System.Web.Mvc;
using OBLEVO.Web.Areas.OBLEVO.Controllers;

namespace OBLEVO.Web.Controllers
{
    /// <summary>
    /// Start page, reached at / and at /OBLEVO/Home.
    /// </summary>
    [Authorize]
    public class HomeController : BaseController
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
