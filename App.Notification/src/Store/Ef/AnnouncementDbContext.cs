/*
 * EF Core context that exposes the announcements table. Its constructor passes the options,
 * current-user accessor and service provider on to the shared base class.
 */
using System;
using Api.Infrastructure.Data.EntityFramework.Core;
using Api.Infrastructure.Security.Auth;
using App.Notification.Entities;
using Microsoft.EntityFrameworkCore;

namespace App.Notification.Store.Ef;

public class AnnouncementDbContext: DbContextBase<AnnouncementDbContext>
{
    public AnnouncementDbContext(
        DbContextOptions<AnnouncementDbContext> options,
        ICurrentUserInfoAccessor currentUserInfoAccessor,
        IServiceProvider serviceProvider
    ) : base(options, currentUserInfoAccessor, serviceProvider)
    {
    }

    
    public DbSet<AnnouncementEntity> Announcements { get; set; }
}
