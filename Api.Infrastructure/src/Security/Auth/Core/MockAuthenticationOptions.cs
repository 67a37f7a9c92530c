/*
 * Holds the claims for mock authentication; the list starts empty.
 */
using System.Collections.Generic;

namespace Api.Infrastructure.Security.Auth.Core
{
    public class MockAuthenticationOptions
    {
        public List<UserClaim> Claims = new List<UserClaim>();
    }
}
