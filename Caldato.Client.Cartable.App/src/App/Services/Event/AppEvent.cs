/*
 * Plain data carriers for an application event, with a payload of type T or, in the non-generic
 * form, object.
 */
namespace Caldato.Client.Cartable.App.App.Services.Event
{
    public class AppEvent<T> 
    {
        public string Subject { get; set; }
        public string EventType { get; set; }
        public string Title { get; set; }
        public string SubjectId { get; set; }
        public string Description { get; set; }
        public T PayLoad { get; set; }
    }

    /// <summary>
    /// Lets callers build events without naming a payload type; the payload is then typed as
    /// object.
    /// </summary>
    public class AppEvent : AppEvent<object>
    {
    }
}
