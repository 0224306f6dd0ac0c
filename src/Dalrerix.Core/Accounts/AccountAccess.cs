using System.Security.Claims;

namespace Dalrerix.Core.Accounts
{
    /// <summary>
    /// Decides whether an authenticated account may log in at all, using an optional list of
    /// allowed users.
    /// </summary>
    public static class AccountAccess
    {
        /// <summary>
        /// Whether <paramref name="account"/> may log in with the given <paramref name="allowedUsers"/> configuration.
        /// </summary>
        /// <remarks>
        /// An empty or missing list means everyone who can authenticate may log in. With entries,
        /// an account is allowed when its email matches one of them:
        /// exact addresses (<c>"user@firma.example"</c>) or domains (<c>"@firma.example"</c>, also
        /// spelled <c>"*@firma.example"</c>). Comparison is case-insensitive.
        /// </remarks>
        public static bool IsAllowed(UserAccount account, IEnumerable<string>? allowedUsers)
        {
            // The list is checked after normalization, so a list whose entries all lack an '@'
            // also lets everyone log in.
            var entries = Normalize(allowedUsers);
            if (entries.Count == 0)
            {
                return true;
            }

            var email = account.Email;
            return email is not null && entries.Any(entry =>
                entry.StartsWith('@')
                    ? email.EndsWith(entry, StringComparison.OrdinalIgnoreCase)
                    : email.Equals(entry, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Splits the configuration entries into trimmed addresses and domains – each entry may
        /// hold a single address or several separated by commas, semicolons or spaces. Entries
        /// without an '@' are dropped.
        /// </summary>
        public static IReadOnlyList<string> Normalize(IEnumerable<string>? allowedUsers) =>
            (allowedUsers ?? Array.Empty<string>())
                .SelectMany(entry => (entry ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Select(entry => entry.StartsWith("*@", StringComparison.Ordinal) ? entry[1..] : entry)
                .Where(entry => entry.Contains('@'))
                .ToList();
    }
}
