/*
 * Builds the application's layered configuration and turns its sections into option objects.
 * BuildConfiguration layers appsettings.json, an environment-specific file, the per-user file
 * under the install root, and environment variables, with later sources overriding earlier ones.
 * Each Bind method creates a fresh options object. The SignalR and token options build absolute
 * URLs by appending their relative paths to ApiServiceOptions.BaseUrl. ValidateCoreConfig rebinds
 * through these same methods and throws on the first missing or non-positive value.
 */
using Analysis.Common.Core.Token;
using Analysis.Extensions;
using Analysis.Services.SignalR;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace Analysis.Config
{
    [Flags]
    public enum TimeSpanUnit
    {
        Days = 0,
        Hours = 1,
        Minutes = 2,
        Seconds = 4,
        Milliseconds = 8,
    }

    /// <summary>
    /// 应用配置加载统一入口
    /// </summary>
    public static class ConfigurationSetup
    {
        /// <summary>
        /// 构建并返回应用配置实例（核心方法）
        /// </summary>
        /// <returns>配置根实例</returns>
        public static IConfigurationRoot BuildConfiguration()
        {
            try
            {
                // 获取当前运行环境
                var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
                                  ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
                                  ?? "Production";

                // 构建配置（标准化加载顺序，确保优先级正确）
                var config = new ConfigurationBuilder()
                    .SetBasePath(AppContext.BaseDirectory)
                    .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                    .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: true)
                    .AddJsonFile(InstallLayout.UserConfigPath, optional: true, reloadOnChange: false)
                    .AddEnvironmentVariables()
                    .Build();

                // 日志记录：构建完成，无错误时输出
                Log.Information("配置构建完成，当前环境：{Environment}", environment);
                return config;
            }
            catch (FileNotFoundException ex)
            {
                // 容错：指定文件缺失（如appsettings.json），优先提示核心文件
                throw new FileNotFoundException("配置文件缺失：" + ex.FileName + "，请检查应用目录下是否存在该文件", ex);
            }
        }
        /// <summary>
        /// 验证核心配置
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static void ValidateCoreConfig(IConfiguration configuration)
        {
            if (string.IsNullOrWhiteSpace(BindApiServiceOptions(configuration).BaseUrl))
                throw new ArgumentNullException(nameof(ApiServiceOptions.BaseUrl), "appsettings.json中[ApiService:BaseUrl]不能为空，请检查配置");
            if (string.IsNullOrWhiteSpace(BindSignalROptions(configuration).HubPath))
                throw new ArgumentNullException(nameof(StockSignalROptions.HubPath), "appsettings.json中[SignalR:HubPath]不能为空，请检查配置");
            var tokenSection = BindTokenServiceOptions(configuration);
            // An empty RefreshTokenPath would leave RefreshTokenUrl equal to the bare base URL.
            if (string.IsNullOrWhiteSpace(tokenSection.RefreshTokenPath))
                throw new ArgumentNullException(nameof(tokenSection.RefreshTokenPath), "appsettings.json中[TokenService:RefreshTokenPath] 不能为空，请检查配置");
            if (tokenSection.TokenRefreshLeadTimeMinutes <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(tokenSection.TokenRefreshLeadTimeMinutes), "TokenService:TokenRefreshLeadTimeMinutes 不能为负或零，请检查配置");
            if (tokenSection.RefreshRetryInterval <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(tokenSection.RefreshRetryInterval), "TokenService:RefreshRetryInterval 不能为负或零，请检查配置");
        }

        // ==========================
        // 绑定 ApiServiceOptions
        // ==========================
        public static ApiServiceOptions BindApiServiceOptions(IConfiguration configuration)
        {
            var options = new ApiServiceOptions();
            // A missing section leaves the options at their property defaults.
            configuration.GetSection("ApiService").Bind(options);
            
            return options;
        }

        // ==========================
        // 绑定 StockSignalROptions
        // ==========================
        public static StockSignalROptions BindSignalROptions(IConfiguration configuration)
        {
            var options = new StockSignalROptions();
            configuration.GetSection("SignalR").Bind(options);
            var apiOptions = BindApiServiceOptions(configuration);
            options.HubUrl = apiOptions.BaseUrl + options.HubPath;
            return options;
        }

        // ==========================
        // 绑定 TokenServiceOptions
        // ==========================
        public static TokenServiceOptions BindTokenServiceOptions(IConfiguration configuration)
        {
            var options = new TokenServiceOptions();
            var section = configuration.GetSection("TokenService");
            section.Bind(options);
            ApiServiceOptions apiOptions = BindApiServiceOptions(configuration);
            options.RefreshTokenUrl = apiOptions.BaseUrl + options.RefreshTokenPath;
            // Both durations are read again through GetTimeSpan with a unit and a default of 5
            // minutes or 30 seconds, replacing whatever Bind set.
            options.TokenRefreshLeadTimeMinutes = section.GetTimeSpan(nameof(options.TokenRefreshLeadTimeMinutes), TimeSpan.FromMinutes(5), TimeSpanUnit.Minutes);
            options.RefreshRetryInterval = section.GetTimeSpan(nameof(options.RefreshRetryInterval), TimeSpan.FromSeconds(30), TimeSpanUnit.Seconds);
            return options;
        }
    }
}
