/*
 * Serves read-only GET endpoints under api/v1 that let a caller inspect one client's payment
 * transactions. They cover a check for whether an order has transactions, paged lists of all,
 * succeeded, reversed, failed and in-progress transactions, the event history of one transaction,
 * and its PDF receipt. Every action first calls the base-class VerifyClientId, then queries the
 * injected database context. The list actions share one TransactionDto projection, narrow it by
 * status code and a default seven-day window, and pass it to
 * DataLoaderHelper.FetchAndPopulateTransactionList together with the memory cache and logger.
 */
using AutoWrapper.Filters;
using AutoWrapper.Wrappers;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Caldato.Client.Cartable.App.App.Services.Main.Entities;
using Caldato.Client.Cartable.App.App.Services.Reports;
using Caldato.Client.Cartable.App.Infrastructure.DevExtreme;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;

namespace Caldato.Client.Cartable.App.App.Controllers
{
    /// <summary>
    /// Every action route is appended to this prefix, so the full list route is
    /// "api/v1/clients/{clientId}/transactions".
    /// </summary>
    [Route("api/v1")]
    public class TransactionController : AppControllerBase
    {
        /// <summary>
        /// The only data source here. Actions read Orders, VwTransactions and TransactionEvents
        /// from it and never write.
        /// </summary>
        private readonly TransactionManagementDbContext _transactionManagementDbContext;

        private readonly ILogger _logger;

        /// <summary>
        /// Used only by GetTransactionReceipt to build the PDF stream.
        /// </summary>
        private readonly ReceiptReportProcessor _receiptReportProcessor;
        /// <summary>
        /// Not read in this controller. Each list action hands it to DataLoaderHelper along with
        /// the query.
        /// </summary>
        private readonly IMemoryCache _memoryCache;

        /// <summary>
        /// Each dependency is stored unchanged. None is checked for null, so a missing registration
        /// shows up later, at first use.
        /// </summary>
        public TransactionController(TransactionManagementDbContext transactionManagementDbContext,
            ILogger logger,
            ReceiptReportProcessor receiptReportProcessor, IMemoryCache memoryCache)
        {
            _transactionManagementDbContext = transactionManagementDbContext;
            _logger = logger;
            _receiptReportProcessor = receiptReportProcessor;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Answers true or false in an ApiResponse with status 200. This action has no
        /// AutoWrapIgnore, unlike the others.
        /// </summary>
        [HttpGet("clients/{clientId}/orders/{orderId}/transactions/is-loaded")]
        public async Task<ApiResponse> IsTransactionLoaded([FromRoute] string clientId, [FromRoute] string orderId)
        {
            VerifyClientId(clientId);
            // FirstOrDefault gives null when no order has this Id, and the next check covers that
            // case.
            var order = _transactionManagementDbContext.Orders.FirstOrDefault(x => x.Id == orderId);
            // A missing order and an order owned by another client both end in the same 404. The
            // response therefore does not show whether the order exists for someone else.
            if (order == null || order.ClientId != clientId)
            {
                throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);
            }

            // Any becomes an existence test. One matching transaction row is enough for true, and
            // an order with no rows yields false with status 200, not 404.
            var isTransactionLoaded = _transactionManagementDbContext.VwTransactions.Any(x => x.OrderId == orderId);
            return new ApiResponse(isTransactionLoaded, StatusCodes.Status200OK);
        }

