namespace Dalrerix.Core.Accounts;

/// <summary>
/// The basic account profile: the stable Entra object id with the display name and email last seen for it.
/// </summary>
public sealed record UserProfile(Guid ObjectId, string Name, string Email, DateTimeOffset FirstSignIn, DateTimeOffset LastSignIn);
