/*
 * Serves the editor picker page: a GET to a fixed route that returns a shared view with a new,
 * empty view model.
 */
using Cymevex.ContentPlatform.Plugins.Optimizely.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Controllers;

public class CymevexPluginController : Controller
{
    /// <summary>
    /// Only users in one of the listed roles can open the page.
    /// </summary>
    [Authorize(Roles = "CymevexUsers,WebEditors,WebAdmins,CmsAdmins,CmsEditors")]
    [HttpGet("/plugin/cymevex/index")]
    public IActionResult Index()
    {
        var model = new CymevexPluginViewModel();

        // Return new model
        return View("/Views/Shared/DisplayTemplates/CymevexPlugin.cshtml", model);
    }
}
