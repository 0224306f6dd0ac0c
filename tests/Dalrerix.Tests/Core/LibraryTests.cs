/*
 * Unit tests for core library calls that run outside the app. They cover account allow-lists and
 * reading an account from claims, per-user database files that take over a legacy database, the
 * rules that vet, trim and group client error reports, version ordering, and platform detection
 * from browser strings. Each test builds its inputs directly and often compares tuples, so one
 * assertion checks several fields. The database test works in the directory of a CoreApp created
 * without initializing, with a fixed clock so sign-in times can be predicted.
 */
using System.Security.Claims;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Dalrerix.Core;
using Dalrerix.Core.Accounts;
using Dalrerix.Core.Demo;
using Dalrerix.Core.Diagnostics;
using Dalrerix.Core.Services;
using Dalrerix.Core.Versioning;

namespace Dalrerix.Tests.Core;

/// <summary>Bibliotheksaufrufe ohne Aufrufer in der App: Konten, Benutzerdatenbanken, Fehlerberichte, Versionen.</summary>
public class LibraryTests
{
    [Theory]
    [InlineData(null, "a@x.de", true)]
    [InlineData("ohne-at, ", "a@x.de", true)]
    [InlineData("A@X.de", "a@x.de", true)]
    [InlineData("b@x.de;@firma.example", "u@FIRMA.example", true)]
    [InlineData("*@firma.example", "u@firma.example", true)]
    [InlineData("b@x.de @firma.example", "u@andere.example", false)]
    [InlineData("@firma.example", null, false)]
    public void AccountAccess_allows_listed_addresses_and_domains(string? allowed, string? email, bool expected) =>
        Assert.Equal(expected, AccountAccess.IsAllowed(new UserAccount(Guid.NewGuid(), null, email), allowed is null ? null : [allowed]));

    /// <summary>
    /// ClaimsIdentity counts as authenticated only when an authentication type is set, so 'test' is
    /// passed for an authenticated user and null for an anonymous one.
    /// </summary>
    private static ClaimsPrincipal User(bool authenticated, params (string Type, string Value)[] claims) =>
        new(new ClaimsIdentity(claims.Select(c => new Claim(c.Type, c.Value)), authenticated ? "test" : null));

    [Fact]
    public void UserAccount_is_read_from_the_claims()
    {
        var id = Guid.NewGuid();
        // The expected result is null when the principal is unauthenticated, when the oid claim is
        // the empty Guid, or when there is no oid claim at all, even if a name is present.
        Assert.Null(UserAccount.From(User(false, ("oid", id.ToString()))));
        Assert.Null(UserAccount.From(User(true, ("oid", Guid.Empty.ToString()))));
        Assert.Null(UserAccount.From(User(true, ("name", "Anna"))));

        // The name is expected trimmed, and an address-shaped preferred_username becomes the
        // email.
        var account = UserAccount.From(User(true, ("oid", id.ToString()), ("name", " Anna "), ("preferred_username", "anna@x.de")));
        Assert.Equal(new UserAccount(id, "Anna", "anna@x.de"), account);
        // A preferred_username without '@' gives no email. With no name either, DisplayName falls
        // back to 'Benutzer'.
        var bare = UserAccount.From(User(true, ("oid", id.ToString()), ("preferred_username", "anna")))!;
        Assert.Equal((null, null, "Benutzer"), (bare.Name, bare.Email, bare.DisplayName));
    }

