/*
 * Carries caller-supplied fields for a new event into EventService.AddEventAsync, which requires
 * non-blank EventType, Subject and SubjectId and copies the rest unchanged.
 */
namespace Api.Infrastructure.EventServices;

public  class AddEventRequest
    {
        public string? EventType { get; set; }
        public string? Subject { get; set; }
        public string? SubjectId { get; set; }
        public string? Target { get; set; }
        public string? TargetId { get; set; }

        public string? CategoryId { get; set; }
        public string? CategoryTitle { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// Serialized to JSON by the service, which also stores its runtime type name.
        /// </summary>
        public object? Payload { get; set; }


        public string? Status { get; set; }



    }
