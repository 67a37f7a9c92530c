namespace Api.Infrastructure.Security.Auth.Core
{
    /// <summary>
    /// A plain copy of one claim's type and value.
    /// </summary>
    public class UserClaim
    {
        /// <summary>
        /// Gets or sets the claim type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the claim value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }
    }
}
