/*
 * Single-method contract: implementations open the given URI and return an awaitable task.
 */
namespace Dalrerix.Shared.Services;

public interface IExternalLauncher
{
    Task OpenAsync(Uri uri);
}
