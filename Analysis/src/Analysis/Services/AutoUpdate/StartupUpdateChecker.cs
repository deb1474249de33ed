/*
 * Checks the server for a newer program version, stages its package in the update folder and
 * offers a restart through the starter with --apply. CheckAndStageAsync uses the untokened client
 * and compares against this assembly's version. It writes info.json after extraction, as the
 * marker that skips a repeat download. RunAsync wraps everything, so any failure only logs a
 * warning.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using Analysis.Common.Core;
using Analysis.Config;
using Analysis.Di;
using MainService.Shared.Dtos.Common;
using Serilog;

namespace Analysis.Services.AutoUpdate;

/// <summary>
/// 启动后检查更新：有新版本时下载到 update/，由启动器（Start.exe --apply）在主程序退出后应用
/// </summary>
public static class StartupUpdateChecker
{
    public const string LatestVersionPath = "api/app/latest-version";
    private const string InfoFile = "info.json";

    /// <summary>服务端的最新版本信息</summary>
    private sealed record LatestVersionDto(string Version, string? PackageUrl, string? FullPackageUrl);

    /// <summary>
    /// 检查并暂存更新，暂存后询问是否重启；任何失败只记录日志
    /// </summary>
    public static async Task RunAsync()
    {
        try
        {
            var staged = await CheckAndStageAsync();
            if (staged is not null)
                OfferRestart(staged);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "更新检查失败");
        }
    }

    /// <summary>
    /// 服务端版本比当前程序新时，把升级包解压到 update/ 并写入 info.json（含 fullPackageUrl）。
    /// 返回已暂存的版本号；没有新版本返回 null。该版本已在 update/ 中时不再下载。
    /// </summary>
    public static async Task<string?> CheckAndStageAsync()
    {
        using var client = ServiceLocatorHelper.CreateHttpClient("NoTokenClient");
        // A non-success status or bad JSON throws here and is caught by RunAsync.
        var response = await client.GetFromJsonAsync<ResponseDto<LatestVersionDto>>(LatestVersionPath, JsonConfig.DefaultJsonOptions);
        var latest = response?.Data;
        // An assembly without a version counts as 0.0, so any parseable server version is newer.
        var current = typeof(StartupUpdateChecker).Assembly.GetName().Version ?? new Version(0, 0);
        if (latest is null || !Version.TryParse(latest.Version, out var latestVersion) || latestVersion <= current)
        {
            Log.Information("当前已是最新版本：{Current}", current);
            return null;
        }

        var infoPath = Path.Combine(InstallLayout.UpdateDir, InfoFile);
        // Only the version string is compared, not the extracted files.
        if (File.Exists(infoPath) && JsonNode.Parse(File.ReadAllText(infoPath))?["version"]?.GetValue<string>() == latest.Version)
        {
            Log.Information("新版本 {Version} 已在 update/ 中，无需重复下载", latest.Version);
            return latest.Version;
        }

        var package = await client.GetByteArrayAsync(latest.PackageUrl);
        // Removes an earlier staged version first, so files from two packages never mix.
        if (Directory.Exists(InstallLayout.UpdateDir))
            Directory.Delete(InstallLayout.UpdateDir, recursive: true);
        ZipFile.ExtractToDirectory(new MemoryStream(package), InstallLayout.UpdateDir);
        var info = new JsonObject { ["version"] = latest.Version, ["fullPackageUrl"] = latest.FullPackageUrl };
        // Written last, so a failed download or extraction leaves no matching marker and the next
        // check retries.
        File.WriteAllText(infoPath, info.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        Log.Information("新版本 {Version} 已下载到 update/", latest.Version);
        return latest.Version;
    }

    /// <summary>
    /// 询问是否立即重启：是则启动 Start.exe --apply 并退出主程序
    /// </summary>
    private static void OfferRestart(string version)
    {
        var answer = MessageBox.Show($"新版本 {version} 已下载完成，是否立即重启以完成升级？", "软件更新",
            MessageBoxButton.YesNo, MessageBoxImage.Information);
        if (answer != MessageBoxResult.Yes)
            return;

        // Started before Shutdown, so the starter is already running when this process exits.
        Process.Start(new ProcessStartInfo(InstallLayout.StartExePath, "--apply")
        {
            WorkingDirectory = InstallLayout.InstallRoot,
            UseShellExecute = false
        });
        Application.Current.Shutdown();
    }
}
