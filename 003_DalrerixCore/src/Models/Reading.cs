namespace Dalrerix.Core.Models;

/// <summary>How a meter reading entered the system.</summary>
public enum ReadingSource
{
    /// <summary>Typed in by a resident.</summary>
    Manual,

    /// <summary>Loaded from a meter data file.</summary>
    Import,

    /// <summary>Read off a photographed meter face.</summary>
    PhotoOcr
}
