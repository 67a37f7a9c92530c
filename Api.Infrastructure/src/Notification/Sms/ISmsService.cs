/*
 * Contract for sending an OutgoingSms asynchronously through an implementation.
 */
using System.Threading.Tasks;

namespace Api.Infrastructure.Notification.Sms;

public interface ISmsService
{
    Task SendAsync(OutgoingSms outgoingSms);
}
