/*
 * Registers the core event service and returns an EventServiceBuilder on which a store must still
 * be added, since EventService needs an IEventStore.
 */
namespace Api.Infrastructure.EventServices;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Api.Infrastructure.EventServices.Data;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;

 public static class StartupExtensions
    {
        public static EventServiceBuilder AddCoreEventService(this IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            // TryAddScoped keeps any ICurrentUserInfoAccessor registered earlier.
            services.TryAddScoped<ICurrentUserInfoAccessor, CurrentUserInfoAccessor>();
            services.AddScoped<IEventService, EventService>();
            return new EventServiceBuilder(services);
        }
    }
