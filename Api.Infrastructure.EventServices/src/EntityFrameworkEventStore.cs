/*
 * Stores and reads events through an IEventDbContext: adding saves at once, lookups filter the
 * Events set by subject or by id, and the Events property exposes the set for further LINQ
 * composition.
 */
namespace Api.Infrastructure.EventServices;

using Api.Infrastructure.EventServices.Data;
using Api.Infrastructure.EventServices.Data.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class EntityFrameworkEventStore : IEventStore, IQueryableEventStore
{

    private readonly IEventDbContext _dbContext;

    public EntityFrameworkEventStore(IEventDbContext dbContext)
    {
        _dbContext = dbContext;
    }


    public Task AddEvent(Event @event)
    {
        _dbContext.Events.Add(@event);
        return _dbContext.SaveChangesAsync();
    }

    public Task<List<Event>> GetSubjectEvents(string subject, string subjectId)
    {

        // The query runs synchronously in ToList; Task.FromResult only wraps the finished list.
        return Task.FromResult(
            _dbContext.Events.Where(x => x.Subject == subject && x.SubjectId == subjectId)
             .ToList()
        );
    }

    public Event? GetById(long id)
    {
        // Returns null when no row has this id; Id is the key, so at most one row can match.
        return _dbContext.Events.SingleOrDefault(x => x.Id == id);

    }


    public IQueryable<Event> Events
    {
        get
        {
            return _dbContext.Events;
        }
    }
}
