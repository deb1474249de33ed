/*
 * Reads and writes the user's login settings as JSON in one file under the install root, using the
 * shared serializer options both ways. LoadAsync never returns null or null sub-objects: a missing
 * file, a corrupt file or a JSON null all fall back to fresh defaults. SaveAsync creates the
 * folder when needed and replaces the whole file.
 */
using System.Text.Json;
using Analysis.Common.Core;
using Analysis.Config;
using Analysis.MainProgram.User.Login;
using Microsoft.Extensions.Logging;

namespace Analysis.Services;

/// <summary>
/// 用户登录设置（记住我、自动登录、已读广播）的读写
/// </summary>
public interface IUserSettingsService
{
    /// <summary>读取设置；文件缺失或损坏时返回默认设置</summary>
    Task<UserLoginSettings> LoadAsync();

    /// <summary>保存设置</summary>
    Task SaveAsync(UserLoginSettings settings);
}

/// <summary>
/// 设置保存在安装目录 config/usersettings.json
/// </summary>
public class UserSettingsService(ILogger<UserSettingsService> logger) : IUserSettingsService
{
    /// <summary>
    /// Recomputed on every access from InstallLayout.InstallRoot, so both methods use the same
    /// location.
    /// </summary>
    private static string SettingsPath => Path.Combine(InstallLayout.InstallRoot, "config", "usersettings.json");

    /// <inheritdoc />
    public async Task<UserLoginSettings> LoadAsync()
    {
        UserLoginSettings? settings = null;
        if (File.Exists(SettingsPath))
        {
            try
            {
                await using var stream = File.OpenRead(SettingsPath);
                // Only JsonException is caught; an I/O error such as a locked file still reaches
                // the caller.
                settings = await JsonSerializer.DeserializeAsync<UserLoginSettings>(stream, JsonConfig.DefaultJsonOptions);
            }
            catch (JsonException ex)
            {
                logger.LogWarning(ex, "用户设置文件损坏，使用默认设置");
            }
        }

        // Covers both a missing file and a file whose whole content is JSON null.
        settings ??= new UserLoginSettings();
        // A saved "currentUser": null (cleared after a password change) comes back as an empty credential.
        settings.CurrentUser ??= new UserCredential();
        // Filled in when the file lacks this object, so callers can read it without null checks.
        settings.Settings ??= new UserPreferences();
        return settings;
    }

    /// <inheritdoc />
    public async Task SaveAsync(UserLoginSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        // File.Create truncates an existing file, so a shorter JSON leaves no old bytes behind.
        await using var stream = File.Create(SettingsPath);
        await JsonSerializer.SerializeAsync(stream, settings, JsonConfig.DefaultJsonOptions);
    }
}
