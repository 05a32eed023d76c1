/*
 * Checks how Auth keeps sign-in state on disk, through TestAuth, in a temporary folder that each
 * test gets new and that Dispose deletes with everything in it. Tests write cache files by name
 * and then call ConnectToAzure, DeleteTokenCacheFile or the static ClearTokenCacheFiles. They then
 * check which files are left and what was logged. The last test builds unsigned tokens with
 * TestAuth.Jwt and checks the claims that UserFromClaims reads from them.
 */
using Telbevex.MSALInterop;
using Xunit;

namespace Telbevex.Tests.Session;

/// <summary>The token cache file is one static path, so these run one at a time.</summary>
[Collection("MSAL token cache")]
public class SignInCacheTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own folder and
    /// never sees another test's files.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("sess").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public async Task Unreadable_cache_file_is_removed_and_silent_sign_in_without_account_reports_not_signed_in()
    {
        string cache = Path.Combine(dir, "admincache.bin3");
        // The test expects these bytes to be treated as an unreadable cache: the file must be gone
        // after the call, and the extended login result must say so.
        File.WriteAllBytes(cache, new byte[] { 1, 2, 3, 4 });
        var auth = new TestAuth(Auth.AppContext.AdminClient, dir);

        // Per the test name this is a silent attempt with no account. It must return false without
        // reaching the interactive step, which throws in TestAuth.
        bool signedIn = await auth.ConnectToAzure(true, null);

        Assert.False(signedIn);
        Assert.False(File.Exists(cache));
        Assert.Contains("could not be read", File.ReadAllText(Path.Combine(dir, "LoginResultExtended.txt")));
    }

    [Fact]
    public void Sign_out_deletes_only_this_contexts_file_and_contexts_without_file_cache_touch_nothing()
    {
        // The test expects AdminClient to use admincache.bin3 and DesktopClient_AE to use
        // msalcache2.bin3.
        string admin = Path.Combine(dir, "admincache.bin3"), desktop = Path.Combine(dir, "msalcache2.bin3");
        File.WriteAllText(admin, "x");
        File.WriteAllText(desktop, "x");

        var adminAuth = new TestAuth(Auth.AppContext.AdminClient, dir);
        Assert.True(adminAuth.DeleteTokenCacheFile());
        Assert.False(File.Exists(admin));
        Assert.True(File.Exists(desktop));

        var mobile = new TestAuth(Auth.AppContext.MobileClient, dir);
        Assert.False(mobile.UsesFileCache);
        // The mobile context reports no file cache, yet deleting still returns true and leaves the
        // desktop file in place.
        Assert.True(mobile.DeleteTokenCacheFile());
        Assert.True(File.Exists(desktop));

        var desk = new TestAuth(Auth.AppContext.DesktopClient_AE, dir);
        Assert.True(desk.DeleteTokenCacheFile());
        Assert.False(File.Exists(desktop));
    }

    [Fact]
    public void Clearing_the_folder_removes_only_sign_in_files()
    {
        File.WriteAllText(Path.Combine(dir, "msalcache2.bin3"), "x");
        File.WriteAllText(Path.Combine(dir, "other.bin3"), "x");
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "x");

        // Every .bin3 file is expected to be cleared, including one named other.bin3, while the
        // .txt file stays.
        var (cleared, failed) = Auth.ClearTokenCacheFiles(dir);

        Assert.Equal(new[] { "msalcache2.bin3", "other.bin3" }, cleared.OrderBy(x => x));
        Assert.Empty(failed);
        Assert.True(File.Exists(Path.Combine(dir, "notes.txt")));
        // A folder that doesn't exist yields an empty cleared list rather than an exception.
        var (none, _) = Auth.ClearTokenCacheFiles(Path.Combine(dir, "missing"));
        Assert.Empty(none);
    }

    [Fact]
    public void Claims_are_read_from_the_token()
    {
        var b2c = new UserFromClaims(TestAuth.Jwt(
            "{\"iss\":\"https://issuer/\",\"oid\":\"o-1\",\"name\":\"Ann Lee\",\"given_name\":\"Ann\",\"family_name\":\"Lee\",\"emails\":[\"ann@x.test\",\"b@x.test\"]}"));
        // With an emails array, the first entry becomes email_str.
        Assert.Equal(("ann@x.test", "Ann Lee", "Ann", "Lee", "https://issuer/", "o-1"),
            (b2c.email_str, b2c.display_name, b2c.given_name, b2c.family_name, b2c.iss, b2c.oid));
        Assert.Contains("ann@x.test", b2c.ToString());

        var single = new UserFromClaims(TestAuth.Jwt("{\"sub\":\"s-2\",\"email\":\"c@x.test\"}"));
        // Without oid, the sub claim fills oid, and a single email claim fills email_str.
        Assert.Equal(("c@x.test", "s-2"), (single.email_str, single.oid));
        Assert.Null(new UserFromClaims(TestAuth.Jwt("{\"oid\":\"o\"}")).email_str);
    }
}
