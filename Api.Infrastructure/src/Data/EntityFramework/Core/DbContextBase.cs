/*
 * Base context that runs the audit stamping in FillAuditFields before handing off to EF's own
 * save. The parameterless SaveChanges overloads of DbContext call these bool overloads, so every
 * save on a derived context passes through the stamping step. The stamping step reads the user
 * once per save and applies one timestamp to all affected rows.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Api.Infrastructure.Security.Auth;
using Microsoft.EntityFrameworkCore;

namespace Api.Infrastructure.Data.EntityFramework.Core;

/// <summary>
/// Stamps the audit fields of added and modified SimpleAuditableEntity rows with the current user
/// and time before saving. Without a signed-in user the name fields are empty.
/// </summary>
public abstract class DbContextBase<TContext> : DbContext where TContext : DbContext
{
    private readonly ICurrentUserInfoAccessor _currentUserInfoAccessor;

    protected DbContextBase(DbContextOptions<TContext> options, ICurrentUserInfoAccessor currentUserInfoAccessor, IServiceProvider serviceProvider)
        : base(options)
    {
        _currentUserInfoAccessor = currentUserInfoAccessor;
        ServiceProvider = serviceProvider;
    }

    protected IServiceProvider ServiceProvider { get; }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // The synchronous save blocks on the async stamping step, because FillAuditFields may
        // await the user lookup.
        FillAuditFields().GetAwaiter().GetResult();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        await FillAuditFields();
        return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private async Task FillAuditFields()
    {
        // Entries<SimpleAuditableEntity> includes every tracked entity derived from that type, and
        // the filter skips unchanged and deleted rows.
        var entries = ChangeTracker.Entries<SimpleAuditableEntity>()
                                   .Where(x => x.State is EntityState.Added or EntityState.Modified)
                                   .ToList();
        // Returning early avoids the user lookup when nothing auditable is being saved.
        if (entries.Count == 0)
        {
            return;
        }

        var user = _currentUserInfoAccessor == null ? null : await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
        var userName = user?.UserName ?? string.Empty;
        // The display name falls back to the user name, so user "u1" with no display name gets
        // "u1" in both fields.
        var displayName = user?.UserDisplayName ?? userName;
        // One local-time timestamp is taken for the whole save, so every row stamped in it gets
        // the same value.
        var now = DateTime.Now;

        foreach (var entry in entries)
        {
            // Created fields are set only on insert, so modified rows keep their stored creator
            // and creation time.
            if (entry.State == EntityState.Added)
            {
                entry.Entity.CreatedBy = userName;
                entry.Entity.CreatedByDisplayName = displayName;
                entry.Entity.CreatedOn = now;
            }

            entry.Entity.LastModifiedBy = userName;
            entry.Entity.LastModifiedByDisplayName = displayName;
            entry.Entity.LastModifiedOn = now;
        }
    }
}
