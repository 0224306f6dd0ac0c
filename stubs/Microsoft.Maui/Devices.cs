// Stand-in for .NET MAUI's DeviceInfo: this machine's operating system, reported as the platform the
// stand-in takes the place of – WinUI, or Android when MAUI_PLATFORM=Android.
using System.Runtime.InteropServices;

namespace Microsoft.Maui.Devices;

public interface IDeviceInfo
{
    DevicePlatform Platform { get; }

    string VersionString { get; }

    string Manufacturer { get; }

    string Model { get; }
}

public readonly record struct DevicePlatform(string Name)
{
    public static DevicePlatform Android { get; } = new("Android");

    public static DevicePlatform WinUI { get; } = new("WinUI");

    public static DevicePlatform iOS { get; } = new("iOS");

    public static DevicePlatform MacCatalyst { get; } = new("MacCatalyst");

    public override string ToString() => Name;
}

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new ThisMachine();

    public static DevicePlatform Platform => Current.Platform;

    private sealed class ThisMachine : IDeviceInfo
    {
        public DevicePlatform Platform => Environment.GetEnvironmentVariable("MAUI_PLATFORM") == "Android"
            ? DevicePlatform.Android : DevicePlatform.WinUI;

        public string VersionString => Environment.OSVersion.Version.ToString();

        /// <summary>
        /// Always empty here, while MAUI gives the device's manufacturer.
        /// </summary>
        public string Manufacturer => "";

        /// <summary>
        /// The operating system's description fills this here, while MAUI gives the device's model
        /// name.
        /// </summary>
        public string Model => RuntimeInformation.OSDescription;
    }
}
