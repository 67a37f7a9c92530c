/*
 * Holds the SMTP settings read by both email services. A null EnableSsl leaves the choice of
 * transport security to the client.
 */
namespace Api.Infrastructure.Notification.Email
{
    public class EmailServiceOptions
    {
        public string From { get; set; }
        public string SmtpServerHost { get; set; }
        public int SmtpServerPort { get; set; }
        public bool? EnableSsl { get; set; }
        public bool IgnoreCertificateValidation { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
