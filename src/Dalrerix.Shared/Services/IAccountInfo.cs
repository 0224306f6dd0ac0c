namespace Dalrerix.Shared.Services;

/// <summary>
/// Angaben zum angemeldeten Konto für die Benutzerleiste.
/// </summary>
public interface IAccountInfo
{
    string DisplayName { get; }

    string Email { get; }

    string SignOutUrl { get; }

    bool IsDemo { get; }
}
