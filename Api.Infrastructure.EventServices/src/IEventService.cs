/*
 * Defines what callers use to record events and read them back, with Events exposing a composable
 * query when the store supports it.
 */
namespace Api.Infrastructure.EventServices;

using Api.Infrastructure.EventServices.Data.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

    public interface IEventService
    {
        Task<Event> AddEventAsync(AddEventRequest addEventRequest);

        IQueryable<Event> Events { get; }

        Task<List<Event>> GetSubjectEventsAsync(string subject, string subjectId);

        Task<Event?> GetEventAsync(long eventId);



    }
