/*
 * Exposes an ASP.NET Core API under api/v1 that manages the users linked to an IdentityServer
 * client and some of that client's own settings. Membership lives in identity user claims: a
 * "clientId" claim ties a user to a client, and "scope" claims grant permissions. List endpoints
 * filter users by those claims inside the database query, while single-user endpoints load the
 * user through UserManager and check its claims. Client-scoped actions call the inherited
 * VerifyClientId first, and actions on one user also call VerifyUserBelongToCurrentClient. Client
 * accounts, names and secrets are read from the configuration store's Clients table together with
 * its Claims or ClientSecrets.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;
using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using Caldato.Client.Cartable.App.App.Services.Main.Dto;
using AutoWrapper.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.IdentityModel.Tokens;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Options;
using IdentityServer4.EntityFramework.Entities;
using IdentityServer4.Models;
using System.Security.Claims;
using Newtonsoft.Json;
using Caldato.Client.Cartable.App.App.Services.AccountInfo;
using Caldato.Client.Cartable.App.App.Services.Identity;
using Serilog;
using Secret = IdentityServer4.EntityFramework.Entities.Secret;
using Caldato.Client.Cartable.App.Infrastructure.DevExtreme;
using DevExtreme.AspNet.Data;

namespace Caldato.Client.Cartable.App.App.Controllers;

/// <summary>
/// Every action route below is relative to this api/v1 prefix, so a full path looks like
/// api/v1/clients/{clientId}/users.
/// </summary>
[Route("api/v1")]
public class UserController : AppControllerBase
{

    /// <summary>
    /// Identity store queried directly with LINQ by the list endpoints, so filtering and paging run
    /// in the database instead of through UserManager.
    /// </summary>
    private readonly AppIdentityDbContext _appIdentityDbContext;
    /// <summary>
    /// Used for single-user lookups, claim changes, status updates and password resets.
    /// </summary>
    private readonly UserManager<AppUser> _userManager;
    /// <summary>
    /// Issues the antiforgery token pair returned by GetUserInfo.
    /// </summary>
    private readonly IAntiforgery _antiforgery;
    /// <summary>
    /// Configuration store used for a client's account claims and secrets.
    /// </summary>
    private readonly AppConfigurationDbContext _appConfigurationDbContext;
    /// <summary>
    /// A second injected configuration context, used only by GetUserInfo to read client names.
    /// </summary>
    private readonly AppConfigurationDbContext _configurationDbContext;
    private readonly ILogger _logger;
    private readonly IAccountInfoService _accountInfoService;



    public UserController(AppIdentityDbContext appIdentityDbContext ,UserManager<AppUser> userManager ,IAntiforgery antiforgery ,AppConfigurationDbContext appConfigurationDbContext ,AppConfigurationDbContext configurationDbContext ,ILogger logger ,IAccountInfoService accountInfoService)
    {
        _appIdentityDbContext = appIdentityDbContext;
        _userManager = userManager;
        _antiforgery = antiforgery;
        _appConfigurationDbContext = appConfigurationDbContext;
        _configurationDbContext = configurationDbContext;
        _logger = logger;
        _accountInfoService = accountInfoService;
    }

    /// <summary>
    /// AutoWrapIgnore keeps AutoWrapper from enveloping the result, so the caller gets the
    /// DevExtreme load result as plain JSON.
    /// </summary>
    [HttpGet("clients/{clientId}/users")]
    [AutoWrapIgnore]
    [Authorize(Policy = "canManageUsers")]
    public async Task<IActionResult> GetAll([FromRoute]string clientId , DataSourceLoadOptions loadOptions)
    {
        VerifyClientId(clientId);
        // Binding problems with loadOptions end the request with a bare 400 before any query runs.
        if (!ModelState.IsValid) return BadRequest();
        try
        {
            // Paging by primary key requires Id to be in the projection below; removing Id from
            // the anonymous type would break the load.
            loadOptions.PrimaryKey = new[] { nameof(AppUser.Id) };
            loadOptions.PaginateViaPrimaryKey = true;
            // The Where and Select stay an IQueryable, so DataSourceLoader adds the grid's filter,
            // sort and page to the same SQL query.
            var res = await DataSourceLoader.LoadAsync(_appIdentityDbContext.Users
                .Where(o =>
                    o.Claims.Any(x => x.ClaimType == "clientId" && x.ClaimValue == clientId))
                .Select(o => new
                {
                    o.Id , o.FirstName , o.LastName , FullName = o.FirstName + " " + o.LastName , o.Email , o.Status , o.MobileNumber, o.NationalCode, o.UserName
                }), loadOptions);
            // Returned as JsonResult, not ApiResponse, because wrapping is turned off for this
            // action.
            return new JsonResult(res);
        }
        catch (ArgumentException e)
        {
            // ArgumentException from the load becomes a bare 400, and anything else a bare 500;
            // both are logged and neither carries a body.
            _logger.Error(e, "Bad argument exceptoin");
            return BadRequest();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Unhandled Exception");
            return StatusCode(StatusCodes.Status500InternalServerError);
        }
    }

    [HttpGet("clients/{clientId}/users/approvers")]
    [AutoWrapIgnore]
    [Authorize(Policy = "canManageUsers")]
    public async Task<IActionResult> GetApprovers([FromRoute]string clientId , DataSourceLoadOptions loadOptions)
    {
        VerifyClientId(clientId);
        if (!ModelState.IsValid) return BadRequest();
        try
        {
            loadOptions.PrimaryKey = new[] { nameof(AppUser.Id) };
            loadOptions.PaginateViaPrimaryKey = true;
            // A user is listed only when both claims are present: the route client's clientId and
            // the payment-orders.confirm scope.
            var res = await DataSourceLoader.LoadAsync(_appIdentityDbContext.Users
                .Where(o =>
                    o.Claims.Any(x => x.ClaimType == "clientId" && x.ClaimValue == clientId) && o.Claims.Any(x => x.ClaimType == "scope" && x.ClaimValue == "payment-orders.confirm"))
                .Select(o => new
                {
                    o.Id , o.FirstName , o.LastName , FullName = o.FirstName + " " + o.LastName , o.Email , o.Status , o.MobileNumber, o.NationalCode, o.UserName
                }), loadOptions);
            return new JsonResult(res);
        }
        catch (ArgumentException e)
        {
            _logger.Error(e, "Bad argument exceptoin");
            return BadRequest();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Unhandled Exception");
            return StatusCode(StatusCodes.Status500InternalServerError);
        }
    }

    [HttpGet("clients/{clientId}/users/{id}")]
    [Authorize(Policy = "canManageUsers")]
    public async Task<ApiResponse> GetUser([FromRoute]string clientId , [FromRoute(Name = "id")]string id)
    {
        VerifyClientId(clientId);
        try
        {
            // An unknown id gives a 404 with "UserNotFound".
            var appUser = await _userManager.FindByIdAsync(id);
            if (appUser == null) throw new ApiProblemDetailsException("UserNotFound" , StatusCodes.Status404NotFound);
            // Checks membership in any of the caller's clients; the next check narrows this to the
            // route's client, so a user of another client the caller also has access to still gets
            // a 404 here.
            await VerifyUserBelongToCurrentClient(appUser);
            var claims = await _userManager.GetClaimsAsync(appUser);
            if (!claims.Any(x => x.Type == "clientId" && x.Value == clientId)) throw new ApiProblemDetailsException("UserNotFound" , StatusCodes.Status404NotFound);
            var userDto = new UserDto() { Id = id , FirstName = appUser.FirstName , LastName = appUser.LastName , Email = appUser.Email , NationalCode = appUser.NationalCode , MobileNumber = appUser.MobileNumber};
            // Each permission flag is true exactly when the matching scope claim exists, and these
            // scope names must stay in step with Save and SetOrRemoveScope.
            userDto.CanViewReports = claims.FirstOrDefault(x => x.Type == "scope" && x.Value == "reports.view") != null;
            userDto.CanConfirmPaymentOrder = claims.FirstOrDefault(x => x.Type == "scope" && x.Value == "payment-orders.confirm") != null;
            userDto.CanAddOrEditPaymentOrder = claims.FirstOrDefault(x => x.Type == "scope" && x.Value == "payment-orders.write") != null;
            return new ApiResponse(userDto);
        }
        catch (ArgumentException e)
        {
            _logger.Error(e, "Bad argument exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status400BadRequest ,
                Title = "Bad request" ,
                Detail = "خطا: درخواست نامعتبر"
            });
        }
        catch (Exception e) when (e is not ApiProblemDetailsException)
        {
            // The when filter above lets the 404 exceptions thrown in the try pass through
            // unchanged; only other exceptions are logged and turned into a 500.
            _logger.Error(e, "Unhandled Exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status500InternalServerError ,
                Title = "RuntimeException" ,
                Detail = "خطا در پردازش درخواست.لطفا با مدیر سیستم تماس بگیرید."
            });
        }
    }

    private async Task VerifyUserBelongToCurrentClient(AppUser appUser)
    {
        // Reads the user's claims from the store, so callers that need the claims, such as
        // GetUser, load them a second time.
        var claims = await _userManager.GetClaimsAsync(appUser);
        var clientIds = GetUserClientIds();
        // Passes when any clientId claim of the user matches any client id of the caller. Example:
        // user claims {A}, caller has {A, B} → passes; caller has {B} → 404 "NotFound".
        if (!claims.Any(x => x.Type == "clientId" && clientIds.Contains(x.Value))) throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);
    }

    [HttpGet("clients/{clientId}/users/source-ibans")]
    public async Task<ApiResponse> GetSourceIbans([FromRoute]string clientId)
    {
        VerifyClientId(clientId);
        try
        {
            // First throws when no client has this id; that lands in the generic catch and returns
            // a 500, not a 404.
            var client =
                _appConfigurationDbContext.Clients
                    .Include(x => x.Claims)
                    .First(x => x.ClientId == clientId);
            // Each "Accounts" claim value is one entry; a client with none yields an empty list.
            var accounts = client.Claims.Where(x => x.Type == "Accounts").Select(x => x.Value).ToList();
            return new ApiResponse(accounts);
        }
        catch (ArgumentException e)
        {
            _logger.Error(e, "Bad argument exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status400BadRequest ,
                Title = "Bad request" ,
                Detail = "خطا: درخواست نامعتبر"
            });
        }
        catch (Exception e)
        {
            _logger.Error(e, "Unhandled Exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status500InternalServerError ,
                Title = "RuntimeException" ,
                Detail = "خطا در پردازش درخواست.لطفا با مدیر سیستم تماس بگیرید."
            });
        }
    }
    

    [HttpGet("clients/{clientId}/users/deposits")]
    public async Task<ApiResponse> GetDepositsSummary([FromRoute]string clientId)
    {
        VerifyClientId(clientId);
        var res = new List<DepositSummaryDto>();
        try
        {
            var client =
                _appConfigurationDbContext.Clients
                    .Include(x => x.Claims)
                    .First(x => x.ClientId == clientId);
            // Both "Accounts" and "IntermediaryAcc" claim values are included, in the order the
            // claims were loaded.
            var accounts = client.Claims.Where(x => x.Type == "Accounts" || x.Type == "IntermediaryAcc").Select(x => x.Value).ToList();
            // One service call per IBAN, awaited one after another; any failure aborts the whole
            // response instead of skipping that account.
            foreach (var iban in accounts)
            {
                var depositSummaryDto = new DepositSummaryDto(){Iban = iban};
                var accountInfo = await _accountInfoService.GetAccountInfoByIban(iban);
                depositSummaryDto.DepositNumber = accountInfo.DepositNumber;
                depositSummaryDto.DepositTitle = accountInfo.DepositTitle;
                res.Add(depositSummaryDto);
            }

            return new ApiResponse(res);
        }
        catch (ArgumentException e)
        {
            _logger.Error(e, "Bad argument exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status400BadRequest ,
                Title = "Bad request" ,
                Detail = "خطا: درخواست نامعتبر"
            });
        }
        catch (Exception e)
        {
            _logger.Error(e, "Unhandled Exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status500InternalServerError ,
                Title = "RuntimeException" ,
                Detail = "خطا در پردازش درخواست.لطفا با مدیر سیستم تماس بگیرید."
            });
        }
    }

    [HttpPost("clients/{clientId}/users")]
    [Authorize(Policy = "canManageUsers")]
    public async Task<ApiResponse> Save([FromRoute]string clientId , [FromBody]UserDto req)
    {
        VerifyClientId(clientId);
        // Invalid bodies are rejected with 422 and the model state before anything is read or
        // written.
        if (!ModelState.IsValid) throw new ApiProblemDetailsException(ModelState, StatusCodes.Status422UnprocessableEntity);
        try
        {
            // This id is used only when a new user is created. It is generated before the lookup;
            // the response returns the saved user's id.
            var id = Guid.NewGuid().ToString();
            // Upsert keyed on req.Id: no matching user means create, otherwise update.
            var appUser = await _userManager.FindByIdAsync(req.Id);
            if (appUser == null)
            {
                // The user name comes from the national code. The user is created with no
                // password, and ResetUserPassword is what later gives it one.
                appUser = new AppUser()
                {
                    Id = id ,
                    NationalCode = req.NationalCode ,
                    NormalizedUserName = req.NationalCode.ToUpper() ,
                    UserName = req.NationalCode ,
                    FirstName = req.FirstName ,
                    LastName = req.LastName ,
                    MobileNumber = req.MobileNumber ,
                    Email = req.Email
                };
                // CreateAsync runs the identity validators, for example duplicate user names, and
                // reports failures in the IdentityResult instead of throwing.
                var identityResult = await _userManager.CreateAsync(appUser);
                if (!identityResult.Succeeded)
                {
                    // Validation failures are returned as a 422 response carrying the identity
                    // errors, not thrown, so claims are left untouched.
                    return new ApiResponse(new
                    {
                        Errors = identityResult.Errors
                    } , statusCode: StatusCodes.Status422UnprocessableEntity);
                }
            }
            else
            {
                // An existing user may be edited only when it already belongs to one of the
                // caller's clients; otherwise this throws 404.
                await VerifyUserBelongToCurrentClient(appUser);
                appUser.FirstName = req.FirstName;
                appUser.LastName = req.LastName;
                appUser.MobileNumber = req.MobileNumber;
                // Only NationalCode changes here; UserName and NormalizedUserName keep the value
                // set at creation.
                appUser.NationalCode = req.NationalCode;
                appUser.Email = req.Email;
                var identityResult = await _userManager.UpdateAsync(appUser);
                if (!identityResult.Succeeded)
                {
                    return new ApiResponse(new
                    {
                        Errors = identityResult.Errors
                    } , statusCode: StatusCodes.Status422UnprocessableEntity);
                }
            }

            // This snapshot is taken before the claim changes below and is passed to
            // SetOrRemoveScope, which only looks at scope claims, so the clientId swap does not
            // affect it.
            var claims = await _userManager.GetClaimsAsync(appUser);
            // Only the first clientId claim is replaced, which moves a single-client user to the
            // route's client. Example: claims {clientId A} saved under B end as {clientId B}; a
            // user with clientId A and C keeps one of them plus B.
            var clientIdClaim = claims.FirstOrDefault(x => x.Type == "clientId");
            if (clientIdClaim != null) await _userManager.RemoveClaimAsync(appUser, clientIdClaim);
            await _userManager.AddClaimAsync(appUser , new Claim("clientId" , clientId));
            // Each flag is synchronized with its scope claim independently, so a false flag
            // removes a permission the user had before.
            await SetOrRemoveScope(req.CanViewReports, "reports.view", appUser, claims);
            await SetOrRemoveScope(req.CanConfirmPaymentOrder, "payment-orders.confirm", appUser , claims);
            await SetOrRemoveScope(req.CanAddOrEditPaymentOrder, "payment-orders.write", appUser , claims);
            // Returns the generated id for a new user or the existing id for an update.
            return new ApiResponse(new
            {
                Id = appUser.Id
            });
        }
        catch (ArgumentException e)
        {
            _logger.Error(e, "Bad argument exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status400BadRequest ,
                Title = "Bad request" ,
                Detail = "خطا: درخواست نامعتبر"
            });
        }
        catch (Exception e) when (e is not ApiProblemDetailsException)
        {
            // As in GetUser, the filter keeps the thrown 404 from VerifyUserBelongToCurrentClient
            // from being turned into a 500.
            _logger.Error(e, "Unhandled Exception");
            throw new ApiProblemDetailsException(new ProblemDetails()
            {
                Status = StatusCodes.Status500InternalServerError ,
                Title = "RuntimeException" ,
                Detail = "خطا در پردازش درخواست.لطفا با مدیر سیستم تماس بگیرید."
            });
        }
    }

    /// <summary>
    /// Makes a scope claim's presence match mustSet, and it is idempotent: true with the claim
    /// present, or false with it absent, makes no store call. It checks the snapshot passed in, not
    /// the store, so it relies on that list being current for scope claims.
    /// </summary>
    private async Task SetOrRemoveScope(bool mustSet, string scopeName , AppUser appUser , IList<Claim> claims)
    {
        if (mustSet)
        {
            var scopeClaim = claims.FirstOrDefault(x => x.Type == "scope" && x.Value == scopeName);
            if (scopeClaim == null)
            {
                await _userManager.AddClaimAsync(appUser , new Claim("scope" , scopeName));
            }
        }
        else
        {
            var scopeClaim = claims.FirstOrDefault(x => x.Type == "scope" && x.Value == scopeName);
            if (scopeClaim != null)
            {
                await _userManager.RemoveClaimAsync(appUser , scopeClaim);
            }
        }
    }

    [HttpGet("users/current")]
    [IgnoreAntiforgeryToken()]
    public async Task<IActionResult> GetUserInfo()
    {
        try
        {
            // Resolves the stored user from the request principal; the name is built from the
            // stored first and last name.
            var currentUser = await _userManager.GetUserAsync(User);
            var userName = currentUser.FirstName + " " + currentUser.LastName;
            var clientIds = GetUserClientIds();
            // Maps each client id of the caller to its display name; ids with no matching client
            // row are dropped.
            var clients = _configurationDbContext.Clients.Where(x => clientIds.Contains(x.ClientId)).Select(x => new KeyValue<string, string>(x.ClientId , x.ClientName)).ToList();
            // Scopes come from the request principal's claims, not from the user store that Save
            // updates.
            var currentScopes = User.Claims.Where(x => x.Type == "scope").Select(x => x.Value).ToList();
            // GetAndStoreTokens writes the cookie half of the token pair to the response; the
            // request token returned here is the half the client sends back.
            var csrfTokenSet = _antiforgery.GetAndStoreTokens(HttpContext);
            return Ok(new CurrentUserInfo<string, string, List<string>, List<KeyValue<string, string>>>(userName , csrfTokenSet.RequestToken, currentScopes, clients));
        }
        catch (ArgumentException e)
        {
            _logger.Error(e, "Bad argument exceptoin");
            return BadRequest();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Unhandled Exception");
            return StatusCode(StatusCodes.Status500InternalServerError);
        }
    }

    [HttpGet("clients/{clientId}/users/{id}/status")]
    [Authorize(Policy = "canManageUsers")]
    public async Task<ApiResponse> GetUserStatus([FromRoute]string clientId , [FromRoute(Name = "id")]string id)
    {
        VerifyClientId(clientId);
        // Unlike GetUser, there is no try/catch, so unexpected exceptions reach the pipeline as
        // they are.
        var user = await _userManager.FindByIdAsync(id);
        if (user == null) throw new ApiProblemDetailsException("UserNotFound", StatusCodes.Status404NotFound);
        await VerifyUserBelongToCurrentClient(user);
        return new ApiResponse(new
        {
            IsEnabled = user.LogonEnabled
        });
    }

    [HttpPut("clients/{clientId}/users/{id}/status")]
    [Authorize(Policy = "canManageUsers")]
    public async Task<ApiResponse> SetUserStatus([FromRoute]string clientId , [FromRoute(Name = "id")]string id , [FromBody]UserStatusDto status)
    {
        VerifyClientId(clientId);
        var user = await _userManager.FindByIdAsync(id);
        if (user == null) throw new ApiProblemDetailsException("UserNotFound" , StatusCodes.Status404NotFound);
        await VerifyUserBelongToCurrentClient(user);
        // Sets the flag from the request body; the response is an empty object.
        user.LogonEnabled = status.IsEnabled;
        await _userManager.UpdateAsync(user);
        return new ApiResponse(new
        {
            
        });
    }

    [HttpPut("clients/{clientId}/secret/new")]
    [Authorize(Policy = "canManageUsers")]
    public async Task<ApiResponse> UpdateClientSecret([FromRoute]string clientId , [FromBody]UpdateClientSecretRequestDto requestDto)
    {
        VerifyClientId(clientId);
        var newSecret = Guid.NewGuid();
        // A missing client makes First throw, and with no catch here the exception propagates.
        var client = _appConfigurationDbContext.Clients.Include(x => x.ClientSecrets).First(x => x.ClientId == clientId);
        // Only the first secret of the client is checked and replaced; any others are left as they
        // are.
        var currentSecret = client.ClientSecrets[0].Value;
        // Stored secrets are hashes, so the supplied secret is hashed with IdentityServer's Sha256
        // extension before comparing; a null CurrentClientSecret yields null and fails the
        // comparison with a 422.
        if (currentSecret != requestDto.CurrentClientSecret?.Sha256()) throw new ApiProblemDetailsException(new ProblemDetails()
        {
            Status = StatusCodes.Status422UnprocessableEntity ,
            Title = "InvalidClientSecret" ,
            Detail = "Client Secret فعلی صحیح نمی باشد"
        });
        // The new secret is a Guid string, stored only as its hash and returned in plain text just
        // this once.
        client.ClientSecrets[0].Value = newSecret.ToString().Sha256();
        await _appConfigurationDbContext.SaveChangesAsync();
        return new ApiResponse(new
        {
            Secret = newSecret
        });
    }

    [HttpPut("clients/{clientId}/users/{userId}/password/new")]
    [Authorize(Policy = "canManageUsers")]
    public async Task<ApiResponse> ResetUserPassword([FromRoute]string clientId , [FromRoute]string userId)
    {
        VerifyClientId(clientId);
        var user = await _userManager.FindByIdAsync(userId);
        if (user == null) throw new ApiProblemDetailsException("UserNotFound", StatusCodes.Status404NotFound);
        await VerifyUserBelongToCurrentClient(user);
        // AddPasswordAsync fails for a user that already has a password, so any existing one is
        // removed first.
        if (await _userManager.HasPasswordAsync(user))
        {
            var removePasswordIdentityResult = await _userManager.RemovePasswordAsync(user);
            // Only the first error description is reported, as the problem title.
            if (!removePasswordIdentityResult.Succeeded) throw new ApiProblemDetailsException(new ProblemDetails(){Status = StatusCodes.Status422UnprocessableEntity , Title = removePasswordIdentityResult.Errors.FirstOrDefault()?.Description });
        }
        var newPassword = RandomPassword.Generate(10);
        // The new password goes through the configured password validators; if it fails, the old
        // password is already gone and the user is left without one.
        var identityResult = await _userManager.AddPasswordAsync(user , newPassword);
        if (!identityResult.Succeeded) throw new ApiProblemDetailsException(new ProblemDetails(){Status = StatusCodes.Status422UnprocessableEntity , Title = identityResult.Errors.FirstOrDefault()?.Description });
        // The plain password is returned only in this response.
        return new ApiResponse(new
        {
            NewPassword = newPassword
        });
    }
}
