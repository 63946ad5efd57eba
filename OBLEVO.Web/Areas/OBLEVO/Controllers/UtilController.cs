/*
 * Renders the default view for the EmConstrucao action as a placeholder page.
 */
using OBLEVO.Data.Business;
using OBLEVO.Web.Controllers;
using System.Web;
using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO.Controllers
{
    public class UtilController : BaseController
    {
        //
        // GET: /OBLEVO/Util/
        public ActionResult EmConstrucao()
        {
            return View();
        }

    }
}
