/*
 * Supplies German labels for Syncfusion controls from one static ResourceManager over the embedded
 * SfResources table, shared by all instances.
 */
using System.Resources;
using Syncfusion.Blazor;

namespace Dalrerix.Shared.Services;

/// <summary>
/// Deutsche Beschriftungen für die Syncfusion-Steuerelemente aus der Ressource
/// Dalrerix.Shared.Resources.SfResources.
/// </summary>
public sealed class SyncfusionGermanLocalizer : ISyncfusionStringLocalizer
{
    private static readonly ResourceManager Resources = new(
        "Dalrerix.Shared.Resources.SfResources",
        typeof(SyncfusionGermanLocalizer).Assembly);

    public ResourceManager ResourceManager => Resources;

    /// <summary>
    /// An unknown key is returned unchanged, so a missing translation shows the key rather than
    /// null.
    /// </summary>
    public string GetText(string key) => Resources.GetString(key) ?? key;
}
