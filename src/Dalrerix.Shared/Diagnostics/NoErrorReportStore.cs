using Dalrerix.Core.Diagnostics;

namespace Dalrerix.Shared.Diagnostics;

/// <summary>
/// Ablage als No-op: nimmt nichts auf und liefert nichts zurück.
/// </summary>
public sealed class NoErrorReportStore : IErrorReportStore
{
    /// <summary>
    /// Always empty, since Save discards every entry it receives.
    /// </summary>
    public IReadOnlyList<ClientLogEntry> TakeAll() => [];

    public void Save(IReadOnlyList<ClientLogEntry> entries)
    {
    }
}
