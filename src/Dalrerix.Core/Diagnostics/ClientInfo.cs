using System;

namespace Dalrerix.Core.Diagnostics
{
    // The device one captured batch came from. Sent once per batch, not decorated
    // onto every entry: the bundle reads as "this device, these problems" rather
    // than thousands of repeated fields.
    public sealed record ClientInfo(
        string Platform,        // Android | Windows | iOS | macOS | Other
        string AppVersion,
        string? OsVersion,
        string? Device,
        string? Culture,
        string InstallationId,  // per-install Guid: which device, across sessions
        string SessionId);      // per-launch Guid: which sitting
}
