/*
 * User entity for the identity store. The constructor fills a new id, a random Base32 token seed,
 * a security stamp, a lockout end in the past and the status "basic". The username and email
 * setters keep their normalized upper-case copies in step, and the store's lookups depend on those
 * copies.
 */
using System;
using System.Collections.Generic;

using OtpNet;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Entities
{
    public class AppUser
    {
        public AppUser()
        {
            SetDefaults();
        }
        /// <summary>
        /// Runs on every construction, including construction by a materializer, which then
        /// overwrites these values with loaded ones.
        /// </summary>
        private void SetDefaults()
        {
            Id = Guid.NewGuid().ToString();
            // Twenty random bytes, Base32-encoded so the seed can be stored as text and used by
            // OtpNet.
            var key = KeyGeneration.GenerateRandomKey(20);
            var base32String = Base32Encoding.ToString(key);
            TokenSeed = base32String;
            SecurityStamp = System.Guid.NewGuid().ToString();
            // A lockout end in the past means a new user starts unlocked even though
            // LockoutEnabled is true.
            LockoutEndDate = new DateTimeOffset(new DateTime(2000, 1, 1));
            Status = "basic";
        }
        private string userName;
        private string email;
        public string Id { get; set; }
        /// <summary>
        /// Setting UserName also sets NormalizedUserName; a null name gives a null normalized name,
        /// not an exception.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                NormalizedUserName = value?.ToUpper();
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                NormalizedEmail = value?.ToUpper();
            }
        }

        public bool LockoutEnabled { get; set; } = true;

        public bool EmailConfirmed { get; set; }
      
        public string MobileNumber { get; set; }

        public bool MobileNumberConfirmed { get; set; }

        public string PasswordHash { get; set; }

        public string SecurityStamp { get; set; }

        public string NormalizedUserName { get; set; }

        public string NormalizedEmail { get; set; }

        public string NationalCode { get; set; }

        public DateTimeOffset? LockoutEndDate { get; set; }

        public DateTimeOffset? LastSuccessfullLogin { get; set; }

        public bool MultiFactorAuthenticationEnabled { get; set; }

        public string TokenSeed { get; set; }

        public int AccessFailedCount { get; set; }
        /// <summary>
        /// Read-only alias for UserName.
        /// </summary>
        public string Name => UserName;
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public bool LogonEnabled { get; set; } = true;
        public string Status { get; set; }

        public virtual ICollection<AppUserClaim> Claims { get; set; }
    }
}
