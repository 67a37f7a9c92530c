/*
 * Entity Framework context for stored events. It keeps the base model configuration and maps the
 * Event entity to a table named "events".
 */
using Api.Infrastructure.EventServices.Data;
using Microsoft.EntityFrameworkCore;

namespace Caldato.Client.Cartable.App.App.Services.Event
{
    public class AppEventDbContext : EventDbContext<AppEventDbContext>
    {
        protected override void OnModelCreating(ModelBuilder b)
        {
            base.OnModelCreating(b);
                
            // Runs after the base configuration, so this table name replaces any name the base
            // class gave the Event entity.
            b.Entity<Api.Infrastructure.EventServices.Data.Entities.Event>().ToTable("events");  
        }
        public AppEventDbContext(DbContextOptions<AppEventDbContext> options) : base(options)
        {  }
    }
}
