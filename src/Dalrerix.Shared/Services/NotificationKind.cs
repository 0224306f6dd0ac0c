namespace Dalrerix.Shared.Services;

/// <summary>
/// Art einer kurzlebigen Rückmeldung.
/// </summary>
public enum NotificationKind
{
    Success,
    Info,
    Warning,
    Error,
}
