/*
 * Stores AppUser records and their claims through AppIdentityDbContext as the user store behind
 * ASP.NET Core Identity. Each create, update, delete and claim change stages edits on the shared
 * context and then calls SaveChangesAsync once, so one call's changes are saved together. Lookups
 * by email and name upper-case the argument to match the normalized columns that AppUser's setters
 * fill. Methods returning IdentityResult report Success once the save completes; a failing save
 * surfaces as an exception rather than a failed result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Stores
{
    public class AppUserEntityFrameworkStore : ApplicationUserStoreBase
    {
        private readonly AppIdentityDbContext dbContext;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public AppUserEntityFrameworkStore(AppIdentityDbContext dbContext,IHttpContextAccessor httpContextAccessor)
        {
            this.dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
            // Exposes the context's user set as a queryable, so queries on Users run against the
            // database.
            Users = this.dbContext.Users;
        }

        public override async Task<IdentityResult> CreateAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken()
        )
        {
           
            // The entity is only tracked here; nothing is written until SaveChangesAsync.
            dbContext.Users.Add(user);
            await dbContext.SaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        public override async Task<IdentityResult> DeleteAsync(AppUser user, CancellationToken cancellationToken = new CancellationToken()
        )
        {
            dbContext.Users.Remove(user);
            await dbContext.SaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        public override Task<AppUser> FindByEmailAsync(string email,CancellationToken cancellationToken = new CancellationToken()
        )
        {
            // Upper-cases the argument to match NormalizedEmail, which the Email setter fills the
            // same way. With duplicate emails the first row found is returned.
            return dbContext.Users.FirstOrDefaultAsync(x => x.NormalizedEmail == email.ToUpper(),cancellationToken);
        }

        public override Task<AppUser> FindByIdAsync(string userId, CancellationToken cancellationToken = new CancellationToken()
        )
        {
            // SingleOrDefaultAsync throws if more than one user shares the id.
            return dbContext.Users.SingleOrDefaultAsync(x => x.Id == userId, cancellationToken);
        }

        public override Task<AppUser> FindByNameAsync(string normalizedUserName,CancellationToken cancellationToken = new CancellationToken())
        {
            // The argument is upper-cased again, so a raw user name also matches
            // NormalizedUserName.
            return dbContext.Users.FirstOrDefaultAsync(x => x.NormalizedUserName == normalizedUserName.ToUpper(), cancellationToken);
        }

        public override Task<List<AppUser>> FindByPhoneNumberAsync(string mobile, CancellationToken cancellationToken = new CancellationToken()
        )
        {
            // Returns every user with that exact mobile number, or an empty list when none match.
            return dbContext.Users.Where(x => x.MobileNumber == mobile).ToListAsync(cancellationToken);
        }

        public override async Task<IList<Claim>> GetClaimsAsync(AppUser user, CancellationToken cancellationToken)
        {
            // Runs the query synchronously inside an async method; each stored row becomes a Claim
            // with only type and value.
            return dbContext.UserClaims.Where(x => x.UserId == user.Id).Select(x => new Claim(x.ClaimType, x.ClaimValue))
                .ToList();
        }

        public override async Task AddClaimsAsync(AppUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken
        )
        {
            foreach (var claim in claims)
            {
                // Each claim becomes a new row tied to the user's id; an existing identical claim
                // is not checked, so duplicates can be added.
                dbContext.UserClaims.Add(new AppUserClaim(claim.Type, claim.Value) { UserId = user.Id});
            }

            await dbContext.SaveChangesAsync(cancellationToken);
        }

        public override async Task ReplaceClaimAsync(AppUser user, Claim claim, Claim newClaim, CancellationToken cancellationToken
        )
        {
            // Matches on type and value among this user's claims; First throws when no row
            // matches.
            var item = dbContext.UserClaims.First(x => x.UserId == user.Id && x.ClaimType == claim.Type && x.ClaimValue == claim.Value);
            // Changes the matched row in place, so its key and UserId stay the same; both edits
            // are saved by the single call that follows.
            item.ClaimValue = newClaim.Value;
            item.ClaimType = newClaim.Type;
            await dbContext.SaveChangesAsync(cancellationToken);
        }

        public override async Task RemoveClaimsAsync(AppUser user, IEnumerable<Claim> claims, CancellationToken cancellationToken
        )
        {
            // Find claim in DB to remove
            var userClaims = dbContext.UserClaims.Where(x => x.UserId == user.Id);
            foreach (var claim in claims)
            {
                var itemToRemove = userClaims
                    .FirstOrDefault(x => x.ClaimType == claim.Type && x.ClaimValue == claim.Value);
                // A claim the user does not have is skipped without error.
                if (itemToRemove != null)
                {
                    dbContext.UserClaims.Remove(itemToRemove);
                }
            }

            await dbContext.SaveChangesAsync(cancellationToken);
        }

        public override async Task<IdentityResult> UpdateAsync(AppUser user, CancellationToken cancellationToken)
        {
            // Update marks the whole entity as modified, so every column is written, not just the
            // changed ones.
            dbContext.Users.Update(user);
            await dbContext.SaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        public override async Task<IList<AppUser>> GetUsersForClaimAsync(Claim claim, CancellationToken cancellationToken)
        {
            // Selects users with at least one claim matching both type and value.
            return await dbContext.Users
                .Where(x => x.Claims.Any(c => c.ClaimType == claim.Type && c.ClaimValue == claim.Value))
                .ToListAsync(cancellationToken);
        }

        public IQueryable<AppUser> Users { get; }


        /// <summary>
        /// Current local time on the Persian calendar, as zero-padded year-month-day followed by a
        /// 24-hour time.
        /// </summary>
        private string GetCurrentPersianDateTime()
        {
            DateTime dateTimeNow = System.DateTime.Now;
            PersianCalendar persianCalendar = new PersianCalendar();
            return $"{persianCalendar.GetYear(dateTimeNow):0000}-{persianCalendar.GetMonth(dateTimeNow):00}-{persianCalendar.GetDayOfMonth(dateTimeNow):00} {dateTimeNow:HH:mm:ss}";
        }

        /// <summary>
        /// Same date and time as above with the separators removed, giving a fixed-length digit
        /// string.
        /// </summary>
        private string GetCurrentPersianDateTimeInTimestampFormat()
        {
            DateTime dateTimeNow = System.DateTime.Now;
            PersianCalendar persianCalendar = new PersianCalendar();
            return $"{persianCalendar.GetYear(dateTimeNow):0000}{persianCalendar.GetMonth(dateTimeNow):00}{persianCalendar.GetDayOfMonth(dateTimeNow):00}{dateTimeNow:HHmmss}";
        }
    }
}
