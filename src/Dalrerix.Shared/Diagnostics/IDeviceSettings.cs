namespace Dalrerix.Shared.Diagnostics;

/// <summary>
/// Kleiner Schlüssel-Wert-Speicher auf dem Gerät.
/// </summary>
public interface IDeviceSettings
{
    /// <summary>
    /// The result is nullable; callers must handle a key with no value.
    /// </summary>
    Task<string?> GetAsync(string key);

    Task SetAsync(string key, string value);
}
