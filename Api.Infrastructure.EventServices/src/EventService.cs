/*
 * Turns an AddEventRequest into a stored Event: it validates required fields, asks
 * ICurrentUserInfoAccessor for the caller, serializes any payload to JSON, stamps the time and
 * hands the entity to IEventStore. Reads are forwarded to the store, and the Events query works
 * only when the registered store also implements IQueryableEventStore.
 */
namespace Api.Infrastructure.EventServices;
using Api.Infrastructure.EventServices.Data.Entities;
using Api.Infrastructure.Security.Auth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

    public class EventService : IEventService
    {
        private readonly IEventStore _store;
        private readonly ICurrentUserInfoAccessor _currentUserInfoAccessor;


        public EventService(
            IEventStore store,
            ICurrentUserInfoAccessor currentUserInfoAccessor
            )
        {
            _store = store;
            _currentUserInfoAccessor = currentUserInfoAccessor;
        }


        ///<inheritdoc/>
        public IQueryable<Event> Events
        {
            get
            {
                // A store registered through AddStore<T> need not implement IQueryableEventStore;
                // in that case every caller of Events, including EventServiceAspNetHelper, gets
                // NotSupportedException.
                if (_store is not IQueryableEventStore)
                {
                    throw new NotSupportedException("store not support query");
                }

                return ((IQueryableEventStore)_store).Events;
            }
        }

        ///<inheritdoc/>
        public async Task<Event> AddEventAsync(AddEventRequest addEventRequest)
        {

            // Validation runs first, so a bad request fails before the user accessor or the store
            // is touched.
            ValidateRequest(addEventRequest);


            var user = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();

            string? serializedPayload = null;
            if (addEventRequest.Payload != null)
            {
                // Payload is declared as object, so System.Text.Json serializes the runtime type's
                // public properties; PayloadDataType keeps that type's full name beside the JSON.
                serializedPayload = JsonSerializer.Serialize(addEventRequest.Payload);
            }

            // OccuredOn uses DateTime.Now, the server's local time, not UTC.
            var evt = new Event
            {
                Subject = addEventRequest.Subject,
                SubjectId = addEventRequest.SubjectId,
                Target = addEventRequest.Target,
                TargetId = addEventRequest.TargetId,

                CategoryId = addEventRequest.CategoryId,
                CategoryTitle = addEventRequest.CategoryTitle,

                EventType = addEventRequest.EventType,

                Title = addEventRequest.Title,

                Status = addEventRequest.Status,



                Description = addEventRequest.Description,
                PayloadJson = serializedPayload,
                PayloadDataType = addEventRequest.Payload?.GetType().FullName,

                OccuredOn = DateTime.Now,
                OccuredBy = user.UserName,
                OccuredByDisplayName = user.UserDisplayName

            };

            // EF Core sets the generated Id on the entity after saving, so the returned evt
            // carries its Id when EntityFrameworkEventStore is the store.
            await _store.AddEvent(evt);

            return evt;
        }

        private static void ValidateRequest(AddEventRequest addEventRequest)
        {
            // Whitespace-only values count as missing, and the exception names the first missing
            // field in the order EventType, SubjectId, Subject.
            if (string.IsNullOrWhiteSpace(addEventRequest.EventType))
            {
                throw new ArgumentNullException(nameof(addEventRequest.EventType));
            }
            if (string.IsNullOrWhiteSpace(addEventRequest.SubjectId))
            {
                throw new ArgumentNullException(nameof(addEventRequest.SubjectId));
            }
            if (string.IsNullOrWhiteSpace(addEventRequest.Subject))
            {
                throw new ArgumentNullException(nameof(addEventRequest.Subject));
            }
        }
    ///<inheritdoc/>
    public Task<List<Event>> GetSubjectEventsAsync(string subject, string subjectId)
    {
        return _store.GetSubjectEvents(subject,subjectId);
    }

        ///<inheritdoc/>
        public Task<Event?> GetEventAsync(long eventId)
        {
            // GetById is synchronous, so the lookup finishes before the task is returned; a null
            // result means no event has that id.
            return Task.FromResult(_store.GetById(eventId));
        }


    }