        /// <summary>
        /// AutoWrapIgnore makes AutoWrapper send the LoadResult JSON as it is, in the shape the
        /// DevExtreme client expects. The canViewReports policy must pass before the action runs.
        /// </summary>
        [HttpGet("clients/{clientId}/transactions")]
        [AutoWrapIgnore]
        [Authorize(Policy = "canViewReports")]
        public async Task<IActionResult> GetAll([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            // An invalid model state returns a bare 400 before any query is built.
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            // Only the code inside this try is covered. The VerifyClientId and ModelState steps
            // above run outside it.
            try
            {
                // Paging via the primary key needs the key name. Here it is the DTO's Id, which
                // the projection below fills from the view's Id.
                loadOptions.PrimaryKey = new[] { "Id" };
                loadOptions.PaginateViaPrimaryKey = true;
                // TrimFilter runs before the since check below. That check therefore tests Filter
                // as it stands after trimming.
                loadOptions.TrimFilter();
                // Builds an IQueryable that only runs when the loader executes it. DateTime takes
                // LastUpdate when present and otherwise Timestamp, and Reason joins the two reason
                // fields with " - ". For example, code "X" and description "Y" become "X - Y".
                var typedQuery = _transactionManagementDbContext.VwTransactions.Where(outbox => outbox.ClientId == clientId)
                    .Select(outbox => new TransactionDto
                    {
                        Id = outbox.Id,
                        OrderId = outbox.OrderId,
                        Amount = outbox.Amount,
                        Description = outbox.Description,
                        DestinationIban = outbox.DestinationIban,
                        IsSucceed = outbox.IsSucceed,
                        DateTime = (DateTime)(outbox.LastUpdate ?? outbox.Timestamp),
                        SourceIban = outbox.SourceIban,
                        Processor = outbox.Processor,
                        Status = outbox.Status,
                        StatusCode = outbox.StatusCode,
                        ReferenceNumber = outbox.ReferenceNumber,
                        Message = outbox.Message,
                        ReasonCode = outbox.ReasonCode,
                        ReasonDescription = outbox.ReasonDescription,
                        PaymentNumber = outbox.PaymentNumber,
                        Reason = outbox.ReasonCode + " - " + outbox.ReasonDescription,
                        DestinationAccountOwner = outbox.DestinationAccountOwner,
                        TrackingId = outbox.TrackingId,
                        LastUpdate = outbox.LastUpdate,
                    });

                // Without a client filter, the list is limited to rows updated (or, never updated,
                // created) since midnight seven days ago. For a call at 14:00, the window starts
                // at 00:00 seven days earlier, which is about seven and a half days. With any
                // filter, since is MinValue and no date limit is added.
                var since = loadOptions.Filter is null ? DateTime.Now.AddDays(-7).Date : DateTime.MinValue.Date;
                // DateTime.MinValue.Date equals DateTime.MinValue, so this branch is taken only
                // when the client sent no filter.
                if (since != DateTime.MinValue)
                {
                    // This compares the shown DateTime, so a row with no LastUpdate falls back to
                    // its creation time.
                    typedQuery = typedQuery.Where(o => o.DateTime >= since);
                }
 
                // The third argument is always null in this controller. Every list action passes
                // the same clientId, options, cache and logger alongside its own query.
                LoadResult response = await DataLoaderHelper.FetchAndPopulateTransactionList(_transactionManagementDbContext, typedQuery, null, clientId, loadOptions, _memoryCache, _logger);
                return new JsonResult(response);
            }
            catch (Exception exception)
            {
                // Any exception thrown while building or loading the query is logged with this
                // message and turned into a plain 400. Database failures are handled the same way.
                _logger.Error(exception, "Failed to bind input");
                return BadRequest();
            }
        }
        /// <summary>
        /// This route returns the PDF receipt of the transaction.
        /// </summary>
        [HttpGet("clients/{clientId}/transactions/{transactionId}/receipt/pdf")]
        [AutoWrapIgnore]
        [Authorize(Policy = "canViewReports")]
        public async Task<IActionResult> GetTransactionReceipt([FromRoute] string clientId,
            [FromRoute] string transactionId)
        {
            // The ModelState and ownership checks both have to pass before any report work starts.
            VerifyClientId(clientId);
            if (!ModelState.IsValid)
            {
                // This warning is written on every model-validation failure, whatever the actual
                // cause.
                _logger.Warning("{ClientId} does not belong to current user", clientId);
                return BadRequest();
            }
            // The transaction must exist in the view with this client's id. An unknown id and
            // another client's id both give 400, not 404.
            var isOwner = _transactionManagementDbContext.VwTransactions.Any(x => x.Id == transactionId && x.ClientId == clientId);
            if (!isOwner)
            {
                _logger.Warning("{TransactionId} does not belong to {ClientId}", transactionId, clientId);
                return BadRequest();
            }


            
            // The processor receives only the transaction id, so the ownership check above is the
            // only client scoping applied here.
            var result = await _receiptReportProcessor.GetReportForTransaction(transactionId);
            // FileStreamResult writes the stream to the response and disposes it afterwards. No
            // file name is set, so no download name is suggested.
            return new FileStreamResult(result, "application/pdf");
        }

        /// <summary>
        /// Unlike the list actions, this one has no try/catch. Exceptions from the check or the
        /// loader propagate out of the action.
        /// </summary>
        [HttpGet("clients/{clientId}/transactions/{transactionId}/events")]
        [AutoWrapIgnore]
        [Authorize(Policy = "canViewReports")]
        public async Task<IActionResult> GetTransactionEvents([FromRoute] string clientId,
            [FromRoute] string transactionId, DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            if (!ModelState.IsValid)
            {
                _logger.Warning("{ClientId} does not belong to current user", clientId);
                return BadRequest();
            }
            // The paging options are set before the ownership check. They take effect only once
            // the check passes.
            loadOptions.PrimaryKey = new[] { "Id" };
            loadOptions.PaginateViaPrimaryKey = true;
            loadOptions.TrimFilter();

            // Events have no client column in this query, so ownership is proven through the
            // transaction view first.
            var isOwner = _transactionManagementDbContext.VwTransactions.Any(x => x.Id == transactionId && x.ClientId == clientId);
            if (!isOwner)
            {
                _logger.Warning("{TransactionId} does not belong to {ClientId}",transactionId, clientId);
                return BadRequest();
            }

            // Events are linked by ReferenceId equal to the transaction id, newest Id first. No
            // seven-day window applies, so the full history is returned.
            var query = _transactionManagementDbContext.TransactionEvents.Where(s => s.ReferenceId == transactionId).OrderByDescending(s => s.Id);
            // DataSourceLoader.LoadAsync applies the client's filter, sort and paging to the query
            // directly, without DataLoaderHelper.
            LoadResult response = (await DataSourceLoader.LoadAsync(query, loadOptions));
            return new JsonResult(response);
        }

        /// <summary>
        /// This action matches GetAll except for the status-code filter on the view.
        /// </summary>
        [HttpGet("clients/{clientId}/transactions/succeed")]
        [Authorize(Policy = "canViewReports")]
        [AutoWrapIgnore]
        public async Task<IActionResult> GetSucceed([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            try
            {
                loadOptions.PrimaryKey = new[] { "Id" };
                loadOptions.PaginateViaPrimaryKey = true;
                loadOptions.TrimFilter();
                // Keeps only rows whose StatusCode is 32 or 35, combined with the client match.
                // The DTO mapping is the same as in GetAll.
                var typedQuery = _transactionManagementDbContext.VwTransactions.Where(outbox => outbox.ClientId == clientId && (outbox.StatusCode == 32 || outbox.StatusCode == 35))
                    .Select(outbox => new TransactionDto
                    {
                        Id = outbox.Id,
                        OrderId = outbox.OrderId,
                        Amount = outbox.Amount,
                        Description = outbox.Description,
                        DestinationIban = outbox.DestinationIban,
                        IsSucceed = outbox.IsSucceed,
                        DateTime = (DateTime)(outbox.LastUpdate ?? outbox.Timestamp),
                        SourceIban = outbox.SourceIban,
                        Processor = outbox.Processor,
                        Status = outbox.Status,
                        StatusCode = outbox.StatusCode,
                        ReferenceNumber = outbox.ReferenceNumber,
                        Message = outbox.Message,
                        ReasonCode = outbox.ReasonCode,
                        ReasonDescription = outbox.ReasonDescription,
                        PaymentNumber = outbox.PaymentNumber,
                        Reason = outbox.ReasonCode + " - " + outbox.ReasonDescription,
                        DestinationAccountOwner = outbox.DestinationAccountOwner,
                        TrackingId = outbox.TrackingId,
                        LastUpdate = outbox.LastUpdate,
                    });

                // With no client filter, only rows from midnight seven days ago onward are kept.
                // Sending any filter removes the date limit.
                var since = loadOptions.Filter is null ? DateTime.Now.AddDays(-7).Date : DateTime.MinValue.Date;
                if (since != DateTime.MinValue)
                {
                    // This compares the projected DateTime, so a row that was never updated is
                    // judged by its Timestamp.
                    typedQuery = typedQuery.Where(o => o.DateTime >= since);
                }
              

                // This is the same helper call as in GetAll. Only the status narrowing of
                // typedQuery differs.
                LoadResult response = await DataLoaderHelper.FetchAndPopulateTransactionList(_transactionManagementDbContext, typedQuery, null, clientId, loadOptions, _memoryCache, _logger);

                return new JsonResult(response);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to bind input");
                return BadRequest();
            }
        }

        /// <summary>
        /// This action matches GetAll except for its status codes, 37 and 40.
        /// </summary>
        [HttpGet("clients/{clientId}/transactions/reversed")]
        [Authorize(Policy = "canViewReports")]
        [AutoWrapIgnore]
        public async Task<IActionResult> GetReversed([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            try
            {
                loadOptions.PrimaryKey = new[] { "Id" };
                loadOptions.PaginateViaPrimaryKey = true;
                loadOptions.TrimFilter();
                // StatusCode 40 is also matched by GetFailed, so a transaction with that code
                // appears in both lists.
                var typedQuery = _transactionManagementDbContext.VwTransactions.Where(outbox => outbox.ClientId == clientId && (outbox.StatusCode == 37 || outbox.StatusCode == 40))
                    .Select(outbox => new TransactionDto
                    {
                        Id = outbox.Id,
                        OrderId = outbox.OrderId,
                        Amount = outbox.Amount,
                        Description = outbox.Description,
                        DestinationIban = outbox.DestinationIban,
                        IsSucceed = outbox.IsSucceed,
                        DateTime = (DateTime)(outbox.LastUpdate ?? outbox.Timestamp),
                        SourceIban = outbox.SourceIban,
                        Processor = outbox.Processor,
                        Status = outbox.Status,
                        StatusCode = outbox.StatusCode,
                        ReferenceNumber = outbox.ReferenceNumber,
                        Message = outbox.Message,
                        ReasonCode = outbox.ReasonCode,
                        ReasonDescription = outbox.ReasonDescription,
                        PaymentNumber = outbox.PaymentNumber,
                        Reason = outbox.ReasonCode + " - " + outbox.ReasonDescription,
                        DestinationAccountOwner = outbox.DestinationAccountOwner,
                        TrackingId = outbox.TrackingId,
                        LastUpdate = outbox.LastUpdate,
                    });

                // This uses the same seven-day default window as GetAll.
                var since = loadOptions.Filter is null ? DateTime.Now.AddDays(-7).Date : DateTime.MinValue.Date;
                // This branch is skipped whenever the client supplies a filter.
                if (since != DateTime.MinValue)
                {
                    typedQuery = typedQuery.Where(o => o.DateTime >= since);
                }
              

                LoadResult response = await DataLoaderHelper.FetchAndPopulateTransactionList(_transactionManagementDbContext, typedQuery, null, clientId, loadOptions, _memoryCache, _logger);

                return new JsonResult(response);
            }
            catch (Exception exception)
            {
                // Errors are handled the same way as in GetAll.
                _logger.Error(exception, "Failed to bind input");
                return BadRequest();
            }
        }

        /// <summary>
        /// Lists failed transactions, with the same paging and date rules as GetAll.
        /// </summary>
        [HttpGet("clients/{clientId}/transactions/failed")]
        [Authorize(Policy = "canViewReports")]
        [AutoWrapIgnore]
        public async Task<IActionResult> GetFailed([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            try
            {
                loadOptions.PrimaryKey = new[] { "Id" };
                loadOptions.PaginateViaPrimaryKey = true;
                loadOptions.TrimFilter();
                // Five codes are accepted here: 33, 36, 38, 39 and 40. A row with any other code
                // is excluded even if the client's own filter would match it.
                var typedQuery = _transactionManagementDbContext.VwTransactions.Where(outbox => outbox.ClientId == clientId && (outbox.StatusCode == 33 || outbox.StatusCode == 36 || outbox.StatusCode == 38 || outbox.StatusCode == 39 || outbox.StatusCode == 40))
                    .Select(outbox => new TransactionDto
                    {
                        Id = outbox.Id,
                        OrderId = outbox.OrderId,
                        Amount = outbox.Amount,
                        Description = outbox.Description,
                        DestinationIban = outbox.DestinationIban,
                        IsSucceed = outbox.IsSucceed,
                        DateTime = (DateTime)(outbox.LastUpdate ?? outbox.Timestamp),
                        SourceIban = outbox.SourceIban,
                        Processor = outbox.Processor,
                        Status = outbox.Status,
                        StatusCode = outbox.StatusCode,
                        ReferenceNumber = outbox.ReferenceNumber,
                        Message = outbox.Message,
                        ReasonCode = outbox.ReasonCode,
                        ReasonDescription = outbox.ReasonDescription,
                        PaymentNumber = outbox.PaymentNumber,
                        Reason = outbox.ReasonCode + " - " + outbox.ReasonDescription,
                        DestinationAccountOwner = outbox.DestinationAccountOwner,
                        TrackingId = outbox.TrackingId,
                        LastUpdate = outbox.LastUpdate,
                    });

                // This uses the same seven-day default window as GetAll.
                var since = loadOptions.Filter is null ? DateTime.Now.AddDays(-7).Date : DateTime.MinValue.Date;
                // For example, a call with no filter on a Wednesday at 09:00 keeps rows from 00:00
                // on the previous Wednesday onward.
                if (since != DateTime.MinValue)
                {
                    typedQuery = typedQuery.Where(o => o.DateTime >= since);
                }


                // Paging, sorting and the client's filter are applied inside this helper, on top
                // of the status and date narrowing.
                LoadResult response = await DataLoaderHelper.FetchAndPopulateTransactionList(_transactionManagementDbContext, typedQuery, null, clientId, loadOptions, _memoryCache, _logger);

                return new JsonResult(response);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to bind input");
                return BadRequest();
            }
        }


        /// <summary>
        /// Lists in-progress transactions, with the same paging and date rules as GetAll.
        /// </summary>
        [HttpGet("clients/{clientId}/transactions/in-progress")]
        [Authorize(Policy = "canViewReports")]
        [AutoWrapIgnore]
        public async Task<IActionResult> GetInProgress([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            try
            {
                loadOptions.PrimaryKey = new[] { "Id" };
                loadOptions.PaginateViaPrimaryKey = true;
                loadOptions.TrimFilter();
                // Accepts StatusCode 30, 31 or 34. None of these overlaps the codes used by the
                // succeeded, reversed or failed lists.
                var typedQuery = _transactionManagementDbContext.VwTransactions.Where(outbox => outbox.ClientId == clientId && (outbox.StatusCode == 30 || outbox.StatusCode == 31 || outbox.StatusCode == 34))
                    .Select(outbox => new TransactionDto
                    {
                        Id = outbox.Id,
                        OrderId = outbox.OrderId,
                        Amount = outbox.Amount,
                        Description = outbox.Description,
                        DestinationIban = outbox.DestinationIban,
                        IsSucceed = outbox.IsSucceed,
                        DateTime = (DateTime)(outbox.LastUpdate ?? outbox.Timestamp),
                        SourceIban = outbox.SourceIban,
                        Processor = outbox.Processor,
                        Status = outbox.Status,
                        StatusCode = outbox.StatusCode,
                        ReferenceNumber = outbox.ReferenceNumber,
                        Message = outbox.Message,
                        ReasonCode = outbox.ReasonCode,
                        ReasonDescription = outbox.ReasonDescription,
                        PaymentNumber = outbox.PaymentNumber,
                        Reason = outbox.ReasonCode + " - " + outbox.ReasonDescription,
                        DestinationAccountOwner = outbox.DestinationAccountOwner,
                        TrackingId = outbox.TrackingId,
                        LastUpdate = outbox.LastUpdate,
                    });

                // The window is computed from the server's local clock through DateTime.Now, and
                // comparisons are made against the stored values as they are.
                var since = loadOptions.Filter is null ? DateTime.Now.AddDays(-7).Date : DateTime.MinValue.Date;
                if (since != DateTime.MinValue)
                {
                    // Added after the status filter, so both conditions must hold.
                    typedQuery = typedQuery.Where(o => o.DateTime >= since);
                }
              

                // The query is passed on unexecuted. Its first run happens inside the helper.
                LoadResult response = await DataLoaderHelper.FetchAndPopulateTransactionList(_transactionManagementDbContext, typedQuery, null, clientId, loadOptions, _memoryCache, _logger);

                return new JsonResult(response);
            }
            catch (Exception exception)
            {
                // Errors are logged and returned as 400, as in the other list actions.
                _logger.Error(exception, "Failed to bind input");
                return BadRequest();
            }
        }
    }
}
