using System;

namespace App.Notification.Dtos
{
	/// <summary>
	/// Full announcement including HtmlBody, returned for a single item or an audience listing.
	/// </summary>
	public class AnnouncementDto
	{
		public string Id { get; set; }

		public string Title { get; set; }

		public string HtmlBody { get; set; }

		public string Priority { get; set; }

		public string PriorityTitle { get; set; }

		/// <summary>
		/// Holds the announcement's creation date (CreatedOn) under a different name than the entity property.
		/// </summary>
		public DateTime DateTime { get; set; }

		public string Type { get; set; }

		public string Subject { get; set; }

		public string SubjectId { get; set; }

		public bool IsPublished { get; set; }
	}
}
