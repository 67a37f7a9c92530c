namespace Api.Infrastructure.EventServices;

using Api.Infrastructure.EventServices.Data.Entities;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Minimal store contract; querying is the separate IQueryableEventStore.
/// </summary>
public interface IEventStore
    {
        Task AddEvent(Event @event);

        /// <summary>
        /// get subject event list
        /// </summary>
        Task<List<Event>> GetSubjectEvents(string subject, string subjectId);
        Event? GetById(long id);

    }

/// <summary>
///  optional implement by store to support query if it es use inside event service
/// </summary>
public interface IQueryableEventStore{
    /// <summary>
    /// Must be composable, because the paging helper adds Where, Count, Skip and Take to it.
    /// </summary>
    IQueryable<Event> Events { get; }
}
