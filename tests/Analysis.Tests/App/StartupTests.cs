/*
 * Checks three things about startup. Starting the test app wires up the services the view models
 * resolve and derives every endpoint option from one base URL. Core configuration validation
 * refuses a blank hub path and non-positive intervals. GetTimeSpan reads a setting in three ways.
 * Only the first test uses the shared app; the other two build their own in-memory configuration.
 */
using Analysis.Common.Core.Token;
using Analysis.Config;
using Analysis.Extensions;
using Analysis.Services;
using Analysis.Services.SignalR;
using MainService.Shared.Apis;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Analysis.Tests.App;

public class StartupTests
{
    [Fact]
    public void Start_joins_configuration_and_services_that_the_view_models_resolve()
    {
        // Get resolves from the started app, so startup has to come first.
        TestApp.EnsureStarted();

        Assert.IsType<TokenService>(TestApp.Get<ITokenService>());
        Assert.IsType<StockSignalRService>(TestApp.Get<IStockSignalRService>());
        Assert.IsType<BroadcastApiClient>(TestApp.Get<IBroadcastApiClient>());
        Assert.IsType<ApiClientService>(TestApp.Get<IApiClientService>());
        Assert.IsType<UserSettingsService>(TestApp.Get<IUserSettingsService>());
        Assert.IsType<WatchlistApiClient>(TestApp.Get<IWatchlistApiClient>());
        Assert.NotNull(TestApp.Get<ILogger<StartupTests>>());
        Assert.NotNull(TestApp.Get<IServiceProvider>());
        Assert.Same(TestApp.Config, TestApp.Get<IConfiguration>());
        Assert.Equal(TestApp.BaseUrl, TestApp.Get<ApiServiceOptions>().BaseUrl);
        Assert.Equal(TestApp.BaseUrl + "hubs/stock", TestApp.Get<StockSignalROptions>().HubUrl);
        Assert.Equal(TestApp.BaseUrl + "api/auth/refresh-token", TestApp.Get<TokenServiceOptions>().RefreshTokenUrl);
        Assert.Equal(new Uri(TestApp.BaseUrl), TestApp.Get<IHttpClientFactory>().CreateClient("NoTokenClient").BaseAddress);
    }

    [Theory]
    [InlineData("SignalR:HubPath", " ", typeof(ArgumentNullException))]
    [InlineData("TokenService:TokenRefreshLeadTimeMinutes", "0", typeof(ArgumentOutOfRangeException))]
    [InlineData("TokenService:RefreshRetryInterval", "-00:00:05", typeof(ArgumentOutOfRangeException))]
    public void ValidateCoreConfig_refuses_a_blank_hub_path_and_non_positive_intervals(string key, string value, Type expected)
    {
        // The indexer form of the initializer lets [key] overwrite the valid hub path, or add a
        // TokenService setting, instead of throwing on a duplicate key. So each case changes
        // exactly one setting.
        var settings = new Dictionary<string, string?>
        {
            ["ApiService:BaseUrl"] = "http://127.0.0.1:5080/",
            ["SignalR:HubPath"] = "hubs/stock",
            ["TokenService:RefreshTokenPath"] = "api/auth/refresh-token",
            [key] = value
        };
        var config = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();

        // Record.Exception gives null when nothing throws, which IsType rejects. IsType also wants
        // the exact exception type, not a subclass.
        Assert.IsType(expected, Record.Exception(() => ConfigurationSetup.ValidateCoreConfig(config)));
    }

    [Fact]
    public void GetTimeSpan_reads_a_default_a_bare_number_in_its_unit_and_a_timespan_text()
    {
        var section = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["T:Bare"] = "90", ["T:Text"] = "00:02:30" })
            .Build().GetSection("T");

        // An absent key returns the default as is. The unit only scales a bare number, so "90" in
        // minutes is 90 minutes, while "00:02:30" parses as text to 150 seconds whatever the unit.
        Assert.Equal(TimeSpan.FromSeconds(7), section.GetTimeSpan("Missing", TimeSpan.FromSeconds(7), TimeSpanUnit.Minutes));
        Assert.Equal(TimeSpan.FromMinutes(90), section.GetTimeSpan("Bare", TimeSpan.Zero, TimeSpanUnit.Minutes));
        Assert.Equal(TimeSpan.FromSeconds(150), section.GetTimeSpan("Text", TimeSpan.Zero, TimeSpanUnit.Seconds));
    }
}
