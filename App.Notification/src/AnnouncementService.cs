/*
 * Creates, edits, publishes and queries announcements through the EF context. Write paths sanitize
 * the HTML body, derive a display priority title from the priority code, save at once and return
 * the tracked entity. Read paths project rows into DTOs inside the database query. The audience
 * queries return only published announcements whose publish date has passed, matched on exact
 * subject and subject id. Two methods return IQueryable, which runs only when the caller
 * enumerates it.
 */
using System;
using System.Linq;
using App.Notification.Dtos;
using App.Notification.Entities;
using App.Notification.Store.Ef;
using Ganss.Xss;

namespace App.Notification;

public class AnnouncementService: IAnnouncementService
{
    private readonly AnnouncementDbContext _announcementDbContext;
    private readonly IHtmlSanitizer _htmlSanitizer;

    public AnnouncementService(AnnouncementDbContext announcementDbContext, IHtmlSanitizer htmlSanitizer)
    {
        _announcementDbContext = announcementDbContext;
        _htmlSanitizer = htmlSanitizer;
    }

    /// <summary>
    /// When publishDate is omitted, PublishDate is set to the current local time, so the
    /// announcement is visible to audience queries right away if isPublished is true. A priority
    /// other than LOW or HIGH is stored as given but gets the default title.
    /// </summary>
    public AnnouncementEntity AddAnnouncement(string title, string body, string? subject = null, string? subjectId = null, DateTime? publishDate = null, string priority = "NORMAL", string type = "user",bool isPublished=true)
    {
        var entity = new AnnouncementEntity
        {
            Title = title,
            HtmlBody = _htmlSanitizer.Sanitize(body),
            Subject = subject,
            SubjectId = subjectId,
            IsPublished = isPublished,
            PublishDate = publishDate ?? DateTime.Now,
            Priority = priority,
            PriorityTitle = GetPriorityTitle(priority),
            Type = type
        };

        _announcementDbContext.Announcements.Add(entity);
        _announcementDbContext.SaveChanges();

        return entity;
    }

    private string GetPriorityTitle(string? priority)
    {
        // Only the exact uppercase codes LOW and HIGH get their own titles. Null, NORMAL,
        // lowercase "low" or any other value falls to the default title.
        return priority switch
        {
            "LOW" => "پایین",
            "HIGH" => "بالا",
            _ => "نرمال"
        };
    }

    public AnnouncementEntity SetPublished(string id, bool isPublished)
    {
        // First throws when no announcement has this id, whereas GetAnnouncement returns null.
        var entity = _announcementDbContext.Announcements.First(x=>x.Id==id);
        entity.IsPublished = isPublished;
        
        _announcementDbContext.SaveChanges();

        return entity;
    }

    public AnnouncementEntity ModifyAnnouncement(string id,string title, string body, string? subject = null, string? subjectId = null, DateTime? publishDate = null, string priority = "NORMAL",bool isPublished=true)
    {
        var entity = _announcementDbContext.Announcements.First(x => x.Id == id);
        entity.Title = title;
        entity.HtmlBody = _htmlSanitizer.Sanitize(body);
        // A null publishDate keeps the stored date, but a null subject or subjectId clears that
        // field. Type is never changed here.
        entity.PublishDate = publishDate ?? entity.PublishDate;
        entity.Priority = priority;
        entity.PriorityTitle = GetPriorityTitle(priority);
        entity.Subject = subject;
        entity.SubjectId = subjectId;
        entity.IsPublished = isPublished;
        
        _announcementDbContext.SaveChanges();

        return entity;
    }

    public IQueryable<AnnouncementDto> GetAnnouncementsFor(string? subject = null, string? subjectId = null, DateTime? after = null)
    {
        // With no after date every creation time passes. after is compared with CreatedOn while
        // now is compared with PublishDate, so a row created before after stays excluded even if
        // it is published later.
        var afterDate = after ?? DateTime.MinValue;
        var now = DateTime.Now;
        // Subject and SubjectId must match exactly. Under EF Core's null comparison, a null
        // argument matches rows whose column is null, so the defaults return announcements that
        // have no subject.
        return _announcementDbContext.Announcements.Where(x => x.Subject == subject && x.SubjectId == subjectId && x.CreatedOn >= afterDate
                                                               && x.PublishDate<=now && x.IsPublished)
            .Select(x=>new  AnnouncementDto()
            {
                Title = x.Title,
                Priority = x.Priority,
                PriorityTitle = x.PriorityTitle,
                HtmlBody = x.HtmlBody,
                Id=x.Id,
                DateTime=x.CreatedOn,
                Type = x.Type,
                Subject = x.Subject,
                SubjectId = x.SubjectId,
                IsPublished = x.IsPublished
            });
    }

    public int GetAnnouncementsCountFor(string subject, string subjectId, DateTime? after = null)
    {
        var afterDate = after ?? DateTime.MinValue;
        var now = DateTime.Now;

        // Applies the same filter as GetAnnouncementsFor, but the count is computed in the
        // database.
        return _announcementDbContext.Announcements.Count(x => x.Subject == subject && x.SubjectId == subjectId && x.CreatedOn >= afterDate
                                                               &&x.PublishDate<=now && x.IsPublished);
    }

    public AnnouncementDto? GetAnnouncement(string id)
    {
        // Returns null when no row has this id.
        return _announcementDbContext.Announcements.Where(x=>x.Id == id)
            .Select(x=>new  AnnouncementDto()
            {
                Title = x.Title,
                Priority = x.Priority,
                PriorityTitle = x.PriorityTitle,
                HtmlBody = x.HtmlBody,
                Id=x.Id,
                DateTime=x.CreatedOn,
                Type = x.Type,
                Subject = x.Subject,
                SubjectId = x.SubjectId,
                IsPublished = x.IsPublished
            }).FirstOrDefault();
    }

    public IQueryable<AnnouncementSummaryDto> QueryAnnouncements()
    {
        // No filter is applied, so unpublished and future-dated rows are included for callers to
        // filter, sort or page.
        return _announcementDbContext.Announcements
            .Select(x => new AnnouncementSummaryDto()
            {
                Title = x.Title,
                Priority = x.Priority,
                PriorityTitle = x.PriorityTitle,
                CreatedOn = x.CreatedOn,
                Id = x.Id,
                PublishDateTime = x.PublishDate,
                CreatedByDisplayName = x.CreatedByDisplayName,
                Type = x.Type,
                Subject = x.Subject,
                SubjectId = x.SubjectId,
                IsPublished = x.IsPublished
            });
    }
}
