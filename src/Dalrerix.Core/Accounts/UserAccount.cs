using System.Security.Claims;

namespace Dalrerix.Core.Accounts
{
    /// <summary>
    /// The authenticated user of a request, resolved from the identity claims issued by an ID
    /// provider. Only the stable id, the display name and the email address are captured.
    /// </summary>
    /// <param name="ObjectId">
    /// The stable identifier of the user. Claim: <see cref="ObjectIdClaim"/>.
    /// </param>
    /// <param name="Name">The display name, if the provider issued one. Claim: <see cref="NameClaim"/>.</param>
    /// <param name="Email">The email address, if known. Claim: <see cref="EmailClaim"/>.</param>
    public sealed record UserAccount(Guid ObjectId, string? Name, string? Email)
    {
        /// <summary>Claim type of the stable user id.</summary>
        public const string ObjectIdClaim = "oid";

        /// <summary>Claim type of the display name.</summary>
        public const string NameClaim = "name";

        /// <summary>Claim type of the email address.</summary>
        public const string EmailClaim = "email";

        /// <summary>What to show in the UI: the name if known, otherwise the email, otherwise a placeholder.</summary>
        public string DisplayName => string.IsNullOrWhiteSpace(Name)
            ? Email ?? "Benutzer"
            : Name;

        /// <summary>
        /// Resolves the account from an authenticated principal.
        /// </summary>
        /// <returns>The account, or <c>null</c> when the principal is not authenticated or carries no stable user id.</returns>
        public static UserAccount? From(ClaimsPrincipal? user)
        {
            // A missing or unauthenticated principal yields null, so anonymous requests never get
            // an account.
            if (user?.Identity?.IsAuthenticated != true)
            {
                return null;
            }

            // A missing or unparsable id, and Guid.Empty too, also yields null, so every returned
            // account has a non-empty ObjectId.
            if (!Guid.TryParse(user.FindFirst(ObjectIdClaim)?.Value, out var objectId) || objectId == Guid.Empty)
            {
                return null;
            }

            var email = user.FindFirst(EmailClaim)?.Value;
            if (string.IsNullOrWhiteSpace(email))
            {
                // some providers only issue the login name, which is often an email address
                var login = user.FindFirst("preferred_username")?.Value;
                // Only a login containing '@' is taken as the email. Any other login leaves the
                // email unset.
                if (login is not null && login.Contains('@'))
                {
                    email = login;
                }
            }

            var name = user.FindFirst(NameClaim)?.Value;
            // Blank values become null and the rest are trimmed, so DisplayName's fallbacks only
            // ever see null, never whitespace.
            return new UserAccount(
                objectId,
                string.IsNullOrWhiteSpace(name) ? null : name.Trim(),
                string.IsNullOrWhiteSpace(email) ? null : email.Trim());
        }
    }
}
