/*
 * Exposes HTTP endpoints for batches of IBAN inquiries, each scoped to a client id in the route.
 * Every action first checks that id against the caller's client ids, then validates the model
 * state, then asks BatchManager for data. Creation returns the new batch id in an ApiResponse. The
 * grid endpoints pass BatchManager's queries to DevExtreme's DataSourceLoader, which applies the
 * request's filter, sort and paging options to the query.
 */
using App.IbanInquiry.Iban;
using App.IbanInquiry.Iban.Dto;
using App.IbanInquiry.Iban.Entities;
using AutoWrapper.Filters;
using AutoWrapper.Wrappers;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc;
using Caldato.Client.Cartable.App.Infrastructure.DevExtreme;

namespace Caldato.Client.Cartable.App.App.Controllers
{
    [Route("api/v1")]
    public class IbanInquiryController : AppControllerBase
    {
        private readonly BatchManager _batchManager;

        public IbanInquiryController(BatchManager batchManager)
        {
            _batchManager = batchManager;
        }

        [Route("clients/{clientId}/iban-inquiry/batches")]
        [HttpPost]
        public async Task<ApiResponse> CreateBatch([FromRoute]string clientId, [FromBody]IbansInquiryRequestDto requests)
        {
            // Runs before model validation, so a caller naming a foreign client gets 404 even when
            // the body is invalid.
            VerifyClientId(clientId);
            
            
            if (!ModelState.IsValid)
                throw new ApiProblemDetailsException(ModelState, StatusCodes.Status422UnprocessableEntity);
            
            // The second argument is passed as an empty string here, and the returned id is sent
            // back under the Response property.
            var id = await _batchManager.AddBatch(clientId, string.Empty, requests);
            
            return new ApiResponse(new { Response = id }, StatusCodes.Status200OK);
        }

        /// <summary>
        /// Left unwrapped so the LoadResult from DataSourceLoader reaches the DevExtreme client in
        /// its own shape.
        /// </summary>
        [Route("clients/{clientId}/iban-inquiry/batches")]
        [AutoWrapIgnore]
        [HttpGet]
        public async Task<IActionResult> GetBatches(
            [FromRoute]string clientId, 
            DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            
            if (!ModelState.IsValid)
                throw new ApiProblemDetailsException(ModelState, StatusCodes.Status422UnprocessableEntity);

            var queryableEntity = await _batchManager.GetClientBatchesAsQuery(clientId);
            
            // Id is declared as the primary key and paging is done through that key, so pages are
            // taken by key. TrimFilter is applied last, just before the load.
            loadOptions.PrimaryKey = new[] {"Id"};
            loadOptions.PaginateViaPrimaryKey = true;
            loadOptions.TrimFilter();
            
            var result = await DataSourceLoader.LoadAsync<BatchIbanInquiryRequestEntity>(queryableEntity, loadOptions);

            return new JsonResult(result);
        }

        [Route("clients/{clientId}/iban-inquiry/batches/{batchId}/items")]
        [AutoWrapIgnore]
        [HttpGet]
        public async Task<IActionResult> GetBatchItems(
            [FromRoute]string clientId, 
            [FromRoute]Guid batchId,
            DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            
            if (!ModelState.IsValid)
                throw new ApiProblemDetailsException(ModelState, StatusCodes.Status422UnprocessableEntity);

            // GetBatchItemsAsQuery takes only the batch id, so this lookup among the client's own
            // batches is what stops one client from reading another client's batch by its id; a
            // miss yields 404.
            var batches = await _batchManager.GetClientBatchesAsQuery(clientId);
            var batch = batches.FirstOrDefault(x => x.Id == batchId);
            if (batch is null)
                throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);
            
            var queryableEntity = await _batchManager.GetBatchItemsAsQuery(batchId);
            
            loadOptions.PrimaryKey = new[] {"Id"};
            loadOptions.PaginateViaPrimaryKey = true;
            loadOptions.TrimFilter();
            
            var result = await DataSourceLoader.LoadAsync<BatchIbanInquiryRequestItemEntity>(queryableEntity, loadOptions);

            return new JsonResult(result);
        }
        
        [Route("clients/{clientId}/iban-inquiry/batches/{batchId}/items/succeed")]
        [AutoWrapIgnore]
        [HttpGet]
        public async Task<ApiResponse> GetSucceedBatchItems(
            [FromRoute]string clientId, 
            [FromRoute]Guid batchId)
        {
            VerifyClientId(clientId);
            
            if (!ModelState.IsValid)
                throw new ApiProblemDetailsException(ModelState, StatusCodes.Status422UnprocessableEntity);

            var batches = await _batchManager.GetClientBatchesAsQuery(clientId);
            var batch = batches.FirstOrDefault(x => x.Id == batchId);
            if (batch is null)
                throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);
            
            var queryableEntity = await _batchManager.GetBatchItemsAsQuery(batchId);
            // Only items whose IsAccountActive equals true are kept; ToList runs the query here,
            // and the full list is returned without paging.
            var result = queryableEntity.Where(x => x.IsAccountActive == true).ToList();

            return new ApiResponse(result, StatusCodes.Status200OK);
        }
    }
}
