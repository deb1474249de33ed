/*
 * Runs the startup update check against the Update:Version the test server advertises. A newer
 * version is staged in the update folder with an info.json, the running version stages nothing,
 * and an unreachable server leaves an existing folder alone. xUnit makes a new instance for each
 * test and disposes it after. So the constructor and Dispose clear the folder, and Dispose puts
 * the server version and base URL back.
 */
using System.Text.Json.Nodes;
using Analysis.Config;
using Analysis.Services.AutoUpdate;

namespace Analysis.Tests.Update;

public class UpdateCheckTests : IDisposable
{
    private static readonly string InfoPath = Path.Combine(InstallLayout.UpdateDir, "info.json");

    public UpdateCheckTests()
    {
        TestApp.EnsureStarted();
        if (Directory.Exists(InstallLayout.UpdateDir)) Directory.Delete(InstallLayout.UpdateDir, recursive: true);
    }

    public void Dispose()
    {
        // 9.9.0 is the version the first test expects the server to offer.
        TestApp.ServerConfig["Update:Version"] = "9.9.0";
        TestApp.PointUserConfigAt(TestApp.BaseUrl);
        if (Directory.Exists(InstallLayout.UpdateDir)) Directory.Delete(InstallLayout.UpdateDir, recursive: true);
    }

    [Fact]
    public async Task A_newer_version_is_staged_in_update_with_info_json_and_not_downloaded_twice()
    {
        Assert.Equal("9.9.0", await StartupUpdateChecker.CheckAndStageAsync());

        Assert.Equal("new build", File.ReadAllText(Path.Combine(InstallLayout.UpdateDir, "Analysis.dll.txt")));
        var info = JsonNode.Parse(File.ReadAllText(InfoPath))!;
        Assert.Equal("http://127.0.0.1:5080/download/full", (string?)info["fullPackageUrl"]);

        var marker = Path.Combine(InstallLayout.UpdateDir, "marker");
        File.WriteAllText(marker, "kept");
        Assert.Equal("9.9.0", await StartupUpdateChecker.CheckAndStageAsync());
        // The marker survives the second check, so an already staged version is neither downloaded
        // nor cleared again.
        Assert.True(File.Exists(marker));
    }

    [Fact]
    public async Task The_running_version_stages_nothing()
    {
        // Offering the assembly's own version means there is nothing to update.
        TestApp.ServerConfig["Update:Version"] = typeof(StartupUpdateChecker).Assembly.GetName().Version!.ToString();

        Assert.Null(await StartupUpdateChecker.CheckAndStageAsync());
        Assert.False(Directory.Exists(InstallLayout.UpdateDir));
    }

    [Fact]
    public async Task An_unreachable_server_leaves_update_untouched()
    {
        Directory.CreateDirectory(InstallLayout.UpdateDir);
        File.WriteAllText(InfoPath, "{\"version\":\"1.5.0\"}");
        TestApp.PointUserConfigAt("http://127.0.0.1:9/");

        await StartupUpdateChecker.RunAsync();

        // Only the earlier info.json is left, with its content unchanged.
        Assert.Equal(["info.json"], Directory.GetFiles(InstallLayout.UpdateDir).Select(Path.GetFileName));
        Assert.Equal("{\"version\":\"1.5.0\"}", File.ReadAllText(InfoPath));
    }
}
