using App.Notification;
using Api.Infrastructure.CoreServices.Settings;
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;

using AutoWrapper.Filters;
using AutoWrapper.Wrappers;

using DevExtreme.AspNet.Data;

using Microsoft.AspNetCore.Mvc;

using Caldato.Client.Cartable.App.Infrastructure.DevExtreme;

namespace Caldato.Client.Cartable.App.App.Controllers;

[Route("api/v1")]
public class AnnouncementController : AppControllerBase
{
	private readonly IAnnouncementService _announcementService;
	private readonly ICurrentUserSettingsService _currentUserSettingsService;
	private readonly ICurrentUserInfoAccessor _currentUserInfoAccessor;

	public AnnouncementController(
		IAnnouncementService announcementService,
		ICurrentUserSettingsService currentUserSettingsService,
		ICurrentUserInfoAccessor currentUserInfoAccessor)
	{
		_announcementService = announcementService;
		_currentUserSettingsService = currentUserSettingsService;
		_currentUserInfoAccessor = currentUserInfoAccessor;
	}


	// GET /api/v1/announcements
	[HttpGet("announcements")]
	[AutoWrapIgnore]
	public async Task<IActionResult> GetAnnouncements(DataSourceLoadOptions loadOptions)
	{
		var lastReadDateTime = await _currentUserSettingsService.GetValueAsync<DateTime?>("last-read");

		var lastRead = lastReadDateTime ?? DateTime.MinValue;

		var announcements = _announcementService.GetAnnouncementsFor()
			.Select(x => new
			{
				x.Id,
				x.DateTime,
				x.Priority,
				x.PriorityTitle,
				x.Title,
				x.Type,
				ClientId = x.SubjectId,
				x.HtmlBody,
				HasSeen = (lastRead >= x.DateTime)
			});

		loadOptions.PrimaryKey = new[] { "Id" };
		loadOptions.PaginateViaPrimaryKey = true;

		loadOptions.TrimFilter();

		var loaded = await DataSourceLoader.LoadAsync(
			announcements, loadOptions);

		// return JSON even if it's a null or string result
		return new JsonResult(loaded);
	}


	// GET /api/v1/announcements/:id
	[HttpGet("announcements/{id}")]
	[AutoWrapIgnore]
	public async Task<IActionResult> GetAnnouncement([FromRoute] string id)
	{
		var announcement = _announcementService.GetAnnouncement(id);

		if (announcement == null)
			throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);

		var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
		var userId = userInfo.UserName;

		if (announcement.SubjectId != null &&
			announcement.SubjectId != userId)	// All cartables, user cartable
			throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);

		return Ok(announcement);
	}


	// GET /api/v1/clients/:clientId/announcements
	[HttpGet("clients/{clientId}/announcements")]
	[AutoWrapIgnore]
	public async Task<IActionResult> GetAnnouncementsFor([FromRoute] string clientId, DataSourceLoadOptions loadOptions, [FromQuery] bool ignoreRead = false)
	{
		VerifyClientId(clientId);

		var lastReadDateTime = await _currentUserSettingsService.GetValueAsync<DateTime?>("last-read");

		var lastRead = lastReadDateTime ?? DateTime.MinValue;

		var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
		var userId = userInfo.UserName;

		var announcements = _announcementService.GetAnnouncementsFor(subject: "client", subjectId: clientId)
														.Union(_announcementService.GetAnnouncementsFor(subject: "client"))
														.Union(_announcementService.GetAnnouncementsFor(subject: "user", subjectId: userId))
			.Select(x => new
			{
				x.Id,
				x.DateTime,
				x.Priority,
				x.PriorityTitle,
				x.Title,
				x.Type,
				ClientId = x.SubjectId,
				x.HtmlBody,
				HasSeen = (lastRead >= x.DateTime)
			});

		if (!ignoreRead)
			await _currentUserSettingsService.SetValueAsync<DateTime?>("last-read", DateTime.Now);

		loadOptions.PrimaryKey = new[] { "Id" };
		loadOptions.Sort = new[] { new DevExtreme.AspNet.Data.SortingInfo { Selector = "DateTime", Desc = true } };

		loadOptions.TrimFilter();

		var loaded = await DataSourceLoader.LoadAsync(
			announcements, loadOptions);

		// return JSON even if it's a null or string result
		return new JsonResult(loaded);
	}


	// GET /api/v1/clients/:clientId/announcements/count
	[HttpGet("clients/{clientId}/announcements/count")]
	[AutoWrapIgnore]
	public async Task<IActionResult> GetAnnouncementsCountFor([FromRoute] string clientId)
	{
		VerifyClientId(clientId);

		var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
		var userId = userInfo.UserName;

		var lastReadDateTime = await _currentUserSettingsService.GetValueAsync<DateTime?>("last-read") ?? DateTime.MinValue;
		var now = DateTime.Now;

		var counter = _announcementService.QueryAnnouncements()
					.Count(x => ((x.Subject == "client" && x.SubjectId == clientId) || 
								 (x.Subject == "user" && x.SubjectId == userId) ||
								 (x.SubjectId == null)) &&									// All cartables
													x.CreatedOn >= lastReadDateTime &&
													x.PublishDateTime <= now &&
													x.IsPublished);

		return Ok(counter);
	}

	// GET /api/v1/clients/:clientId/announcements/:id
	[HttpGet("clients/{clientId}/announcements/{id}")]
	[AutoWrapIgnore]
	public async Task<IActionResult> GetAnnouncementFor([FromRoute] string clientId, [FromRoute] string id)
	{
		VerifyClientId(clientId);

		var announcement = _announcementService.GetAnnouncement(id);

		var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
		var userId = userInfo.UserName;

		if (announcement == null)
			throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);

		if (announcement.SubjectId != null && 
			announcement.SubjectId != clientId && 
			announcement.SubjectId != userId)	// All cartables, client cartable, user cartable
			throw new ApiProblemDetailsException("NotFound", StatusCodes.Status404NotFound);

		return Ok(announcement);
	}
}
