/*
 * Fills the view bag with fixed display strings and the name of the running assembly, then renders
 * the default view.
 */
using System;
using System.Reflection;
using System.Web.Mvc;

namespace WelveRio.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Quick Query Web App";
            ViewBag.AppOwner = "Contoso Software Inc.";
            ViewBag.AppLogo = "Quick Query";
            ViewBag.AppLogoMini = "PELRIMEX";
            // Reads the name of the assembly that holds this controller.
            ViewBag.DllName = Assembly.GetExecutingAssembly().GetName().Name;
            return View();
        }
    }
}