    [Fact]
    public async Task UserDatabases_adopt_the_legacy_database_for_its_owner_and_keep_the_first_sign_in()
    {
        // Only the CoreApp's directory is used here. The legacy file is filled with demo readings
        // dated to CoreApp.Today.
        using var app = new CoreApp(initialize: false);
        var legacy = Path.Combine(app.Directory, "legacy.db");
        await DemoData.WriteAsync(legacy, CoreApp.Today);
        var clock = new CoreApp.FixedClock(CoreApp.Today);
        // UserDatabases keeps user databases under 'users' and knows the legacy path. The fixed
        // clock makes the sign-in timestamps predictable.
        var users = new UserDatabases(Path.Combine(app.Directory, "users"), legacy, clock);
        var stranger = new UserAccount(Guid.NewGuid(), "Bob", "bob@x.de");
        var owner = new UserAccount(Guid.NewGuid(), "Anna", "Anna@X.de");

        // Preparing a database for an account whose email is not the owner email passed in leaves
        // the legacy file where it is.
        var strangerPath = users.Prepare(stranger, "anna@x.de");
        Assert.True(File.Exists(legacy));
        var ownerPath = users.Prepare(owner, " anna@x.de ");
        Assert.False(File.Exists(legacy));
        // A second Prepare for the same account returns the same path.
        Assert.Equal(ownerPath, users.Prepare(owner, "anna@x.de"));

        // Each path gets its own provider over the core services. The stranger's database must
        // have no readings, and the owner's must hold the adopted demo readings.
        foreach (var (path, hasReadings) in new[] { (strangerPath, false), (ownerPath, true) })
        {
            await using var provider = new ServiceCollection().AddDalrerixCore(path).BuildServiceProvider();
            Assert.Equal(hasReadings, (await provider.GetRequiredService<SetupService>().GetStatusAsync()).HasReadings);
        }
        // Pooled SQLite connections would keep the database files open after the providers are
        // disposed, so all pools are cleared here.
        SqliteConnection.ClearAllPools();

        // A second UserDatabases over the same directory, with its clock three days later, records
        // another sign-in. FirstSignIn keeps the first value, and LastSignIn is expected at Today
        // + 3 days + 12 hours, which is noon of the clock's day.
        var first = users.RecordSignIn(owner);
        var later = new UserDatabases(users.Directory, legacy, new CoreApp.FixedClock(CoreApp.Today.AddDays(3))).RecordSignIn(owner);
        Assert.Equal((first.FirstSignIn, CoreApp.Today.AddDays(3).AddHours(12)), (later.FirstSignIn, later.LastSignIn.DateTime));
        // Profile returns the record of the last sign-in. An account that never signed in has no
        // profile.
        Assert.Equal(later, users.Profile(owner.ObjectId));
        Assert.Null(users.Profile(stranger.ObjectId));
    }

    /// <summary>
    /// Every entry is an Error at the Unix epoch with category 'Seite' and exception type
    /// IOException; only the message and the exception text vary.
    /// </summary>
    private static ClientLogEntry Entry(string message, string? exception = null) =>
        new(DateTimeOffset.UnixEpoch, ClientLogLevel.Error, "Seite", message, "IOException", exception);

    [Fact]
    public void ClientLogRules_check_clean_and_group_reports()
    {
        var client = new ClientInfo("android", "1.0", null, null, null, "i", "s");
        // A request is refused when it is null, when it has no entries, or when it has more than
        // MaxEntriesPerRequest entries. One entry is enough.
        Assert.False(ClientLogRules.IsAcceptable(null));
        Assert.False(ClientLogRules.IsAcceptable(new(client, [])));
        Assert.False(ClientLogRules.IsAcceptable(new(client, Enumerable.Repeat(Entry("x"), ClientLogRules.MaxEntriesPerRequest + 1).ToList())));
        Assert.True(ClientLogRules.IsAcceptable(new(client, [Entry("x")])));
        // Platform names are trimmed and matched without regard to case. Anything else, null
        // included, becomes 'Other'.
        Assert.Equal(["Android", "iOS", "Other", "Other"], new[] { " android ", "IOS", "Linux", null }.Select(ClientLogRules.Platform));

        // Line gives null for whitespace and joins lines with a space. When text is too long it
        // keeps limit − 1 characters and adds '…': 'abcdefgh' with 5 gives 'abcd…'.
        Assert.Null(ClientLogRules.Line(" \t", 10));
        Assert.Equal("a b", ClientLogRules.Line("a\nb", 10));
        Assert.Equal("abcd…", ClientLogRules.Line("abcdefgh", 5));
        // Line trims before cutting. Block keeps line breaks but cuts the same way, so both calls
        // give 'abcd…'.
        Assert.Equal(("abcd…", "abcd…"), (ClientLogRules.Line(" abcde fgh", 5), ClientLogRules.Block("abcde\nfgh", 5)));
        Assert.Equal("a\nb\nc\td", ClientLogRules.Block("a\r\nb\rc\td\u0001\n", 20));

        // Clean turns an undefined level into Error, a blank message into '(no message)' and a
        // count below 1 into 1. It cuts a 300-character category down to 200.
        var cleaned = ClientLogRules.Clean(Entry(" ") with { Level = (ClientLogLevel)9, Count = 0, Category = new string('k', 300) });
        Assert.Equal((ClientLogLevel.Error, "(no message)", 1, 200), (cleaned.Level, cleaned.Message, cleaned.Count, cleaned.Category.Length));
        // An empty session id becomes 'unknown'.
        Assert.Equal("unknown", ClientLogRules.Clean(client with { SessionId = "" }).SessionId);

        // The test expects these parts not to split a group: message lines after the first, the
        // exception message after its type, and stack frames after the first. A different first
        // frame does give a different signature.
        var a = Entry("Fehler\nDetail A", "System.IO.IOException\n   at A.B()\n   at C.D()");
        var b = Entry("Fehler\nDetail B", "System.IO.IOException: anders\n   at A.B()\n   at E.F()");
        Assert.Equal(ClientLogRules.Signature(a), ClientLogRules.Signature(b));
        Assert.NotEqual(ClientLogRules.Signature(a), ClientLogRules.Signature(Entry("Fehler", "   at X.Y()")));
    }

