/*
 * Shows a dialog for an update that was found elsewhere: Show stores the update and makes the
 * dialog visible, and UpdateAsync hides it and then opens that update's download.
 */
namespace Dalrerix.Shared.Components;

using Microsoft.AspNetCore.Components;
using Dalrerix.Shared.Services;

public partial class UpdateDialog
{
    private bool _visible;
    private AvailableUpdate? _update;

    [Inject]
    private AppEnvironment App { get; set; } = default!;

    [Parameter, EditorRequired]
    public UpdateService Updates { get; set; } = default!;

    /// <summary>Zeigt den Dialog für die gefundene neue Version an.</summary>
    public void Show(AvailableUpdate update)
    {
        _update = update;
        _visible = true;
        // Show is called from outside the component's own event handlers, so the component would
        // not re-render on its own.
        StateHasChanged();
    }

    private async Task UpdateAsync()
    {
        _visible = false;

        if (_update is not null)
        {
            await Updates.OpenDownloadAsync(_update);
        }
    }
}
