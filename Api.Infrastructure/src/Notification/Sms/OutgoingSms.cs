/*
 * Holds one text message and the phone numbers to receive it.
 */
namespace Api.Infrastructure.Notification.Sms
{
    public class OutgoingSms
    {
        public string[] To { get; set; }
        public string Text { get; set; }
    }
}
