/*
 * Builds a Microsoft DI container with the bound options, two named HttpClients, the token
 * services and scanned transient classes, then makes Splat's Locator.Current resolve from it and
 * initializes ReactiveUI for WPF. The SignalR and token-service options are single mutable
 * instances: a reload callback overwrites their URL fields in place, so singletons already holding
 * them see the new address. Requests through TokenClient pass through BearerTokenHandler, which
 * asks ITokenService for a token, possibly refreshing it, before each send.
 */
using System.Net.Http.Headers;
using Analysis.Common.Core;
using Analysis.Common.Core.Token;
using Analysis.Config;
using Analysis.Interface;
using Analysis.Services;
using Analysis.Services.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using ReactiveUI.Builder;
using ReactiveUI.Wpf;
using Serilog;
using Splat;
using Splat.Microsoft.Extensions.DependencyInjection;

namespace Analysis.Di;

/// <summary>
/// 服务注册：Microsoft DI 容器 + Splat 定位器 + ReactiveUI
/// </summary>
public static class ServiceRegistration
{
    /// <summary>
    /// 注册全部服务，并让 Splat（Locator.Current）从该容器解析
    /// </summary>
    public static void BuildReactiveUIApp(IConfiguration configuration)
    {
        var services = new ServiceCollection();
        services.AddSingleton(configuration);
        services.AddSingleton(ConfigurationSetup.BindApiServiceOptions(configuration));
        var signalROptions = ConfigurationSetup.BindSignalROptions(configuration);
        var tokenServiceOptions = ConfigurationSetup.BindTokenServiceOptions(configuration);
        // 配置重新加载（启用备用域名）后，Hub 与刷新令牌的完整地址随新的 BaseUrl 更新
        ChangeToken.OnChange(configuration.GetReloadToken, () =>
        {
            // Only these URL fields are copied from a fresh bind; all other option values keep
            // their startup state.
            signalROptions.HubUrl = ConfigurationSetup.BindSignalROptions(configuration).HubUrl;
            tokenServiceOptions.RefreshTokenUrl = ConfigurationSetup.BindTokenServiceOptions(configuration).RefreshTokenUrl;
        });
        // The instances captured by the reload callback are the ones registered here, which is how
        // the in-place update reaches consumers.
        services.AddSingleton(signalROptions);
        services.AddSingleton(tokenServiceOptions);
        services.AddLogging(builder => builder.AddSerilog(dispose: false));

        // BaseUrl is read each time a client is created, so a changed ApiService:BaseUrl (backup domain) applies at once.
        services.AddHttpClient("NoTokenClient", (sp, client) => client.BaseAddress = BaseAddress(sp));
        services.AddTransient<BearerTokenHandler>();
        services.AddHttpClient("TokenClient", (sp, client) => client.BaseAddress = BaseAddress(sp))
            .AddHttpMessageHandler<BearerTokenHandler>();

        services.AddSingleton<IJwtParser, JwtParser>();
        services.AddSingleton<ITokenRefresher, HttpClientTokenRefresher>();
        services.AddSingleton<ITokenService, TokenService>();
        services.AddSingleton<IPasswordEncryptionService, DpapiEncryptionService>();
        services.AddSingleton<IUserSettingsService, UserSettingsService>();
        services.AddSingleton<IStockSignalRService, StockSignalRService>();
        // Every class in this assembly that implements ITransientDependency is registered as
        // transient under each interface it implements, except the marker itself.
        services.Scan(scan => scan.FromAssemblyOf<ITransientDependency>()
            .AddClasses(classes => classes.AssignableTo<ITransientDependency>())
            .AsImplementedInterfaces(type => type != typeof(ITransientDependency))
            .WithTransientLifetime());

        var provider = services.BuildServiceProvider();
        // From here on, Locator.Current.GetService resolves from this provider.
        provider.UseMicrosoftDependencyResolver();
        RxAppBuilder.CreateReactiveUIBuilder().WithWpf().BuildApp();
        Log.Information("服务注册完成");
    }

    /// <summary>
    /// Binds options on every call, so a reloaded BaseUrl takes effect for the next client; a
    /// relative or malformed BaseUrl makes the Uri constructor throw.
    /// </summary>
    private static Uri BaseAddress(IServiceProvider serviceProvider)
        => new(ConfigurationSetup.BindApiServiceOptions(serviceProvider.GetRequiredService<IConfiguration>()).BaseUrl);

    /// <summary>
    /// 为 TokenClient 的请求附加 Bearer 访问令牌
    /// </summary>
    private sealed class BearerTokenHandler(ITokenService tokenService) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // No forced refresh: the token service refreshes only when the token is near expiry,
            // and a null or blank token sends the request without an Authorization header.
            var token = await tokenService.GetAccessTokenAsync();
            if (!string.IsNullOrWhiteSpace(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await base.SendAsync(request, cancellationToken);
        }
    }
}

/// <summary>
/// 从 Splat 定位器取服务的帮助类
/// </summary>
public static class ServiceLocatorHelper
{
    /// <summary>按名称创建 HttpClient（NoTokenClient / TokenClient）</summary>
    public static HttpClient CreateHttpClient(string name)
        => (Locator.Current.GetService<IHttpClientFactory>()
            ?? throw new InvalidOperationException("无法获取 IHttpClientFactory 实例")).CreateClient(name);
}
