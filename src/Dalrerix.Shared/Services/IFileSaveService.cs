/*
 * Hands finished file bytes to a platform-specific save, such as a browser download.
 */
namespace Dalrerix.Shared.Services;

public interface IFileSaveService
{
    Task SaveAsync(string fileName, string contentType, byte[] content);
}
