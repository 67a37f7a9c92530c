/*
 * Implements ISmsService by sending nothing and completing at once.
 */
using System.Threading.Tasks;

namespace Api.Infrastructure.Notification.Sms
{
    public class NullSmsService : ISmsService
    {
        public Task SendAsync(OutgoingSms outgoingSms)
        {
            return Task.CompletedTask;
        }
    }
}
