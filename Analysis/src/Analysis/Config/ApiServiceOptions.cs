/*
 * Holds the API service settings bound from configuration, defaulting to the production URL and
 * exposing the base URL in a normalized form.
 */
namespace Analysis.Config
{
    /// <summary>
    /// API 服务配置项 - 绑定 appsettings.json 中 "ApiService" 节点
    /// </summary>
    public class ApiServiceOptions
    {
        public const string DefaultHost = "ai.service-host.example";
        public const string ProductionBaseUrl = $"https://{DefaultHost}/";

        private string _baseUrl = ProductionBaseUrl;
        public string BaseUrl
        {
            get => _baseUrl.TrimEnd('/') + "/";
            set
            {
                // A blank value is rejected here instead of replacing the default.
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException(nameof(BaseUrl), "ApiService BaseUrl 地址不能为空");
                _baseUrl = value;
            }
        }

        /// <summary>
        /// 是否启用短信验证（默认false）
        /// </summary>
        public bool EnableSmsVerification { get; set; } = false;

        /// <summary>
        /// Ticket 轮询间隔（秒）
        /// </summary>
        public int TicketPollSeconds { get; set; } = 3;
    }
}
