/*
 * Base for the API controllers: exposes the current user's client ids from the ClientIds extension
 * and rejects a route clientId outside that set with a 404 problem response.
 */
using System.Linq;
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Mvc;
using Caldato.Client.Cartable.App.Infrastructure.Security;

namespace Caldato.Client.Cartable.App.App.Controllers
{
    public class AppControllerBase : Controller
    {
        protected IEnumerable<string> GetUserClientIds() => User.ClientIds();

        protected void VerifyClientId(string clientId)
        {
            var clients = User.ClientIds();
            if (!clients.Contains(clientId))
                throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);
        }
    }
}
