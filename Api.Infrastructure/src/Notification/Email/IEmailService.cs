/*
 * Contract for sending an EmailMessage asynchronously through an implementation.
 */
using System.Threading.Tasks;

namespace Api.Infrastructure.Notification.Email;

public interface IEmailService
{
    Task SendAsync(EmailMessage msg);
}
