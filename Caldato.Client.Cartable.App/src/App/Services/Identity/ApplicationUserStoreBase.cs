/*
 * Defines a base user store for ASP.NET Core Identity whose concrete members only read or write
 * fields of the AppUser object in memory and return an already completed task. Create, delete,
 * update, the find methods and the claim methods are abstract, so anything set through the
 * accessors reaches storage only when a subclass's CreateAsync or UpdateAsync is called
 * afterwards. The private _disposed flag is shared state: every concrete accessor checks it first
 * through ThrowIfDisposed. None of the concrete accessors reads its CancellationToken. Phone
 * number calls map onto the user's MobileNumber and MobileNumberConfirmed fields.
 */
using Microsoft.AspNetCore.Identity;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Caldato.Client.Cartable.App.App.Services.Identity;

public abstract class ApplicationUserStoreBase : IApplicationUserStore
{
    /// <summary>
    /// Set once by Dispose(bool) and never cleared, so after disposal every concrete accessor here
    /// throws ObjectDisposedException; whether the abstract members check it is up to the subclass.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Persistence is left to the subclass, which decides how a user is stored and found and what
    /// IdentityResult it reports.
    /// </summary>
    public abstract Task<IdentityResult> CreateAsync(AppUser user,
        CancellationToken cancellationToken = new CancellationToken());

    public abstract Task<IdentityResult> DeleteAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken());
    public abstract Task<IdentityResult> UpdateAsync(AppUser user, CancellationToken cancellationToken);
    public abstract Task<AppUser> FindByIdAsync(string userId, CancellationToken cancellationToken = new CancellationToken());
    public abstract Task<AppUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken = new CancellationToken());

    /// <summary>
    /// The value is stored exactly as passed; hashing happens before this call, not here.
    /// </summary>
    public Task SetPasswordHashAsync(AppUser user, string passwordHash, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.PasswordHash = passwordHash;
        return Task.FromResult(0);
    }

    public Task<string> GetPasswordHashAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.PasswordHash);
    }

    /// <summary>
    /// Whitespace counts as no password, so a hash of null, "" or "   " all give false.
    /// </summary>
    public Task<bool> HasPasswordAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(!string.IsNullOrWhiteSpace(user.PasswordHash));
    }

    public Task SetEmailAsync(AppUser user, string email, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.Email = email;
        return Task.FromResult(0);
    }

    public Task<string> GetEmailAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.Email);
    }

    public Task<bool> GetEmailConfirmedAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.EmailConfirmed);
    }

    public Task SetEmailConfirmedAsync(AppUser user, bool confirmed, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.EmailConfirmed = confirmed;
        return Task.FromResult(0);
    }

    public Task<string> GetNormalizedEmailAsync(AppUser user, CancellationToken cancellationToken)
    {
        ThrowIfDisposed();
        return Task.FromResult(user.NormalizedEmail);
    }

    public Task SetNormalizedEmailAsync(AppUser user, string normalizedEmail, CancellationToken cancellationToken)
    {
        ThrowIfDisposed();
        user.NormalizedEmail = normalizedEmail?.ToUpper();
        return Task.FromResult(0);
    }

    /// <summary>
    /// Identity's phone number is read from MobileNumber, so both names refer to one field.
    /// </summary>
    public Task<string> GetPhoneNumberAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.MobileNumber);
    }

    public Task<bool> GetPhoneNumberConfirmedAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.MobileNumberConfirmed);
    }

    public Task SetPhoneNumberAsync(AppUser user, string phoneNumber, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.MobileNumber = phoneNumber;
        return Task.FromResult(0);
    }

    public Task SetPhoneNumberConfirmedAsync(AppUser user, bool confirmed, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.MobileNumberConfirmed = confirmed;
        return Task.FromResult(0);
    }

    public Task<string> GetSecurityStampAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.SecurityStamp);
    }

    public Task SetSecurityStampAsync(AppUser user, string stamp, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.SecurityStamp = stamp;
        return Task.FromResult(0);
    }

    public Task<int> GetAccessFailedCountAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.AccessFailedCount);
    }

    public Task<bool> GetLockoutEnabledAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.LockoutEnabled);
    }

    public Task<DateTimeOffset?> GetLockoutEndDateAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.LockoutEndDate);
    }

    /// <summary>
    /// The count is raised on the in-memory user and the new value is returned; a count of 2
    /// becomes 3 and 3 is returned, but it stays unsaved until UpdateAsync runs.
    /// </summary>
    public Task<int> IncrementAccessFailedCountAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.AccessFailedCount++;
        return Task.FromResult(user.AccessFailedCount);
    }

    /// <summary>
    /// Resets only the counter; LockoutEndDate is left as it is.
    /// </summary>
    public Task ResetAccessFailedCountAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.AccessFailedCount = 0;
        return Task.FromResult(0);
    }

    public Task SetLockoutEnabledAsync(AppUser user, bool enabled, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.LockoutEnabled = enabled;
        return Task.FromResult(0);
    }

    /// <summary>
    /// Passing null clears the lockout end date on the user.
    /// </summary>
    public Task SetLockoutEndDateAsync(AppUser user, DateTimeOffset? lockoutEnd, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.LockoutEndDate = lockoutEnd;
        return Task.FromResult(0);
    }

    public Task<string> GetNormalizedUserNameAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.NormalizedUserName);
    }

    /// <summary>
    /// The user's Id is turned into text with ToString, so the key comes back as a string whatever
    /// its type.
    /// </summary>
    public Task<string> GetUserIdAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.Id.ToString());
    }

    public Task<string> GetUserNameAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        return Task.FromResult(user.UserName);
    }

    /// <summary>
    /// The normalized name is upper-cased again, with null kept as null.
    /// </summary>
    public Task SetNormalizedUserNameAsync(AppUser user, string normalizedName, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.NormalizedUserName = normalizedName?.ToUpper();
        return Task.FromResult(0);
    }

    /// <summary>
    /// The user name itself is stored upper-cased, so "ali" set here is read back by
    /// GetUserNameAsync as "ALI".
    /// </summary>
    public Task SetUserNameAsync(AppUser user, string userName, CancellationToken cancellationToken = new CancellationToken())
    {
        ThrowIfDisposed();
        user.UserName = userName?.ToUpper();
        return Task.FromResult(0);
    }


    public abstract Task<AppUser> FindByEmailAsync(string email, CancellationToken cancellationToken = new CancellationToken());

    public abstract Task<List<AppUser>> FindByPhoneNumberAsync(string mobile, CancellationToken cancellationToken = new CancellationToken());

    /// <summary>
    /// Runs the disposal logic once and then stops the garbage collector from calling a finalizer
    /// for this object.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A second call returns at once. An override that skips base.Dispose leaves _disposed false,
    /// and the accessors then keep working after disposal.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }

    /// <summary>
    /// The exception carries the runtime type name, so the message names the concrete subclass
    /// rather than this base class.
    /// </summary>
    protected void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }
    }

    /// <summary>
    /// Claim storage is abstract and is left to the subclass.
    /// </summary>
    public abstract Task<IList<Claim>> GetClaimsAsync(AppUser user, CancellationToken cancellationToken);
    public abstract Task AddClaimsAsync(AppUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken);
    public abstract Task ReplaceClaimAsync(AppUser user, Claim claim, Claim newClaim, CancellationToken cancellationToken);
    public abstract Task RemoveClaimsAsync(AppUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken);
    public abstract Task<IList<AppUser>> GetUsersForClaimAsync(Claim claim, CancellationToken cancellationToken);

}
