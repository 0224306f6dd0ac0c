// Stands in for Syncfusion Blazor (part Syncfusion.Licensing): the licence registration.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>Takes the licence key and records nothing: the stand-in has no licensed mode.</summary>
    public static void RegisterLicense(string licenseKey)
    {
    }
}
