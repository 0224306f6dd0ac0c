/*
 * Keeps string settings in MAUI Preferences behind an async interface. A missing key gives null.
 */
using Dalrerix.Shared.Diagnostics;

namespace Dalrerix.Maui.Services;

/// <summary>Settings kept in the device's preferences.</summary>
public sealed class MauiDeviceSettings : IDeviceSettings
{
    public Task<string?> GetAsync(string key) => Task.FromResult<string?>(Preferences.Get(key, null));

    public Task SetAsync(string key, string value)
    {
        Preferences.Set(key, value);
        return Task.CompletedTask;
    }
}
