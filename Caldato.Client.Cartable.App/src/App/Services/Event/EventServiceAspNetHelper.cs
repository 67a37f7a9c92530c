/*
 * Returns one page of stored events for a subject and subject id as an ApiResponse with status
 * 200. It also writes paging metadata to the X-Pagination response header. The total is counted on
 * the filtered query before paging, so the header reports every matching event while the body
 * holds at most PageSize of them.
 */
using System.Linq;
using System.Threading.Tasks;
using Api.Infrastructure.EventServices;
using Api.Infrastructure.EventServices.Data.Entities;
using Api.Infrastructure.Extensions;
using Api.Infrastructure.HttpClient;
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Caldato.Client.Cartable.App.App.Services.Event
{
    public class EventServiceAspNetHelper
    {
        private readonly IEventService _eventService;

        public EventServiceAspNetHelper(IEventService eventService)
        {
            _eventService = eventService;
        }

        public Task<ApiResponse> GetSubjectEvents(HttpContext httpContext,string subject, string subjectId, UrlQueryParameters urlQueryParameters)
        {
            // Without query parameters the first page of 10 is returned, with IncludeCount set.
            if(urlQueryParameters==null)
                urlQueryParameters=new UrlQueryParameters()
                {
                IncludeCount = true,
                PageNumber = 1,
                PageSize = 10
                };
            var subjectEvents =
                _eventService.Events
                    .Where(x=>x.Subject==subject && x.SubjectId==subjectId);

            // Counts every event matching subject and subject id, not just the requested page;
            // this total goes into the pagination header.
            var itemsCount = subjectEvents.Count();
            var paginationInfo = new ResultPaginationInfo
            {
                PageNumber = urlQueryParameters.PageNumber,
                PageSize = urlQueryParameters.PageSize,
                TotalRecords = itemsCount
            };
            // The header is written before the page is read, so it is present even when the
            // requested page is past the end and the body list is empty.
            httpContext.Response.Headers.Add("X-Pagination",
                paginationInfo.ToJson());
            
            // Page 3 of size 10 skips 20 and takes 10; events are ordered by Id, so pages neither
            // repeat nor skip events.
            var responseBody =
                subjectEvents
                    .OrderBy(x => x.Id)
                    .Skip((urlQueryParameters.PageNumber - 1) * urlQueryParameters.PageSize)
                    .Take(urlQueryParameters.PageSize).ToList();


            // All work above runs synchronously, so the returned task is already complete.
            return Task.FromResult(new ApiResponse(responseBody,StatusCodes.Status200OK));
        }
    }
}
