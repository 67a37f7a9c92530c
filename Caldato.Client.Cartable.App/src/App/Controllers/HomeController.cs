/*
 * Serves the access-denied page as a fixed plain-text message, open to anonymous users and left
 * unwrapped by AutoWrapper.
 */
using AutoWrapper.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Caldato.Client.Cartable.App.App.Controllers
{
    public class HomeController : Controller
    {
        [AllowAnonymous]
        [AutoWrapIgnore]
        public async Task<IActionResult> AccessDenied()
        {
            return Content("عدم دسترسی");
        }
    }
}
