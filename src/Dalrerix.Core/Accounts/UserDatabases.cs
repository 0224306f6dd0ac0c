/*
 * Keeps one database file and one JSON profile per user in a single directory, both named by the
 * user's object id. Prepare creates the directory, moves a legacy database into place when the
 * signed-in user is its owner and has no file yet, runs the migration, and then remembers the id
 * so later calls return the path at once. RecordSignIn rewrites the profile and carries over the
 * first sign-in time from any readable earlier profile. Prepare, RecordSignIn and Profile all run
 * under the same lock.
 */
using System.Text.Json;

namespace Dalrerix.Core.Accounts;

/// <summary>Owns one private SQLite database per Entra user. The database Guid is the object id.</summary>
public sealed class UserDatabases(string directory, string legacyDatabase, TimeProvider clock)
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly Lock _lock = new();
    /// <summary>
    /// Ids prepared in this process; the set is not persisted, so after a restart each user is
    /// migrated again on first use.
    /// </summary>
    private readonly HashSet<Guid> _ready = [];

    public string Directory { get; } = Path.GetFullPath(directory);

    public string DatabasePath(Guid objectId) => Path.Combine(Directory, $"{objectId:D}.db");
    public string ProfilePath(Guid objectId) => Path.Combine(Directory, $"{objectId:D}.json");

    /// <summary>Lazily create, adopt, back up and migrate one user's database. Each user is prepared once per process.</summary>
    public string Prepare(UserAccount account, string legacyOwnerEmail)
    {
        var path = DatabasePath(account.ObjectId);
        using var _ = _lock.EnterScope();
        // The check here and the add below happen under one lock, so two concurrent first calls
        // cannot both adopt or migrate.
        if (_ready.Contains(account.ObjectId))
            return path;

        System.IO.Directory.CreateDirectory(Directory);
        // Adoption only runs when no file exists, so an existing user database is never replaced.
        if (!File.Exists(path))
            AdoptLegacyDatabase(account, legacyOwnerEmail, path);

        ServiceCollectionExtensions.MigrateDatabase(path);
        // The id is added only after migration returns; if migration throws, the next call
        // retries.
        _ready.Add(account.ObjectId);
        return path;
    }

    public UserProfile RecordSignIn(UserAccount account)
    {
        using var _ = _lock.EnterScope();

        System.IO.Directory.CreateDirectory(Directory);
        var now = clock.GetUtcNow();
        var file = ProfilePath(account.ObjectId);
        // A missing or malformed profile reads as null, so this sign-in also becomes the first
        // sign-in.
        var firstSignIn = ReadProfile(file)?.FirstSignIn ?? now;
        var profile = new UserProfile(account.ObjectId, account.Name, account.Email, firstSignIn, now);

        // Publish the complete file by renaming a temporary file into place.
        var temporaryFile = file + ".tmp";
        File.WriteAllText(temporaryFile, JsonSerializer.Serialize(profile, Json));
        File.Move(temporaryFile, file, overwrite: true);
        return profile;
    }

    public UserProfile? Profile(Guid objectId)
    {
        using var _ = _lock.EnterScope();

        return ReadProfile(ProfilePath(objectId));
    }

    private void AdoptLegacyDatabase(UserAccount account, string legacyOwnerEmail, string path)
    {
        // All of these must hold: a legacy path is set, the owner email is not blank, the account
        // email matches it ignoring case after trimming, and the legacy file exists.
        if (string.IsNullOrWhiteSpace(legacyDatabase) || string.IsNullOrWhiteSpace(legacyOwnerEmail)
            || account.Email is null || !account.Email.Equals(legacyOwnerEmail.Trim(), StringComparison.OrdinalIgnoreCase)
            || !File.Exists(legacyDatabase))
            return;

        // The owner's current database keeps all residents and readings when the identity is introduced.
        foreach (var suffix in new[] { "-wal", "-shm" })
            if (File.Exists(legacyDatabase + suffix)) File.Move(legacyDatabase + suffix, path + suffix);
        File.Move(legacyDatabase, path);
    }

    private static UserProfile? ReadProfile(string file)
    {
        // Only JsonException is caught; file read errors still propagate.
        try { return File.Exists(file) ? JsonSerializer.Deserialize<UserProfile>(File.ReadAllText(file), Json) : null; }
        catch (JsonException) { return null; }
    }
}
