// Stand-in for .NET MAUI's Share: the shared file is kept in ~/Downloads, and where is printed.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public static class Share
{
    /// <summary>
    /// Title is ignored here, while MAUI shows it on its share dialog.
    /// </summary>
    public static Task RequestAsync(ShareFileRequest request)
    {
        string folder = Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")).FullName;
        string target = Path.Combine(folder, Path.GetFileName(request.File!.FullPath));
        File.Copy(request.File.FullPath, target, overwrite: true);
        Console.WriteLine($"Gespeichert: {target}");
        return Task.CompletedTask;
    }
}

public class ShareFileRequest
{
    public string? Title { get; set; }

    public ShareFile? File { get; set; }
}

public class ShareFile(string fullPath, string contentType)
{
    public string FullPath { get; } = fullPath;

    public string ContentType { get; } = contentType;
}
