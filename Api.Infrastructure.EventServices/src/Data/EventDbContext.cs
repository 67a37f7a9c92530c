/*
 * Provides the EF Core context holding Events. The generic base lets another context type T reuse
 * the same Events set and mapping, and the non-generic class is the ready-made form that
 * AddDefaultStore registers.
 */
namespace Api.Infrastructure.EventServices.Data;
using Api.Infrastructure.EventServices.Data.Entities;

using Microsoft.EntityFrameworkCore;

  public class EventDbContext : EventDbContext<EventDbContext>
    {
        public EventDbContext(DbContextOptions<EventDbContext> options)
            : base(options)
        {
        }


    }

  public class EventDbContext<T> : DbContext, IEventDbContext
        where T : DbContext, IEventDbContext
  {
        ///<inheritdoc/>
        public EventDbContext(DbContextOptions<T> options) : base(options)
        {
        }


    public DbSet<Event> Events { get; set; }




    /// <summary>
    /// Default EF Core OnModelCreatingAction
    /// </summary>
    /// <param name="modelBuilder"></param>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      base.OnModelCreating(modelBuilder);
      // Without this, Event's keys, column lengths and indexes would fall back to EF Core
      // conventions.
      modelBuilder.ApplyConfiguration(new Api.Infrastructure.EventServices.Data.Entities.Configuration.EventEntityConfiguration());
    }
  }
