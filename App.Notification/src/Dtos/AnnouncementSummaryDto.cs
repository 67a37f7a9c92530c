/*
 * Flat read model for listing announcements, which adds publish and creation times and the
 * creator's display name but leaves out the HTML body.
 */
using System;

namespace App.Notification.Dtos
{
	public class AnnouncementSummaryDto
	{
		public string Id { get; set; }

		public string Title { get; set; }

		public string Priority { get; set; }

		public DateTime PublishDateTime { get; set; }

		public DateTime CreatedOn { get; set; }

		public string CreatedByDisplayName { get; set; }

		public string Type { get; set; }

		public string Subject { get; set; }

		public string SubjectId { get; set; }

		public bool IsPublished { get; set; }

		public string PriorityTitle { get; set; }
	}
}
