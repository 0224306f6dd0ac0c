using System.Text.Json;

using Dalrerix.Core.Diagnostics;
using Dalrerix.Shared.Diagnostics;

namespace Dalrerix.Maui.Services;

/// <summary>
/// Keeps the reports of a crash as JSON in the app's data folder until the next start sends them.
/// </summary>
public sealed class FileErrorReportStore : IErrorReportStore
{
    private readonly string path = Path.Combine(FileSystem.AppDataDirectory, "error-reports.json");

    /// <summary>
    /// Overwrites the file, so a later save replaces reports not yet taken.
    /// </summary>
    public void Save(IReadOnlyList<ClientLogEntry> entries) =>
        File.WriteAllText(path, JsonSerializer.Serialize(entries));

    public IReadOnlyList<ClientLogEntry> TakeAll()
    {
        if (!File.Exists(path))
        {
            return [];
        }

        // A file holding JSON null yields an empty list; deleting after reading hands each report
        // out only once.
        List<ClientLogEntry> entries = JsonSerializer.Deserialize<List<ClientLogEntry>>(File.ReadAllText(path)) ?? [];
        File.Delete(path);
        return entries;
    }
}
