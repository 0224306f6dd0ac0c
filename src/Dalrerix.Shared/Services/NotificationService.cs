/*
 * Broadcasts user messages: each method raises Raised with its text and its kind, and does nothing
 * when no handler is subscribed.
 */
namespace Dalrerix.Shared.Services;

public sealed class NotificationService
{
    public event Action<string, NotificationKind>? Raised;

    public void Success(string message) => Raised?.Invoke(message, NotificationKind.Success);
    public void Info(string message) => Raised?.Invoke(message, NotificationKind.Info);
    public void Warning(string message) => Raised?.Invoke(message, NotificationKind.Warning);
    public void Error(string message) => Raised?.Invoke(message, NotificationKind.Error);
}
