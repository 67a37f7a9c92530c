/*
 * Sends HTML mail through System.Net.Mail. One SmtpClient is configured in the constructor from
 * the options and reused for every message this instance sends. SendAsync works synchronously and
 * returns a completed task. A failure is logged with the subject, recipients and settings (but not
 * the password) and then rethrown.
 */
using Microsoft.Extensions.Options;
using Serilog;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Api.Infrastructure.Notification.Email
{
    public class DotNetDefaultEmailService : IEmailService
    {
        private readonly IOptions<EmailServiceOptions> _opt;
        private readonly ILogger _logger;

        private SmtpClient _smtpServer;

        public DotNetDefaultEmailService(IOptions<EmailServiceOptions> opt, ILogger logger)
        {
            _opt = opt;
            _logger = logger;

            _smtpServer = new SmtpClient(_opt.Value.SmtpServerHost)
            {
                Port = _opt.Value.SmtpServerPort
            };
            // When EnableSsl is not configured, the SmtpClient default stays in place.
            if (_opt.Value.EnableSsl.HasValue)
            {
                _smtpServer.EnableSsl = _opt.Value.EnableSsl.GetValueOrDefault();
            }
            // Credentials are set only when both user name and password are non-blank.
            if (!string.IsNullOrWhiteSpace(_opt.Value.Username) && !string.IsNullOrWhiteSpace(_opt.Value.Password))
            {
                _smtpServer.Credentials = new NetworkCredential(_opt.Value.Username, _opt.Value.Password);
            }
        }

        public Task SendAsync(EmailMessage msg)
        {
            _logger.Information("Trying to send {@Email} using {@Settings}", new { msg.Subject, msg.To }, new { _opt.Value.From, _opt.Value.SmtpServerHost, _opt.Value.SmtpServerPort, _opt.Value.EnableSsl, _opt.Value.Username });
            var mail = new MailMessage
            {
                From = new MailAddress(_opt.Value.From),
                Subject = msg.Subject,
                Body = msg.HtmlBody,
                IsBodyHtml = true,
            };
            msg.To.ForEach(r => mail.To.Add(r));
            // Each attachment is built from its stream, name and content type.
            msg.Attachments.ForEach(x => mail.Attachments.Add(new Attachment(x.File, x.Name, x.ContentType)));

            try
            {
               _smtpServer.Send(mail);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failed sending {@Email} using {@Settings} with {@Error}", new { msg.Subject, msg.To }, new { _opt.Value.From, _opt.Value.SmtpServerHost, _opt.Value.SmtpServerPort, _opt.Value.EnableSsl, _opt.Value.Username }, new { ex.Message, ExceptionDetails = ex.ToString() });
                // Rethrown so callers still see the failure after it is logged.
                throw;
            }
            return Task.CompletedTask;
        }
    }
}
