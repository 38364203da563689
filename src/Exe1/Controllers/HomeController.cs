/*
 * Renders the Index view with the page title set to "Home Page".
 */
using System.Web.Mvc;

namespace Exe1.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Home Page";

            return View();
        }

        
    }
}
