/*
 * MVC controller for the help pages. Each request fetches the Web API's list of action
 * descriptions from the global configuration: the index view gets the whole list, and the detail
 * view gets one entry.
 */
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Mvc;

namespace Exe1.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The controller that will handle requests for the help page.
    /// </summary>
    public class HelpController : Controller
    {
        private IApiExplorer ApiExplorer
        {
            get { return GlobalConfiguration.Configuration.Services.GetApiExplorer(); }
        }

        public ActionResult Index()
        {
            return View(ApiExplorer.ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            // The first description whose friendly id equals apiId is shown, and an id that
            // matches none gives 404.
            ApiDescription description = ApiExplorer.ApiDescriptions.FirstOrDefault(api => api.GetFriendlyId() == apiId);
            if (description == null)
            {
                return HttpNotFound();
            }
            return View(description);
        }
    }
}
