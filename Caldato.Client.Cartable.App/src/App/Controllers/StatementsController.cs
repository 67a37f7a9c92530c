/*
 * Serves one IBAN's account statement, paged and filterable, to a DevExtreme grid, but only to
 * clients entitled to that IBAN. The IBAN is validated and given its IR prefix, then matched
 * against the client's Accounts and IntermediaryAcc claims from the identity configuration store.
 * If a claim matches, the VwAccStatements view is filtered, projected and passed to the DevExtreme
 * loader.
 */
namespace Caldato.Client.Cartable.App.App.Controllers {
    using Api.Infrastructure;

    using AutoWrapper.Filters;
    using AutoWrapper.Wrappers;

    using DevExtreme.AspNet.Data;

    using IdentityServer4.EntityFramework.DbContexts;
    using IdentityServer4.EntityFramework.Entities;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;

    using System.Linq;
    using System.Threading.Tasks;

    using DataSourceLoadOptions = Infrastructure.DevExtreme.DataSourceLoadOptions;
    using DataSourceLoadOptionsExtensions = Infrastructure.DevExtreme.DataSourceLoadOptionsExtensions;

    [Route("api/v1")]
    public class StatementsController : AppControllerBase
    {
        private readonly Services.Main.Entities.TransactionManagementDbContext _transactionManagementDbContext;
        private readonly Services.Identity.Stores.AppConfigurationDbContext _appConfigurationDbContext;
        private readonly Serilog.ILogger _logger;

        public StatementsController(Services.Main.Entities.TransactionManagementDbContext transactionManagementDbContext,
            Services.Identity.Stores.AppConfigurationDbContext appConfigurationDbContext, Serilog.ILogger logger)
        {
            _transactionManagementDbContext = transactionManagementDbContext;
            _appConfigurationDbContext = appConfigurationDbContext;
            _logger = logger;
        }

        [HttpGet("clients/{clientId}/statements/{iban}")]
        [Authorize(Policy = "canViewReports")]
        [AutoWrapIgnore]
        public async Task<IActionResult> GetAll([FromRoute] string clientId, [FromRoute] string iban, DataSourceLoadOptions loadOptions)
        {
            if (!ModelState.IsValid)
                return BadRequest();
            // Validation runs on the IBAN as received, and the IR prefix is added afterwards so it
            // matches claim values and the Iban column; a route value without IR becomes IR
            // followed by the same characters.
            if (Persian.Plus.Extensions.IranianIbanExtensions.IsValidIranianIbanNumber(iban) == false)
                return BadRequest();
            if (!iban.StartsWith("IR"))
                iban = "IR" + iban;

            // Keying pagination on Id matches the descending Id order below, so pages are cut by
            // key rather than by offset.
            loadOptions.PrimaryKey = new[] { "Id" };
            loadOptions.PaginateViaPrimaryKey = true;

            DataSourceLoadOptionsExtensions.TrimFilter(loadOptions);

            var hasAccess = false;

            Client client = _appConfigurationDbContext.Clients
                .Include(x => x.Claims)
                .FirstOrDefault(x => clientId == x.ClientId);

            // An unknown clientId gives an empty claim list, so access is denied instead of
            // failing on a null client.
            var accessIbans = (client?.Claims ?? new List<ClientClaim>()).Where(x => x.Type == "Accounts" || x.Type == "IntermediaryAcc").Select(x => x.Value).ToList();

            if (accessIbans.Any(x => x == iban))
                hasAccess = true;

            if (!hasAccess)
                throw new ApiProblemDetailsException("Forbidden", StatusCodes.Status403Forbidden);

            var result = _transactionManagementDbContext.VwAccStatements
                .Where(s => s.Iban == iban)
                .OrderByDescending(s => s.Id);

            // The query stays an IQueryable, so the loader applies the grid's filter, sort and
            // paging on top of it. DebitAmount and CreditAmount are exposed as Debit and Credit,
            // and grid filters must use those names.
            var statements = result
                .Select(s => new {
                    s.Id,
                    s.Iban,
                    Debit = s.DebitAmount,
                    Credit = s.CreditAmount,
                    s.TurnoverType,
                    s.Balance,
                    s.VoucherDescription,
                    s.ReferenceNumber,
                    s.VoucherDate,
                    s.VoucherId,
                    s.VoucherBranchCode,
                    s.VoucherBranchName
                });
            // AutoWrapIgnore leaves this JsonResult unwrapped, so the caller receives the loader's
            // own result shape.
            return new JsonResult(await DataSourceLoader.LoadAsync(statements, loadOptions));
        }
    }
}
