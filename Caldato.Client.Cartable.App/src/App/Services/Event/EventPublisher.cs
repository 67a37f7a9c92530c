/*
 * Adapts AppEvent objects into AddEventRequest calls on the injected IEventService. Callers raise
 * events here without building service requests themselves.
 */
using System.Threading.Tasks;
using Api.Infrastructure.EventServices;

namespace Caldato.Client.Cartable.App.App.Services.Event
{
    public class EventPublisher:IEventPublisher
    {
        private readonly IEventService _eventService;

        public EventPublisher(IEventService eventService)
        {
            _eventService = eventService;
        }
    
        public Task RaiseEvent<T>(AppEvent<T> @event)
        {
            // Copies each field one to one. The typed payload is passed as the request's Payload,
            // and the returned task is the service's own task.
            return _eventService.AddEventAsync(new AddEventRequest()
            {
                Subject = @event.Subject,
                Description = @event.Description,
                Title = @event.Title,
                EventType = @event.EventType,
                SubjectId = @event.SubjectId,
                Payload = @event.PayLoad
            });
        }
    
    }
}
