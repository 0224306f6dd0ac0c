using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Dalrerix.Core.Diagnostics
{
    // The validation half of the upload endpoint. Pure, synchronous, no clock and
    // no I/O.
    public static class ClientLogRules
    {
        // A batch carries at most this many entries.
        public const int MaxEntriesPerRequest = 20;

        // Deliberately comfortable headroom over the 20-entry batch (a maximal
        // exception is 16k chars).
        public const long MaxRequestBytes = 256L * 1024;

        // Hard per-field caps, in characters. Clean truncates rather than rejects,
        // ending a cut value with an ellipsis (U+2026) that counts towards the cap.
        public const int MaxShortText = 100;     // revisions, device and OS names, session ids
        public const int MaxCategory = 200;      // a ViewModel full name, an exception type
        public const int MaxMessage = 2000;      // the re-thrown exception's head line
        public const int MaxException = 16000;   // head of the stack, the investigable part
        public const int MaxPage = 300;          // a navigation route

        const string Ellipsis = "…";

        // The platforms the apps report; Platform maps anything else to Other.
        public static readonly IReadOnlyList<string> Platforms =
            ["Android", "Windows", "iOS", "macOS"];

        /// <summary>
        /// Rejects a null request or client, an empty or oversized batch, and any null entry.
        /// Nothing is cleaned here.
        /// </summary>
        public static bool IsAcceptable(ClientLogRequest? request) =>
            request is not null
            && request.Client is not null
            && request.Entries is { Count: > 0 and <= MaxEntriesPerRequest } entries
            && entries.All(entry => entry is not null);

        // Whitelisted; anything unrecognised is Other. Not an error: a newer app
        // build may name a platform this build has never heard of.
        public static string Platform(string? value) =>
               Platforms.FirstOrDefault(p => string.Equals(p, value?.Trim(), StringComparison.OrdinalIgnoreCase))
               ?? "Other";

        /// <summary>
        /// Required fields fall back to "unknown"; optional ones stay null when blank.
        /// </summary>
        public static ClientInfo Clean(ClientInfo client) => new(
            Platform: Line(client.Platform, MaxShortText) ?? "unknown",
            AppVersion: Line(client.AppVersion, MaxShortText) ?? "unknown",
            OsVersion: Line(client.OsVersion, MaxShortText),
            Device: Line(client.Device, MaxShortText),
            Culture: Line(client.Culture, MaxShortText),
            InstallationId: Line(client.InstallationId, MaxShortText) ?? "unknown",
            SessionId: Line(client.SessionId, MaxShortText) ?? "unknown");

        /// <summary>
        /// An undefined level becomes Error, and a count of zero or below counts as one occurrence.
        /// </summary>
        public static ClientLogEntry Clean(ClientLogEntry entry) => entry with
        {
            Level = Enum.IsDefined(entry.Level) ? entry.Level : ClientLogLevel.Error,
            Category = Line(entry.Category, MaxCategory) ?? "unknown",
            Message = Line(entry.Message, MaxMessage) ?? "(no message)",
            ExceptionType = Line(entry.ExceptionType, MaxCategory),
            Exception = Block(entry.Exception, MaxException),
            Page = Line(entry.Page, MaxPage),
            Count = Math.Max(1, entry.Count),
        };

        // The dedupe key: level + category + exception type + the first message
        // line + the first stack frame.
        public static string Signature(ClientLogEntry entry) => string.Join('|',
            entry.Level, entry.Category, entry.ExceptionType,
            FirstLine(entry.Message), FirstStackFrame(entry.Exception));

        // One line, printable: control characters become spaces, the rest
        // truncates with an ellipsis. Null or blank is null.
        public static string? Line(string? value, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;

            // One slot over the cap, just enough to see that the value has to be cut.
            StringBuilder builder = new(Math.Min(value.Length, maxLength + 1));
            foreach (char c in value.Trim())
            {
                builder.Append(char.IsControl(c) ? ' ' : c);
                // Copying stops at cap + 1 characters, and Truncate then keeps cap - 1 plus the
                // ellipsis. With cap 100 and 150 input characters the result is 99 characters plus
                // "…".
                if (builder.Length > maxLength) break;
            }

            // The final Trim drops spaces that control characters left at the end.
            return Truncate(builder.ToString(), maxLength).Trim();
        }

        // Exception text keeps its line breaks (NL and TAB survive, CRLF and a lone
        // CR become NL, other control characters are dropped) so the head of a
        // ToString() stack trace stays readable. Null or blank is null.
        public static string? Block(string? value, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;

            // Only the end is trimmed, so leading indentation survives.
            value = value.TrimEnd();
            StringBuilder builder = new(Math.Min(value.Length, maxLength + 1));
            // Same overflow rule as Line: copying stops one character past the cap.
            for (int i = 0; i < value.Length && builder.Length <= maxLength; i++)
            {
                char c = value[i];
                // A CR directly before LF is dropped and the LF emits the break, so CRLF yields
                // one NL.
                if (c == '\r')
                {
                    if (i + 1 >= value.Length || value[i + 1] != '\n')
                        builder.Append('\n');
                }
                else if (c == '\t' || c == '\n' || !char.IsControl(c))
                {
                    builder.Append(c);
                }
            }

            return Truncate(builder.ToString(), maxLength).TrimEnd();
        }

        /// <summary>
        /// Requires maxLength of at least 1; the ellipsis takes the place of the last kept
        /// character.
        /// </summary>
        private static string Truncate(string value, int maxLength) =>
            value.Length <= maxLength
                ? value
                : value[..(maxLength - Ellipsis.Length)] + Ellipsis;

        /// <summary>
        /// Splits into at most two parts, so the rest of the message stays unsplit; null gives an
        /// empty string.
        /// </summary>
        private static string FirstLine(string? value) =>
            value?.Split('\n', 2)[0].Trim() ?? string.Empty;

        // The first `at ...` line of a stack trace; lines that are not frames are
        // skipped, and text without any frame contributes nothing.
        private static string FirstStackFrame(string? exception) =>
            exception?.Split('\n')
                .Select(line => line.Trim())
                .FirstOrDefault(line => line.StartsWith("at ", StringComparison.Ordinal))
            ?? string.Empty;
    }
}
