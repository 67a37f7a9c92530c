/*
 * Serves the per-client payment-order endpoints: it creates orders, adds their transactions,
 * approves or cancels them, and reads orders, statistics and transactions. Write actions are not
 * stored locally. Each one loads the client's stored ClientSecret, obtains a client-credentials
 * bearer token and forwards the call to the bulk-order HTTP service, and a non-success reply
 * becomes a problem-details exception. The approval workflow manager decides whether an order
 * still waits for approvers before the confirm or delete call is sent. Steps are recorded through
 * the event service, and GetById later merges those events with the workflow's approval history.
 * Read endpoints query database views filtered by the route client id and pass the DevExtreme load
 * options to the data loader.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using AutoWrapper.Filters;
using AutoWrapper.Server;
using AutoWrapper.Wrappers;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;
using Api.Infrastructure.EventServices;
using App.Notification;
using Api.Infrastructure.EventServices.Data.Entities;
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Caldato.Client.Cartable.App.App.Models;
using Caldato.Client.Cartable.App.App.Services.AccountInfo;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;
using Caldato.Client.Cartable.App.App.Services.Main.Entities;
using Caldato.Client.Cartable.App.App.Services.Reports;
using Caldato.Client.Cartable.App.Infrastructure.DevExtreme;
using Serilog;
using IdentityServer4;
using IdentityServer4.EntityFramework.Entities;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using ILogger = Serilog.ILogger;

namespace Caldato.Client.Cartable.App.App.Controllers;

/// <summary>
/// Every action first calls VerifyClientId with the route client id. Reads and writes are then
/// scoped to that client.
/// </summary>
[Route("api/v1")]
public class OrderController : AppControllerBase
{
    /// <summary>
    /// Supplies the order and transaction views, and the tracked Orders set whose status
    /// MakeApproval updates.
    /// </summary>
    private readonly TransactionManagementDbContext _transactionManagementDbContext;
    private readonly ILogger _logger;
    private readonly ApprovalWorkflowManager _approvalWorkflowManager;
    private readonly ICurrentUserInfoAccessor _currentUserInfoAccessor;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Holds registered clients and their properties. The ClientSecret property is read from here
    /// whenever a downstream token is needed.
    /// </summary>
    private readonly AppConfigurationDbContext _appConfigurationDbContext;
    private readonly AuthServerConnect _authServerConnect;
    private readonly IAnnouncementService _announcementService;
    private readonly IEventService _eventService;
    /// <summary>
    /// Not read directly in this class; it is only passed on to the transaction list helper.
    /// </summary>
    private readonly IMemoryCache _memoryCache;

    public OrderController(
        TransactionManagementDbContext transactionManagementDbContext,
        ILogger logger,
        ApprovalWorkflowManager approvalWorkflowManager,
        ICurrentUserInfoAccessor currentUserInfoAccessor,
        IHttpClientFactory httpClientFactory,
        AppConfigurationDbContext appConfigurationDbContext,
        AuthServerConnect authServerConnect,
        IAnnouncementService announcementService,
        IEventService eventService,
        IMemoryCache memoryCache
        )
    {
        _transactionManagementDbContext = transactionManagementDbContext;
        _logger = logger;
        _approvalWorkflowManager = approvalWorkflowManager;
        _currentUserInfoAccessor = currentUserInfoAccessor;
        _httpClientFactory = httpClientFactory;
        _appConfigurationDbContext = appConfigurationDbContext;
        _authServerConnect = authServerConnect;
        _announcementService = announcementService;
        _eventService = eventService;
        _memoryCache = memoryCache;
    }

    /// <summary>
    /// Creates the order by forwarding the request body to the downstream payments endpoint. On
    /// success it records a save event and returns the unwrapped result.
    /// </summary>
    [HttpPost("clients/{clientId}/orders")]
    [Authorize(Policy = "canCreatePaymentOrders")]
    public async Task<object> CreateOrder([FromRoute] string clientId, [FromBody] CreateBulkPaymentRequest request)
    {
        VerifyClientId(clientId);

        if (!ModelState.IsValid)
        {
            // Invalid bodies are answered with 422 and the model state errors instead of the usual
            // 400.
            throw new ApiProblemDetailsException(ModelState, StatusCodes.Status422UnprocessableEntity);
        }

        if (request.RunOn.HasValue)
        {
            // Converts the scheduled run time to server local time before forwarding. A value of
            // Kind Utc or Unspecified is shifted by the local offset, and a Local value stays the
            // same.
            request.RunOn = request.RunOn.Value.ToLocalTime();
        }

        // Named client whose base address comes from its registration, which is why only relative
        // paths are used below.
        using var client = _httpClientFactory.CreateClient("bulk-order");
     
        // First throws when the client id has no configuration row. The next line throws in the
        // same way when there is no ClientSecret property.
        var savedClient = _appConfigurationDbContext.Clients.Include(x => x.Properties).First(x => x.ClientId == clientId);
        var secret = savedClient.Properties.First(x => x.Key == "ClientSecret").Value;
        
        // The token is issued for the route client itself, so the downstream service sees the
        // client, not the signed-in user.
        var token = await _authServerConnect.RequestClientCredentialsTokenAsync(clientId, secret);
        
        client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", token);

        var response = await client.PostAsJsonAsync($"/api/v1/b2bapi/payments", request);

        if (response.IsSuccessStatusCode)
        {
            var json = await response.Content.ReadAsStringAsync();
            // The downstream reply is wrapped, and Unwrapper extracts the result payload so the
            // new order's Id can serve as the event subject id.
            var data = Unwrapper.Unwrap<CreateBulkPaymentResponse>(json);
            
            // The event is added only after the downstream call succeeded. A failed create leaves
            // no event behind.
            var addEventRequest = new AddEventRequest
            {
                Subject = "order",
                SubjectId = $"{data.Id}",
                CategoryId = "save",
                CategoryTitle = "ثبت",
                Title = "ثبت دستور پرداخت",
                Description =  request.Name,
                EventType = "موفق"
            };

            await _eventService.AddEventAsync(addEventRequest);

            // Integer division scales the timeout hint. For example, 3000 transactions give
            // 3000/1500 = 2, raised to 3; 6000 give 4; 500 or fewer always give "3".
            var taskTimeout = request.NumberOfTransactions > 500
                ? Math.Max(3, request.NumberOfTransactions / 1500).ToString()
                : "3";

            Response.Headers.Add("X-Task-Timeout", taskTimeout);
            return new ApiResponse(data);
        }

        // A failure body is read as problem-details JSON and rethrown, so the caller sees the
        // downstream error.
        var errorContent = await response.Content.ReadAsStringAsync();
        var problem = JsonConvert.DeserializeObject<AppApiProblemDetails>(errorContent);
        throw new ApiProblemDetailsException(problem!);
    }

    /// <summary>
    /// Adds a batch of transactions to an existing order. If the client has an active workflow
    /// definition and the order has no instance yet, the workflow is started first.
    /// </summary>
    [HttpPost("clients/{clientId}/orders/{id}/transactions")]
    [Authorize(Policy = "canCreatePaymentOrders")]
    public async Task<ApiResponse> BulkOrder([FromRoute] string clientId, [FromRoute] string id,
        [FromBody] CreateBulkTransactionRequest request)
    {
        VerifyClientId(clientId);

        if (!ModelState.IsValid)
        {
            throw new ApiProblemDetailsException(ModelState, StatusCodes.Status422UnprocessableEntity);
        }

        var orderId = id;

        var order = _transactionManagementDbContext.Orders.FirstOrDefault(x => x.Id == orderId);
        // An order that belongs to another client gets the same 404 as one that does not exist.
        if (order == null || order.ClientId != clientId)
        {
            throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);
        }

        var workflowDefinition = await _approvalWorkflowManager.GetWorkflowDefinitionAsync(clientId);

        if (workflowDefinition != null && workflowDefinition.IsActive)
        {
            var workflowInstance =
                await _approvalWorkflowManager.GetWorkflowInstanceBySubjectIdAsync(
                    "order", orderId);
            // Only the first batch for an order creates the instance. Later batches find it and
            // skip both creation and announcement, so the assignee is notified once.
            if (workflowInstance == null)
            {
                workflowInstance = await _approvalWorkflowManager.InitWorkflowAsync(
                    clientId,
                    "order",
                    orderId,
                    "تایید دستور پرداخت",
                    order.Name);
                
                // The order name is HTML-encoded because it is embedded in the announcement's HTML
                // body. The announcement targets the new instance's assignee claim value.
                _announcementService.AddAnnouncement(
                    "تاییدیه دستور پرداخت",
                    $"<p>دستور پرداخت {System.Net.WebUtility.HtmlEncode(order.Name)} در انتظار تایید می باشد، با کلیک بر روی کارتابل من می توانید این دستور پرداخت را تایید نمایید</p>",
                    "user", workflowInstance.AssigneeClaimValue, DateTime.Now, "NORMAL", "system"
                );
            }
        }
        
        using var client = _httpClientFactory.CreateClient("bulk-order");
       
        var savedClient = _appConfigurationDbContext.Clients.Include(x => x.Properties).First(x => x.ClientId == clientId);
        var secret = savedClient.Properties.First(x => x.Key == "ClientSecret").Value;
        
        var token = await _authServerConnect.RequestClientCredentialsTokenAsync(clientId, secret);
        
        _logger.Information("Client token captured");
        
        client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", token);
        
        _logger.Information("{@Request} received", request);
        // The route order id is reused as the downstream payment id. The query flag
        // ignoreDetails=true goes with every batch.
        var response = await client.PostAsJsonAsync($"/api/v1/b2bapi/payments/{id}/transactions?ignoreDetails=true", request);
        _logger.Information("Response received from api");

        if (response.IsSuccessStatusCode)
        {
            // Success returns an empty wrapped response. Nothing from the downstream body is
            // passed back.
            return new ApiResponse();
        }

        var errorContent = await response.Content.ReadAsStringAsync();
        var problem = JsonConvert.DeserializeObject<AppApiProblemDetails>(errorContent);
        throw new ApiProblemDetailsException(problem!);
    }

    /// <summary>
    /// Records one approval or rejection vote. Once the order's approval is complete, it confirms
    /// or deletes the downstream payment according to the final outcome.
    /// </summary>
    [HttpPut("clients/{clientId}/orders/{id}/approvement")]
    [Authorize(Policy = "canConfirmPaymentOrders")]
    public async Task<ApiResponse> MakeApproval([FromRoute] string clientId, [FromRoute] string id,
        [FromBody] ApprovalRequest request)
    {
        VerifyClientId(clientId);

        var orderId = id;

        var order = _transactionManagementDbContext.Orders.FirstOrDefault(x => x.Id == orderId);
        if (order == null || order.ClientId != clientId)
        {
            throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);
        }

        var workflowInstance =
            await _approvalWorkflowManager.GetWorkflowInstanceBySubjectIdAsync(
                "order", orderId);

        // Without a workflow instance, the order counts as already completed and the caller's own
        // IsApproved decides the outcome. With an instance, its stored state is used, and a null
        // IsApproved counts as rejected.
        var isCompleted = workflowInstance?.IsCompleted ?? true;
        var isApproved = workflowInstance == null ? request.IsApproved : workflowInstance.IsApproved ?? false;

        // While the workflow is open, the caller's vote is logged and submitted, and the returned
        // instance's completion and result replace the values read before.
        if (!isCompleted)
        {
            await _eventService.AddEventAsync(new AddEventRequest
            {
                Subject = "order",
                SubjectId = orderId ?? "",
                CategoryId = "approvement",
                CategoryTitle = request.IsApproved ? "اقدام به تایید" : "اقدام به لغو",
                Title = request.IsApproved ? "اقدام به تایید دستور پرداخت" : "اقدام به لغو دستور پرداخت",
                EventType = request.IsApproved ? "submit-approval" : "not-approved",
            });

            // The null-forgiving operator holds here because isCompleted is false only when an
            // instance exists.
            workflowInstance = await _approvalWorkflowManager.MakeApprovalAsync(workflowInstance!.Id, request.IsApproved);
            isCompleted = workflowInstance.IsCompleted;
            isApproved = workflowInstance.IsApproved ?? false;
        }
        // A completed approval is pushed downstream: approval sends a PUT with Status Confirmed,
        // and rejection sends a DELETE on the payment.
        if (isCompleted)
        {
            using var client = _httpClientFactory.CreateClient("bulk-order");

            var savedClient = _appConfigurationDbContext.Clients.Include(x => x.Properties).First(x => x.ClientId == clientId);
            var secret = savedClient.Properties.First(x => x.Key == "ClientSecret").Value;
        
            var token = await _authServerConnect.RequestClientCredentialsTokenAsync(clientId, secret);
            
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);

            if (isApproved)
            {
                var response = await client.PutAsJsonAsync($"/api/v1/b2bapi/payments/{id}",
                    new { Status = "Confirmed" });

                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    var problem = JsonConvert.DeserializeObject<AppApiProblemDetails>(errorContent);
                    throw new ApiProblemDetailsException(problem!);
                }

                // Outcome events are added here only when no workflow exists. With a workflow, the
                // outcome is carried by its approval history, which GetById turns into events.
                if(workflowInstance == null)
                {
                    await _eventService.AddEventAsync(new AddEventRequest
                    {
                        Subject = "order",
                        SubjectId = orderId ?? "",
                        CategoryId = "approvement",
                        CategoryTitle = "تایید",
                        Title = "تایید دستور پرداخت",
                        EventType = "approved",
                    });
                }
            }
            else
            {
                var response = await client.DeleteAsync($"/api/v1/b2bapi/payments/{id}");

                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    var problem = JsonConvert.DeserializeObject<AppApiProblemDetails>(errorContent);
                    throw new ApiProblemDetailsException(problem!);
                }

                if (workflowInstance == null)
                {
                    await _eventService.AddEventAsync(new AddEventRequest
                    {
                        Subject = "order",
                        SubjectId = orderId ?? "",
                        CategoryId = "approvement",
                        CategoryTitle = "تایید",
                        Title = "اقدام به لغو دستور پرداخت",
                        EventType = "not-approved",
                    });
                }
            }
        }
        else if(request.IsApproved)
        {
            // Reached only when an approval vote leaves the workflow open. The status id is set to
            // 8 and saved, then the updated instance's assignee is announced. A rejection vote
            // that leaves it open changes neither.
            order.StatusId = 8;
            await _transactionManagementDbContext.SaveChangesAsync();
            _announcementService.AddAnnouncement(
                "تاییدیه دستور پرداخت",
                $"<p>دستور پرداخت {System.Net.WebUtility.HtmlEncode(order.Name)} در انتظار تایید می باشد، با کلیک بر روی کارتابل من می توانید این دستور پرداخت را تایید نمایید</p>",
                "user", workflowInstance!.AssigneeClaimValue, DateTime.Now, "NORMAL", "system"
            );
        }

        // Persists the instance after the downstream call or the status update has gone through.
        // Exceptions thrown above skip this save.
        await _approvalWorkflowManager.SaveWorkflow(workflowInstance!);

        return new ApiResponse();
    }
    
    /// <summary>
    /// Returns the client's orders as a raw DevExtreme load result. AutoWrapIgnore keeps the
    /// response out of the standard wrapper.
    /// </summary>
    [HttpGet("clients/{clientId}/orders")]
    [Authorize(Policy = "canViewReports")]
    [AutoWrapIgnore]
    public async Task<IActionResult> GetAll([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
    {
        VerifyClientId(clientId);

        if (!ModelState.IsValid)
        {
            return BadRequest();
        }

        try
        {
            // Declares Id as the key and turns on key-based pagination, so paging relies on a
            // stable, unique column.
            loadOptions.PrimaryKey = new[] { "Id" };
            loadOptions.PaginateViaPrimaryKey = true;
            loadOptions.TrimFilter();

            GetUserClientIds();
            
            // The projection limits which view columns the client's filters, sorts and groupings
            // can reach.
            var q = _transactionManagementDbContext.VwOrders
                .Where(o => o.ClientId == clientId)
                .Select(o => new
                {
                    o.Id, o.Amount, o.Description, o.Name, o.DestinationIban, o.SourceIban, o.Status,
                    o.StatusId, o.Timestamp, o.RegistrationTime, o.Wage, o.ReferenceNumber, o.TrackingId,
                    o.NumberOfTransactions, o.KartableId, o.RunOn, o.RunType
                });

            // LoadAsync applies the filter, sort, paging and grouping from loadOptions to the
            // query and runs it.
            var result = await DataSourceLoader.LoadAsync(q, loadOptions);
            
            return new JsonResult(result);
        }
        catch (Exception e)
        {
            // Any exception during loading is logged, and the caller gets a bare 400 with no
            // detail.
            _logger.Error(e, "Failed to bind input");
        }

        return BadRequest();
    }
    
    /// <summary>
    /// Returns one order together with its permission flags, its events and its workflow instance.
    /// </summary>
    [HttpGet("clients/{clientId}/orders/{orderId}")]
    [AutoWrapIgnore]
    public async Task<IActionResult> GetById([FromRoute] string clientId, [FromRoute] string orderId)
    {
        VerifyClientId(clientId);

        try
        {
            var model = _transactionManagementDbContext.VwOrders
                .Where(o => o.Id == orderId && o.ClientId == clientId)
                .Select(o => new
                {
                    o.Id, o.Amount, o.Description, o.Name, o.DestinationIban, o.SourceIban, o.Status,
                    o.NumberOfTransactions, o.StatusId, o.Timestamp, o.RegistrationTime, o.TrackingId,
                    o.RunOn, o.RunType, o.ExecutionResult
                })
                .FirstOrDefault();

            if (model == null)
            {
                // A missing order, or one owned by another client, yields a JSON null body with
                // status 200, not 404.
                return new JsonResult(null);
            }
            
            var workflowInstance = await _approvalWorkflowManager.GetWorkflowInstanceBySubjectIdAsync(
                "order", orderId);

            var currentUser = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
            
            _logger.Information("{@WorkflowInstance} fetched for {@Order} by {@User}", workflowInstance, model, currentUser);
 
            // Because && binds tighter than ||, this reads (an instance assigned to this user name
            // and not completed) or (no instance and status id below 50). For example, no instance
            // with StatusId 21 gives true, and an instance assigned to someone else gives false.
            var canApprove = workflowInstance != null && workflowInstance.AssigneeClaimValue == currentUser.UserName &&
                             !workflowInstance.IsCompleted ||
                             workflowInstance == null && model.StatusId < 50;

            if (canApprove)
            {
               // Either flag also requires a scope claim with the value payment-orders.confirm.
               canApprove = currentUser.Claims.Any(x => x.Type == "scope" && x.Value == "payment-orders.confirm");
            }

            // Same instance test as canApprove. Without an instance, only status ids up to 21, or
            // exactly 46 or 48, qualify. For example, 46 gives true and 30 gives false.
            var canCancel = (workflowInstance != null && workflowInstance.AssigneeClaimValue == currentUser.UserName &&
                             !workflowInstance.IsCompleted) || (workflowInstance == null && (model.StatusId <= 21 ||
                model.StatusId == 46 || model.StatusId == 48));

            if (canCancel)
            {
                canCancel = currentUser.Claims.Any(x => x.Type == "scope" && x.Value == "payment-orders.confirm");
            }

            var events = await _eventService.GetSubjectEventsAsync("order", orderId);
            
            // A null event list becomes an empty one so that approval history can still be
            // appended.
            var ret = events ?? new List<Event>();
            
            if (workflowInstance?.ApprovalHistory != null)
            {
                // Each history step becomes a synthetic approvement event. A rejected step gets a
                // fixed prefix before its state title.
                ret.AddRange(workflowInstance.ApprovalHistory.Select(historyItem => new Event
                {
                    Subject = "order",
                    SubjectId = orderId,
                    CategoryId = "approvement",
                    CategoryTitle = "تایید",
                    Title = (historyItem.IsApproved ? string.Empty : "عدم ") + historyItem.StateTitle,
                    OccuredBy = historyItem.ApprovedBy,
                    OccuredByDisplayName = historyItem.ApprovedByDisplayName,
                    OccuredOn = historyItem.ApprovedOn
                }));
            }
            
            // String concatenation turns a null ExecutionResult into an empty part. For example, a
            // Status of "A" with no result becomes "A - ".
            var statusDescription = model.Status + " - " + model.ExecutionResult;
            return new JsonResult(new
            {
                model.Amount, model.Description,
                model.Id, model.Name, model.DestinationIban, model.SourceIban, Status = statusDescription,
                model.NumberOfTransactions,
                model.StatusId, model.Timestamp, model.RegistrationTime, model.TrackingId,
                canApprove, canCancel, WorkflowInstance = workflowInstance, Event = ret
            });
        }
        
        catch (Exception e)
        {
            _logger.Error(e, "Failed to bind input");
        }

        return BadRequest();
    }

    /// <summary>
    /// The literal stats segment takes precedence over the {orderId} parameter in attribute
    /// routing, so this path is never treated as an order id.
    /// </summary>
    [HttpGet("clients/{clientId}/orders/stats")]
    [Authorize(Policy = "canViewReports")]
    [AutoWrapIgnore]
    public async Task<IActionResult> GetStatistics([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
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
            
            // Date parts come from fixed positions in PersianDateYear, laid out as yyyy/MM/dd:
            // Year is characters 0–3, Month is 5–6 and Day is 8–9. This lets the grid group by
            // each part.
            var q = _transactionManagementDbContext.VwOrdersStats
                .Where(o => o.ClientId == clientId)
                .Select(o => new
                {
                    o.Id, o.Amount, o.Description, o.Name, o.SourceIban, o.Status,
                    o.StatusId, o.RegistrationTime, o.Wage, o.NumberOfTransactions, o.ClientId,
                    o.AchWage, o.AchTrxCount, o.NormalWage, o.NormalTrxCount, o.RtgsWage, o.RtgsTrxCount,
                    o.PersianDateYear,
                    Day = o.PersianDateYear!.Substring(8, 2),
                    Month = o.PersianDateYear!.Substring(5, 2),
                    Year = o.PersianDateYear!.Substring(0, 4),
                });

            var result = await DataSourceLoader.LoadAsync(q, loadOptions);
            
            return new JsonResult(result);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to bind input");
        }

        return BadRequest();
    }
    
    /// <summary>
    /// Lists an order's transactions for the client through the shared list helper.
    /// </summary>
    [HttpGet("clients/{clientId}/orders/{orderId}/transactions")]
    [AutoWrapIgnore]
    public async Task<IActionResult> GetTransactions([FromRoute] string clientId, [FromRoute] string orderId, DataSourceLoadOptions loadOptions)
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
            
            // The shown time is LastUpdate, falling back to Timestamp when LastUpdate is null.
            // Reason joins the code and the description with " - ".
            var transactionQuery = _transactionManagementDbContext.VwTransactions
                .Where(outbox => outbox.OrderId == orderId && outbox.ClientId == clientId)
                .Select(outbox => new TransactionDto
                {
                    Id = outbox.Id,
                    OrderId = outbox.OrderId,
                    Amount = outbox.Amount,
                    Description = outbox.Description,
                    DestinationIban = outbox.DestinationIban,
                    IsSucceed = outbox.IsSucceed,
                    DateTime = (outbox.LastUpdate ?? outbox.Timestamp)!.Value,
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
                    LastUpdate = outbox.LastUpdate
                });

            // The helper receives the projected query, the order id, the load options, the cache
            // and the logger, and it builds the load result returned as JSON.
            var result = await DataLoaderHelper.FetchAndPopulateTransactionList(_transactionManagementDbContext, transactionQuery, orderId, null,
                loadOptions, _memoryCache, _logger);
            
            return new JsonResult(result);
        }
        catch (Exception e)
        {
            // Failures are logged the same way as in the other read endpoints, and the caller gets
            // a plain 400.
            _logger.Error(e, "Failed to bind input");
        }

        return BadRequest();
    }
}
