/*
 * Sends mail with MailKit. Each call builds a MIME message whose HTML body is passed through
 * IHtmlSanitizer. It then opens a fresh SMTP connection, authenticates when credentials are set,
 * sends, and disconnects. The work is synchronous, and the returned task is already complete. Any
 * failure, including an invalid address or content type, is logged with the subject, recipients
 * and settings (no password) and then rethrown.
 */
using Ganss.Xss;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;
using MimeKit;
using Serilog;
using System.Net.Security;
using System.Threading.Tasks;

namespace Api.Infrastructure.Notification.Email
{
    public class MailKitEmailService : IEmailService
    {
        private readonly IOptions<EmailServiceOptions> _opt;
        private readonly IHtmlSanitizer _htmlSanitizer;
        private readonly ILogger _logger;

        public MailKitEmailService(IOptions<EmailServiceOptions> opt, IHtmlSanitizer htmlSanitizer, ILogger logger)
        {
            _opt = opt;
            _htmlSanitizer = htmlSanitizer;
            _logger = logger;
        }

        public Task SendAsync(EmailMessage msg)
        {
            _logger.Information("Trying to send {@Email} using {@Settings}", new { msg.Subject, msg.To }, new { _opt.Value.From, _opt.Value.SmtpServerHost, _opt.Value.SmtpServerPort, _opt.Value.EnableSsl, _opt.Value.Username });
            try
            {
                var message = new MimeMessage();
                // Every mailbox uses its address as its display name.
                message.From.Add(new MailboxAddress(_opt.Value.From, _opt.Value.From));
                msg.To.ForEach(x => message.To.Add(new MailboxAddress(x, x)));
                msg.Cc.ForEach(x => message.Cc.Add(new MailboxAddress(x, x)));
                msg.Bcc.ForEach(x => message.Bcc.Add(new MailboxAddress(x, x)));
                message.Subject = msg.Subject;

                var bodyBuilder = new BodyBuilder();
                // Content the sanitizer strips out never reaches the recipient.
                bodyBuilder.HtmlBody = _htmlSanitizer.Sanitize(msg.HtmlBody);

                // ContentType.Parse throws on a malformed type, which ends in the catch below.
                msg.Attachments.ForEach(x => bodyBuilder.Attachments.Add(x.Name, x.File, ContentType.Parse(x.ContentType)));
                message.Body = bodyBuilder.ToMessageBody();

                // Disposed even when connecting or sending fails.
                using (var client = new SmtpClient())
                {
                    if (_opt.Value.IgnoreCertificateValidation)
                    {
                        client.CheckCertificateRevocation = false;
                    }
                    // Without EnableSsl, SecureSocketOptions.Auto lets MailKit pick the security
                    // mode from the port and the server's capabilities.
                    if (!_opt.Value.EnableSsl.HasValue)
                    {
                        client.Connect(_opt.Value.SmtpServerHost, _opt.Value.SmtpServerPort, SecureSocketOptions.Auto);
                    }
                    else
                    {
                        client.Connect(_opt.Value.SmtpServerHost, _opt.Value.SmtpServerPort, _opt.Value.EnableSsl.Value);
                    }
                    if (!string.IsNullOrWhiteSpace(_opt.Value.Username) && !string.IsNullOrWhiteSpace(_opt.Value.Password))
                    {
                        client.Authenticate(_opt.Value.Username, _opt.Value.Password);
                    }
                    client.Send(message);
                    // Disconnect(true) ends the session politely before disposal.
                    client.Disconnect(true);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failed sending {@Email} using {@Settings} with {@Error}", new { msg.Subject, msg.To }, new { _opt.Value.From, _opt.Value.SmtpServerHost, _opt.Value.SmtpServerPort, _opt.Value.EnableSsl, _opt.Value.Username }, new { ex.Message, ExceptionDetails = ex.ToString() });
                throw;
            }
            return Task.CompletedTask;
        }
    }
}
