/*
 * Contract for writing announcements, which returns entities, and for reading them, which returns
 * DTO projections as IQueryable so that callers can add filters, ordering or paging.
 */
using App.Notification.Dtos;
using App.Notification.Entities;
using System;
using System.Linq;

namespace App.Notification
{
	public interface IAnnouncementService
	{
		/// <summary>
		/// Left unset, a new announcement has priority "NORMAL", type "user" and is published.
		/// </summary>
		AnnouncementEntity AddAnnouncement(string title,
			string body,
			string subject = null,
			string subjectId = null,
			DateTime? publishDate = null,
			string priority = "NORMAL",
			string type = "user",
			bool isPublished = true
		);

		AnnouncementEntity SetPublished(string id, bool isPublished);

		/// <summary>
		/// Unlike AddAnnouncement, this offers no type parameter, and isPublished defaults to true.
		/// </summary>
		AnnouncementEntity ModifyAnnouncement(string id,
			string title,
			string body,
			string subject = null,
			string subjectId = null,
			DateTime? publishDate = null,
			string priority = "NORMAL",
			bool isPublished = true
		);

		IQueryable<AnnouncementDto> GetAnnouncementsFor(string subject = null, string subjectId = null, DateTime? after = null);
		
		/// <summary>
		/// Subject and subjectId are required here, while GetAnnouncementsFor makes both optional.
		/// </summary>
		int GetAnnouncementsCountFor(string subject, string subjectId, DateTime? after = null);

		AnnouncementDto GetAnnouncement(string id);

		IQueryable<AnnouncementSummaryDto> QueryAnnouncements();
	}
}
