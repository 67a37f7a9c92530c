/*
 * Serves one page of a subject's events for an ASP.NET Core endpoint: it filters the service's
 * queryable Events by subject and id, counts the matches, writes the paging data to an
 * X-Pagination response header, and returns the page wrapped in an AutoWrapper ApiResponse with
 * status 200. It depends on the registered store implementing IQueryableEventStore, since
 * EventService.Events throws otherwise.
 */
using AutoWrapper.Wrappers;
using Api.Infrastructure.HttpClient;
using Api.Infrastructure.EventServices.Data.Entities;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Api.Infrastructure.Extensions;
using System;

namespace Api.Infrastructure.EventServices;


    public class EventServiceAspNetHelper
    {
        private readonly IEventService _eventService;

        public EventServiceAspNetHelper(IEventService eventService)
        {
            _eventService = eventService;
        }

        /// <param name="subject">Store, Product</param>
        /// <param name="subjectId">Store Id, Product Sku</param>
        public Task<ApiResponse> GetSubjectEvents(HttpContext httpContext, string subject, string subjectId, UrlQueryParameters? urlQueryParameters)
        {
        // With no parameters, the first page of 10 events is served.
        if(urlQueryParameters is null)
        {
            urlQueryParameters = new UrlQueryParameters
            {
                IncludeCount = true,
                PageNumber = 1,
                PageSize = 10
            };

        }
         var query =_eventService.Events.Where(x=>x.Subject==subject && x.SubjectId==subjectId);


        // TotalRecords is counted before paging, so it is the full match count whatever page is
        // asked for; PageSize 0, which UrlQueryParameters allows, yields an empty page while the
        // header still reports the total.
        var paginationData = new ResultPaginationInfo()
        {
            PageNumber = urlQueryParameters.PageNumber,
            PageSize = urlQueryParameters.PageSize,
            TotalRecords = query.Count()
        };


        // The header has to be added before the response body starts, which holds here because
        // nothing has been written yet.
        httpContext.Response.Headers.Add("X-Pagination", paginationData.ToJson());

        // Skip is (PageNumber - 1) * PageSize, for example page 3 with size 10 skips 20 and takes
        // 10. Events are ordered by Id, so pages neither repeat nor skip events.
        IList<Event> events =query
                        .OrderBy(x => x.Id)
                        .Skip((urlQueryParameters.PageNumber - 1) * urlQueryParameters.PageSize)
                        .Take(urlQueryParameters.PageSize)
                        .ToList();
        
       
        // The query has already run in ToList, so the returned task is complete.
        return Task.FromResult(new ApiResponse(events, StatusCodes.Status200OK));
        }
    }
