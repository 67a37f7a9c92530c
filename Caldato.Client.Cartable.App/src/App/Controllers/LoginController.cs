/*
 * Handles sign-out, the redirect to an external change-password page, and issuing access tokens
 * for a client. GetToken checks the client id against the user and loads that client's stored
 * ClientSecret property from the configuration database. It then exchanges the secret at the auth
 * server for a client-credentials token, which is returned as-is.
 */
using AutoWrapper.Filters;
using IdentityModel.Client;
using IdentityServer4.EntityFramework.Entities;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Caldato.Client.Cartable.App.App.Services.AccountInfo;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;

namespace Caldato.Client.Cartable.App.App.Controllers
{
    [Route("api/v1")]
    [AutoWrapIgnore]

    public class LoginController : AppControllerBase
    {
        private readonly IConfiguration _configuration;
        private readonly AppConfigurationDbContext _appConfigurationDbContext;
        private readonly AuthServerConnect _authServerConnect;

        public LoginController(IConfiguration configuration, AppConfigurationDbContext appConfigurationDbContext, AuthServerConnect authServerConnect)
        {
            _configuration = configuration;
            _appConfigurationDbContext = appConfigurationDbContext;
            _authServerConnect = authServerConnect;
        }

        /// <summary>
        /// The leading slash makes this route ignore the api/v1 prefix. Sign-out runs against both
        /// the Oidc and CookieDefault schemes, then returns to the app root.
        /// </summary>
        [HttpGet("/logout")]
        [AutoWrapIgnore]
        public IActionResult Logout()
        {
            var redirectUrl = Url.Content("~/");
            return SignOut(new AuthenticationProperties { RedirectUri = redirectUrl },
                "Oidc", "CookieDefault");
        }

        [HttpGet("/change-password")]
        [AutoWrapIgnore]
        public IActionResult ChangePassword()
        {
            // Read from configuration on each call; Redirect throws if the setting is missing or
            // empty.
            var url = _configuration["App:Authentication:ChangePasswordUrl"];
            return Redirect(url);
        }

        [HttpGet("clients/{clientId}/token")]
        [AutoWrapIgnore]
        public async Task<IActionResult> GetToken([FromRoute] string clientId)
        {
            VerifyClientId(clientId);
            
            // First throws if no client row matches, and likewise below if the client has no
            // ClientSecret property.
            var client = _appConfigurationDbContext.Clients
                .Include(x => x.Properties)
                .First(x => x.ClientId == clientId);
            
            var secret = client.Properties.First(x => x.Key == "ClientSecret").Value;

            var token = await _authServerConnect.RequestClientCredentialsTokenAsync(clientId, secret);
            
            return Ok(token);
        }
    }
}
