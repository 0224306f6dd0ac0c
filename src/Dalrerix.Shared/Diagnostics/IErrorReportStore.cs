namespace Dalrerix.Shared.Diagnostics;

using Dalrerix.Core.Diagnostics;

/// <summary>
/// Hebt gesammelte Fehler auf, bis sie abgeholt werden.
/// </summary>
public interface IErrorReportStore
{
    void Save(IReadOnlyList<ClientLogEntry> entries);

    IReadOnlyList<ClientLogEntry> TakeAll();
}
