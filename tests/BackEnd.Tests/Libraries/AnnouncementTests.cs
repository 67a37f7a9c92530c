/*
 * Tests IAnnouncementService through the shared LibraryFixture, which resolves services with Get
 * and sets the current user with As. Each test uses a fresh subject id or subject from NewId, so
 * rows left by other tests never match its queries. Past is fixed once for the class at one minute
 * before first use, so announcements published at Past are already due.
 */
using App.Notification;
using Xunit;

namespace BackEnd.Tests.Libraries;

public class AnnouncementTests(LibraryFixture fx) : IClassFixture<LibraryFixture>
{
    private IAnnouncementService Service => fx.Get<IAnnouncementService>();
    private static readonly DateTime Past = DateTime.Now.AddMinutes(-1);

    [Fact]
    public void Added_announcement_has_a_sanitized_body_and_its_author_and_is_got_by_id()
    {
        fx.As("alice");
        // Arguments are title, HTML body, subject, subject id and publish date.
        var a = Service.AddAnnouncement("Hello", "<p>hi</p><script>alert(1)</script>", "client", LibraryFixture.NewId(), Past);

        var got = Service.GetAnnouncement(a.Id);
        // The script is stripped, priority defaults to NORMAL and type to "user".
        Assert.Equal(("Hello", "<p>hi</p>", "NORMAL", "user"), (got.Title, got.HtmlBody, got.Priority, got.Type));
        // The author's display name comes from the user set by fx.As.
        Assert.Equal("alice", Service.QueryAnnouncements().Single(x => x.Id == a.Id).CreatedByDisplayName);
        // An unknown id returns null rather than throwing.
        Assert.Null(Service.GetAnnouncement(LibraryFixture.NewId()));
    }

    [Fact]
    public void Unpublished_and_future_announcements_are_neither_listed_nor_counted_until_due_and_published()
    {
        var id = LibraryFixture.NewId();
        var shown = Service.AddAnnouncement("shown", "x", "client", id, Past);
        var hidden = Service.AddAnnouncement("hidden", "x", "client", id, Past, isPublished: false);
        Service.AddAnnouncement("future", "x", "client", id, DateTime.Now.AddHours(1));
        // Only the published, already due announcement is listed; the unpublished one and the one
        // due in an hour are left out.
        Assert.Equal(new[] { shown.Id }, Service.GetAnnouncementsFor("client", id).Select(x => x.Id));
        Assert.Equal(1, Service.GetAnnouncementsCountFor("client", id));

        Service.SetPublished(hidden.Id, true);
        Assert.Equal(new[] { hidden.Id, shown.Id }.Order(), Service.GetAnnouncementsFor("client", id).Select(x => x.Id).ToList().Order());
        Assert.Equal(2, Service.GetAnnouncementsCountFor("client", id));
        // Given a time one minute ahead, neither the list nor the count returns anything.
        Assert.Empty(Service.GetAnnouncementsFor("client", id, DateTime.Now.AddMinutes(1)));
        Assert.Equal(0, Service.GetAnnouncementsCountFor("client", id, DateTime.Now.AddMinutes(1)));
        // QueryAnnouncements applies no publish or date filter and sees all three.
        Assert.Equal(3, Service.QueryAnnouncements().Count(x => x.SubjectId == id));
    }

    [Fact]
    public void Listing_matches_subject_and_subject_id_as_given_including_none()
    {
        // A subject unique to this run, so listing by subject sees only these rows.
        var subject = "s" + LibraryFixture.NewId()[..20];
        var forAll = Service.AddAnnouncement("all", "x", publishDate: Past);
        var forSubject = Service.AddAnnouncement("subject", "x", subject, publishDate: Past);
        var forOne = Service.AddAnnouncement("one", "x", subject, "1", Past);

        // With no arguments, only announcements without a subject match, not all of them.
        Assert.Contains(forAll.Id, Service.GetAnnouncementsFor().Select(x => x.Id));
        Assert.DoesNotContain(forSubject.Id, Service.GetAnnouncementsFor().Select(x => x.Id));
        // A subject alone matches only announcements with no subject id, so forOne is excluded.
        Assert.Equal(new[] { forSubject.Id }, Service.GetAnnouncementsFor(subject).Select(x => x.Id));
        Assert.Equal(new[] { forOne.Id }, Service.GetAnnouncementsFor(subject, "1").Select(x => x.Id));
    }

    [Fact]
    public void Modify_replaces_the_fields_and_sanitizes_the_new_body()
    {
        var id = LibraryFixture.NewId();
        var a = Service.AddAnnouncement("Hello", "x", "client", id, Past, "LOW");
        Service.ModifyAnnouncement(a.Id, "Hello 2", "<b>b</b><img src=x onerror=alert(1)>", "client", id, priority: "HIGH", isPublished: false);

        var got = Service.GetAnnouncement(a.Id);
        // PriorityTitle follows the new priority, and IsPublished takes the new value.
        Assert.Equal(("Hello 2", "HIGH", "بالا", false), (got.Title, got.Priority, got.PriorityTitle, got.IsPublished));
        // The onerror attribute is removed while the allowed b element stays.
        Assert.DoesNotContain("onerror", got.HtmlBody);
        Assert.Contains("<b>b</b>", got.HtmlBody);
    }
}
