using Microsoft.JSInterop;

namespace Dalrerix.Shared.Services;

/// <summary>
/// Speichern über den Browser. DotNetStreamReference streamt die Datei an das Skript,
/// ohne alles auf einmal (Base64/byte[]) durch JSInterop zu schieben.
/// </summary>
public sealed class BrowserFileSaveService : IFileSaveService
{
    public BrowserFileSaveService(IJSRuntime js) => _js = js;

    private readonly IJSRuntime _js;

    public async Task SaveAsync(string fileName, string contentType, byte[] content)
    {
        using MemoryStream stream = new(content);
        using DotNetStreamReference streamReference = new(stream);
        // Awaited inside the using scope, because the stream and its reference must stay alive
        // until the script has read them.
        await _js.InvokeVoidAsync("dalrerix.downloadFile", fileName, contentType, streamReference);
    }
}
