/*
 * Wraps the service collection returned by AddCoreEventService so that store and user-accessor
 * registrations can be chained onto it. Each extension adds scoped services and returns the same
 * builder. The Entity Framework variants register a context, map IEventDbContext to it, and bind
 * both IEventStore and IQueryableEventStore to EntityFrameworkEventStore.
 */
namespace Api.Infrastructure.EventServices;

using Api.Infrastructure.EventServices.Data;
using Api.Infrastructure.Security.Auth;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;


    public class EventServiceBuilder
    {
        public EventServiceBuilder(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }
    }

    public static class EventServiceBuilderExtensions
    {
        /// <summary>
        /// Add event store for use DbContext
        /// </summary>
        public static EventServiceBuilder AddDbContextStore<TContext>(this EventServiceBuilder builder, Action<DbContextOptionsBuilder> dbContextOptions)
            where TContext : DbContext, IEventDbContext
        {
            var services = builder.Services;
            // The context and its options are both scoped, so each request scope gets its own
            // context.
            services.AddDbContext<TContext>(dbContextOptions, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            // EntityFrameworkEventStore takes IEventDbContext, so this mapping is what supplies it
            // with a TContext.
            services.AddScoped<IEventDbContext, TContext>();
            services.AddScoped<IEventStore, EntityFrameworkEventStore>();
            // IEventStore and IQueryableEventStore are separate registrations, so each resolves
            // its own EntityFrameworkEventStore within a scope.
            services.AddScoped<IQueryableEventStore, EntityFrameworkEventStore>();

            return builder;
        }
        /// <summary>
        /// Add default store
        /// </summary>
        public static EventServiceBuilder AddDefaultStore(this EventServiceBuilder builder, Action<DbContextOptionsBuilder> dbContextOptions)
        {
            var services = builder.Services;
            services.AddDbContext<EventDbContext>(dbContextOptions, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            services.AddScoped<IEventDbContext, EventDbContext>();
            services.AddScoped<IEventStore, EntityFrameworkEventStore>();
            services.AddScoped<IQueryableEventStore, EntityFrameworkEventStore>();
            return builder;
        }
        /// <summary>
        /// Add custom store
        /// </summary>
        public static EventServiceBuilder AddStore<T>(this EventServiceBuilder builder)
            where T : class, IEventStore
        {

            // The last registration wins for single resolution, so this replaces an earlier
            // IEventStore; an IQueryableEventStore registered earlier stays in place, while
            // EventService.Events still checks the IEventStore instance itself.
            builder.Services.AddScoped<IEventStore, T>();
            return builder;
        }

        /// <summary>
        /// Add custom current user info accessor
        /// </summary>
        public static EventServiceBuilder AddCurrentUserInfoAccessor<T>(this EventServiceBuilder builder)
            where T : class, ICurrentUserInfoAccessor
        {
            // Unlike the TryAddScoped in AddCoreEventService, this always adds, and it runs after
            // that call, so it replaces the default accessor.
            builder.Services.AddScoped<ICurrentUserInfoAccessor, T>();
            return builder;
        }


}