    /// <summary>
    /// Each row compares a version and build with another. A higher version wins whatever the
    /// builds. '1.10' is above '1.9.0', so parts compare as numbers. Equal versions fall back to
    /// the build. '1.2.0-beta' is not newer than 1.2.1.
    /// </summary>
    [Theory]
    [InlineData("1.2.0", 5, "1.1.9", 99, true)]
    [InlineData("1.10", 1, "1.9.0", 7, true)]
    [InlineData("1.2.0", 5, "1.2.0", 4, true)]
    [InlineData("1.2.0", 5, "1.2.0", 5, false)]
    [InlineData("1.2.0-beta", 0, "1.2.1", 0, false)]
    public void AppVersionInfo_orders_by_version_then_build(string version, int build, string other, int otherBuild, bool newer) =>
        Assert.Equal(newer, AppVersionInfo.Create(version, build).IsNewerThan(AppVersionInfo.Create(other, otherBuild)));

    [Fact]
    public void AppVersionInfo_tells_release_from_local_builds()
    {
        // Build 42 counts as a release build and appears in parentheses. The test assembly, read
        // through FromAssembly, has build 0, is not a release, and its text is the bare '1.0.0'.
        var release = AppVersionInfo.Create("2.0.0", 42);
        Assert.Equal((true, "2.0.0 (Build 42)"), (release.IsReleaseBuild, release.ToString()));
        var local = AppVersionInfo.FromAssembly(typeof(LibraryTests).Assembly);
        Assert.Equal((false, 0, "1.0.0"), (local.IsReleaseBuild, local.Build, local.ToString()));
    }

    /// <summary>
    /// Platform string and user agent are read together. The Android row has a 'Linux' platform
    /// string yet gives Android, and the Mac row falls to Other. AppKey names an app only for
    /// Windows and Android; iOS and Other get null.
    /// </summary>
    [Theory]
    [InlineData("Win32", "Mozilla/5.0 (Windows NT 10.0; Win64; x64)", ClientPlatform.Windows, "windows")]
    [InlineData("Linux armv8l", "Mozilla/5.0 (Linux; Android 14; Pixel 8)", ClientPlatform.Android, "android")]
    [InlineData("iPhone", "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X)", ClientPlatform.Ios, null)]
    [InlineData("MacIntel", "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit Darwin", ClientPlatform.Other, null)]
    [InlineData("", "", ClientPlatform.Other, null)]
    public void ClientPlatformDetector_recommends_the_matching_app(string platform, string userAgent, ClientPlatform expected, string? key)
    {
        var detected = ClientPlatformDetector.Detect(platform, userAgent);
        Assert.Equal((expected, key), (detected, ClientPlatformDetector.AppKey(detected)));
    }
}
