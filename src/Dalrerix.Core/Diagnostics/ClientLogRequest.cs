using System.Collections.Generic;

namespace Dalrerix.Core.Diagnostics
{
    // The wire shape the apps post: one device, one batch of captured problems.
    // A hostile or buggy client can post anything, so a request is checked with
    // ClientLogRules.IsAcceptable and cleaned with ClientLogRules.Clean.
    public sealed record ClientLogRequest(ClientInfo Client, IReadOnlyList<ClientLogEntry> Entries);
}
