using System.Collections.Generic;

namespace Api.Infrastructure.Security.Auth.Core
{
    /// <summary>
    /// The claims list is never null when built by CurrentUserInfoAccessor.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Taken from the name claim, not from the identity name.
        /// </summary>
        public string UserDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the claims.
        /// </summary>
        /// <value>The claims.</value>
        public List<UserClaim> Claims { get; set; }
    }
}
