using System.IO;

namespace Api.Infrastructure.Notification.Email
{
    /// <summary>
    /// The stream is read when the mail is sent, so it must stay open until then.
    /// </summary>
    public class EmailAttachment
    {
        /// <summary>
        /// Attachment file.
        /// </summary>
        public Stream File { get; set; }
        /// <summary>
        /// Attachment name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Attachment content type.
        /// </summary>
        public string ContentType { get; set; }
    }
}
