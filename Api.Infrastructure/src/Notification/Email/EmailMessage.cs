using System.Collections.Generic;

namespace Api.Infrastructure.Notification.Email
{
    /// <summary>
    /// All lists start empty, so senders can call ForEach on them without null checks.
    /// </summary>
    public class EmailMessage
    {
        /// <summary>
        /// Email subject.
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// Email body which can be normal text, json or even html.
        /// </summary>
        public string HtmlBody { get; set; }
        /// <summary>
        /// Email recipients.
        /// </summary>
        public List<string> To { get; set; } = new List<string>();
        /// <summary>
        /// Email Cc.
        /// </summary>
        public List<string> Cc { get; set; } = new List<string>();
        /// <summary>
        /// Email Bcc.
        /// </summary>
        public List<string> Bcc { get; set; } = new List<string>();
        /// <summary>
        /// Email attachments.
        /// </summary>
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }
}
