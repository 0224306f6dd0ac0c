using Dalrerix.Shared.Services;

namespace Dalrerix.Maui.Services;

/// <summary>
/// Writes the file to the cache folder and hands it to the share sheet, where the user keeps it.
/// </summary>
public sealed class MauiFileSaveService : IFileSaveService
{
    public async Task SaveAsync(string fileName, string contentType, byte[] content)
    {
        // A file with the same name replaces the earlier copy in the cache folder.
        string path = Path.Combine(FileSystem.CacheDirectory, fileName);
        // The whole file is written before the share sheet reads it from this path.
        await File.WriteAllBytesAsync(path, content);
        await Share.RequestAsync(new ShareFileRequest { Title = fileName, File = new ShareFile(path, contentType) });
    }
}
