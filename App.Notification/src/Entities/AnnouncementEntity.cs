/*
 * Stored announcement record that takes its audit fields from the base class; each MaxLength here
 * matches a varchar column size, such as Title at 100.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Api.Infrastructure.Data.EntityFramework.Core;
using SequentialGuid;

namespace App.Notification.Entities
{
    public class AnnouncementEntity : SimpleAuditableEntity
    {
        /// <summary>
        /// A new instance gets a sequential GUID string, 36 characters in its hyphenated form,
        /// which exactly fills the column limit.
        /// </summary>
        [MaxLength(36)]
        public string Id { get; set; } = SequentialGuidGenerator.Instance.NewGuid().ToString();

		[MaxLength(100)]
		public string Title { get; set; }

		public string HtmlBody { get; set; }

		[MaxLength(15)]
		public string Priority { get; set; }

		[MaxLength(30)]
		public string PriorityTitle { get; set; }

		[MaxLength(50)]
		public string Subject { get; set; }

		[MaxLength(50)]
		public string SubjectId { get; set; }

		[MaxLength(20)]
		public string Type { get; set; }
		
		public DateTime PublishDate { get; set; }

		public bool IsPublished { get; set; }
	}
}
