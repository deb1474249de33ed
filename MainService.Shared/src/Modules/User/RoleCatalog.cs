/*
 * Maps role codes and membership status codes to display names, and lists the paid membership
 * levels from highest to lowest. Lookups fall back to the code itself, so an unknown code is shown
 * as given instead of failing.
 */
using System.Collections.Generic;

namespace MainService.Shared.Modules.User;

/// <summary>
/// 角色与会员状态目录
/// </summary>
public static class RoleCatalog
{
    /// <summary>会员等级，优先级从高到低</summary>
    public static readonly IReadOnlyList<string> LevelPriority = ["premium_vip", "premium_pro", "premium_standard"];

    /// <summary>
    /// admin and free_user have names but are not in LevelPriority, so only that list decides which
    /// roles count as membership levels.
    /// </summary>
    private static readonly Dictionary<string, string> RoleNames = new()
    {
        ["premium_vip"] = "至尊会员",
        ["premium_pro"] = "专业会员",
        ["premium_standard"] = "标准会员",
        ["admin"] = "管理员",
        ["free_user"] = "免费用户"
    };

    private static readonly Dictionary<string, string> StatusNames = new()
    {
        ["active"] = "生效中",
        ["expired"] = "已过期",
        ["cancelled"] = "已取消"
    };

    /// <summary>角色显示名；未知角色原样返回</summary>
    public static string RoleNameOf(string role) => RoleNames.GetValueOrDefault(role, role);

    /// <summary>会员状态显示名；未知状态原样返回</summary>
    public static string StatusNameOf(string status) => StatusNames.GetValueOrDefault(status, status);
}
