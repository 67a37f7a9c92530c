/*
 * Registers the MailKit sender as the scoped IEmailService and binds EmailServiceOptions from the
 * given configuration delegate.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Api.Infrastructure.Notification.Email
{
    public static class EmailStartupExtensions
    {
        public static IServiceCollection AddEmailService(this IServiceCollection services, Action<EmailServiceOptions> options)
        {
            services.AddScoped<IEmailService, MailKitEmailService>();
            services.Configure(options);
            return services;
        }
    }
}
