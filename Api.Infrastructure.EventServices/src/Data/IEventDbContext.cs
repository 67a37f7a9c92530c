/*
 * Lets the store work against any context exposing an Events set and save methods, such as
 * EventDbContext or a custom TContext.
 */
namespace Api.Infrastructure.EventServices.Data;

using Api.Infrastructure.EventServices.Data.Entities;

using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Threading.Tasks;

public interface IEventDbContext
    {
    DbSet<Event> Events { get; set; }

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = new CancellationToken());
        int SaveChanges();
    }
