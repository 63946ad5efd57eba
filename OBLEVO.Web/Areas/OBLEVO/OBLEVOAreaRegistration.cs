using System.Web.Mvc;

namespace OBLEVO.Web.Areas.OBLEVO
{
    public class OBLEVOAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get { return "OBLEVO"; }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "OBLEVO_default",
                "OBLEVO/{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional },
                new[] { "OBLEVO.Web.Areas.OBLEVO.Controllers", "OBLEVO.Web.Areas.OBLEVO", "OBLEVO.Web.Controllers" });
        }
    }
}
