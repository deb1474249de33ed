using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.Json;
using Analysis.Common.Core;
using Analysis.Common.Core.Token;
using Analysis.Config;
using Analysis.Di;
using Analysis.MainProgram.User.Login;
using ApiServer;
using MainService.Shared.Dtos.Auth;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Splat;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Analysis.Tests;

/// <summary>
/// Hosts the API stand-in on 127.0.0.1 and joins the program's services the way App.OnStartup does, once per run.
/// The user configuration file points ApiService:BaseUrl at the stand-in.
/// </summary>
public static class TestApp
{
    public const string AdminName = "admin";
    public const string AdminPassword = "Admin12345";

    private static readonly Lazy<(WebApplication Server, IConfigurationRoot Config)> Started = new(Start);

    public static string PackageFolder { get; } = Path.Combine(Path.GetTempPath(), "analysis-tests-package-" + Environment.ProcessId);
    public static string BaseUrl => Started.Value.Server.Urls.First() + "/";
    public static StandInStore Store => Started.Value.Server.Services.GetRequiredService<StandInStore>();
    public static IConfigurationRoot Config => Started.Value.Config;
    public static IConfiguration ServerConfig => Started.Value.Server.Configuration;

    /// <summary>Starts the stand-in and the program's services (idempotent).</summary>
    public static void EnsureStarted() => _ = Started.Value;

    private static (WebApplication, IConfigurationRoot) Start()
    {
        Directory.CreateDirectory(PackageFolder);
        File.WriteAllText(Path.Combine(PackageFolder, "Analysis.dll.txt"), "new build");
        var server = ApiServerHost.Build(["--urls=http://127.0.0.1:0", $"--Update:PackageFolder={PackageFolder}", "--Update:Version=9.9.0"]);
        server.StartAsync().GetAwaiter().GetResult();

        PointUserConfigAt(server.Urls.First() + "/");
        File.Delete(Path.Combine(InstallLayout.InstallRoot, "config", "usersettings.json"));
        SchedulerProvider.InitializeForTesting(Scheduler.Immediate);
        var config = ConfigurationSetup.BuildConfiguration();
        ConfigurationSetup.ValidateCoreConfig(config);
        ServiceRegistration.BuildReactiveUIApp(config);
        return (server, config);
    }

    /// <summary>Writes the ApiService section into the user configuration file and reloads the configuration.</summary>
    public static void PointUserConfigAt(string baseUrl, bool enableSms = false)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(InstallLayout.UserConfigPath)!);
        File.WriteAllText(InstallLayout.UserConfigPath,
            JsonSerializer.Serialize(new { ApiService = new { BaseUrl = baseUrl, EnableSmsVerification = enableSms } }));
        if (Started.IsValueCreated) Config.Reload();
    }

    public static T Get<T>() => Locator.Current.GetService<T>() ?? throw new InvalidOperationException(typeof(T).Name);

    /// <summary>Registers a fresh user through the register endpoint.</summary>
    public static async Task<string> RegisterUserAsync(string prefix, string password = "Passw0rd1")
    {
        EnsureStarted();
        var userName = prefix + Guid.NewGuid().ToString("N")[..8];
        var result = await AuthApi.PostNoTokenAsync<RegisterRequestDto, RegisterResponseDto>(AuthApi.RegisterPath,
            new RegisterRequestDto { UserName = userName, Password = password, ConfirmPassword = password, Phone = "13812345678" });
        Assert.True(result.Data?.Succeeded, result.Message);
        return userName;
    }

    /// <summary>Signs in through LoginViewModel, with "remember me" off (DPAPI does not run here).</summary>
    public static async Task<LoginResult> SignInAsync(string userName, string password, bool agree = true)
    {
        EnsureStarted();
        using var vm = new LoginViewModel
        {
            UserName = userName,
            Password = PublicHelper.StringToSecureString(password),
            IsAgreeChecked = agree,
            IsRememberChecked = false
        };
        return await vm.LoginCommand.Execute();
    }

    /// <summary>Waits for work that a view model starts without awaiting (up to five seconds).</summary>
    public static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    public static Task SignOutLocallyAsync() => Get<ITokenService>().ClearAllTokensAsync();
}
