/*
 * Claim row linked to an AppUser, with a constructor that sets type and value in one step.
 */
using Microsoft.AspNetCore.Identity;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Entities
{
    public class AppUserClaim : IdentityUserClaim<string>
    {
        public AppUserClaim()
        {
        }


        public AppUserClaim(string claimType, string claimValue)
        {
            this.ClaimType = claimType;
            this.ClaimValue = claimValue;
        }
        /// <summary>
        /// Navigation back to the owning user; AppUser.Claims is the other side of this link.
        /// </summary>
        public virtual AppUser User { get; set; }
    }
}
