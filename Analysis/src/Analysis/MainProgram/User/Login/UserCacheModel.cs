/*
 * Plain settings classes for saved login state: a root object holds the user's credential and
 * login preferences. Both are created up front, so neither is null after construction.
 */
namespace Analysis.MainProgram.User.Login
{
    // 用户登录设置根对象
    public class UserLoginSettings
    {
        // 用户凭证
        public UserCredential CurrentUser { get; set; } = new UserCredential();  // new一个实例，避免 null
        // 记住我及自动登录
        public UserPreferences Settings { get; set; } = new UserPreferences();   // new一个实例，避免 null
    }

    // 用户名密码凭证
    public class UserCredential
    {
        // 用户名
        public string UserName { get; set; } = string.Empty;
        
        // 加密存储的密码（DPAPI）
        public string EncryptedPassword { get; set; } = string.Empty;
    }

    // 登录设置
    public class UserPreferences
    {
        // 默认记住我（首次登录体验优化）：新安装/新用户默认记住密码，降低输入成本；
        // 仅当首次登录且未持久化设置时生效，已有持久化配置不受影响（可手动取消）
        public bool RememberMe { get; set; } = true;
        /// <summary>
        /// Off by default even though RememberMe starts on, so a fresh settings object has
        /// RememberMe set and AutoLogin cleared.
        /// </summary>
        public bool AutoLogin { get; set; } = false;

        // 已读广播进度
        public long LastReadBroadcastId { get; set; } = 0;

        // 设备ID（首次登录时生成，之后一直沿用）
        public string DeviceId { get; set; } = string.Empty;
    }
}
