/*
 * The user's theme choice; System follows the operating system's light or dark setting.
 */
namespace Dalrerix.Shared.Services;

public enum ThemeMode
{
    System,
    Light,
    Dark
}
