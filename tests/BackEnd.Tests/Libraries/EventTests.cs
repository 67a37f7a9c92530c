/*
 * Tests IEventService through the shared LibraryFixture: events are added for an "order" subject,
 * read back by subject and by id, refused when fields are missing, and paged through
 * EventServiceAspNetHelper. Every test uses a fresh subject id, so events from other tests never
 * appear in its lists.
 */
using Api.Infrastructure.EventServices;
using Api.Infrastructure.EventServices.Data.Entities;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace BackEnd.Tests.Libraries;

public class EventTests(LibraryFixture fx) : IClassFixture<LibraryFixture>
{
    private IEventService Events => fx.Get<IEventService>();

    /// <summary>
    /// All events share the type "save" and the subject "order"; only the subject id, title and
    /// payload vary.
    /// </summary>
    private Task<Event> Add(string subjectId, string title, object payload = null) =>
        Events.AddEventAsync(new AddEventRequest { EventType = "save", Subject = "order", SubjectId = subjectId, Title = title, Payload = payload });

    [Fact]
    public async Task Event_is_stamped_with_the_user_listed_for_its_subject_and_got_by_id()
    {
        // Sets the user that new events are stamped with.
        fx.As("alice");
        var subjectId = LibraryFixture.NewId();
        var saved = await Add(subjectId, "saved", new { Amount = 5 });
        await Add(subjectId, "approved");
        await Add(LibraryFixture.NewId(), "other subject");

        // Only the two events for this subject id come back, without the one for another id.
        Assert.Equal(new[] { "approved", "saved" }, (await Events.GetSubjectEventsAsync("order", subjectId)).Select(x => x.Title).Order());
        var got = await Events.GetEventAsync(saved.Id);
        // The payload is stored as compact JSON keeping the declared property names.
        Assert.Equal(("saved", "alice", "{\"Amount\":5}"), (got.Title, got.OccuredBy, got.PayloadJson));
        // An unknown id returns null rather than throwing.
        Assert.Null(await Events.GetEventAsync(-1));
    }

    [Fact]
    public async Task An_event_without_type_subject_or_subject_id_is_refused()
    {
        var subjectId = LibraryFixture.NewId();
        await Assert.ThrowsAsync<ArgumentNullException>(() => Events.AddEventAsync(new AddEventRequest { Subject = "order", SubjectId = subjectId, Title = "t" }));
        await Assert.ThrowsAsync<ArgumentNullException>(() => Events.AddEventAsync(new AddEventRequest { EventType = "save", SubjectId = subjectId, Title = "t" }));
        // A blank subject id counts as missing, just like an absent event type or subject.
        await Assert.ThrowsAsync<ArgumentNullException>(() => Events.AddEventAsync(new AddEventRequest { EventType = "save", Subject = "order", SubjectId = " ", Title = "t" }));
        // None of the refused events was stored.
        Assert.Empty(await Events.GetSubjectEventsAsync("order", subjectId));
    }

    [Fact]
    public async Task Helper_pages_a_subjects_events_and_writes_X_Pagination()
    {
        var subjectId = LibraryFixture.NewId();
        for (var i = 1; i <= 3; i++) await Add(subjectId, "e" + i);
        await Add(LibraryFixture.NewId(), "other subject");

        var http = new DefaultHttpContext();
        // Page 2 at size 2 of 3 events holds just the third event.
        var page = await new EventServiceAspNetHelper(Events).GetSubjectEvents(http, "order", subjectId, new UrlQueryParameters { PageNumber = 2, PageSize = 2 });
        Assert.Equal(200, page.StatusCode);
        Assert.Single((IList<Event>)page.Result);
        // The helper writes the paging details to the response's X-Pagination header.
        var header = http.Response.Headers["X-Pagination"].ToString();
        Assert.Contains("\"PageNumber\":2", header);
        Assert.Contains("\"TotalRecords\":3", header);

        // With no query parameters, all 3 events come back on one page.
        var first = await new EventServiceAspNetHelper(Events).GetSubjectEvents(new DefaultHttpContext(), "order", subjectId, null);
        Assert.Equal(3, ((IList<Event>)first.Result).Count);
    }
}
