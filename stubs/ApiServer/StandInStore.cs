// Stand-in for the product's API server: answers only the paths the client calls, from in-memory state.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using MainService.Shared.Dtos.Admin;
using MainService.Shared.Dtos.Member;
using MainService.Shared.Dtos.Ticket;
using MainService.Shared.Modules.User;

namespace ApiServer;

/// <summary>内存中的用户（密码为明文，仅供替身使用）</summary>
public sealed class UserRecord
{
    public long Id { get; init; }
    public required string UserName { get; init; }
    public required string Password { get; set; }
    public string Phone { get; init; } = string.Empty;
    public string? Email { get; init; }
    /// <summary>保存的角色（admin、free_user 或会员等级）</summary>
    public List<string> Roles { get; } = [];
    /// <summary>会员记录（均为手动开通）</summary>
    public List<MembershipRecord> Memberships { get; } = [];
    public string? RefreshToken { get; set; }
}

/// <summary>一条会员记录</summary>
public sealed record MembershipRecord(string MembershipType, DateTime StartAt, DateTime EndAt);

/// <summary>
/// 替身的全部内存状态：用户、短信验证码、工单。会员只能由测试调用 <see cref="GrantMembership"/> 开通，没有 HTTP 接口。
/// </summary>
public sealed class StandInStore(IConfiguration config)
{
    private readonly Lock _gate = new();
    private readonly List<Ticket> _tickets = [];
    /// <summary>
    /// Codes are only ever overwritten by a newer one for the same phone, never removed or timed
    /// out, so a code stays usable for any number of registrations even though the register failure
    /// message mentions expiry.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _smsCodes = new();
    private readonly List<UserRecord> _users =
    [
        new() { Id = 1, UserName = config["Admin:UserName"] ?? "admin", Password = config["Admin:Password"] ?? "Admin12345", Roles = { "admin" } }
    ];

    /// <summary>每个手机号最近一次发送的验证码</summary>
    public IReadOnlyDictionary<string, string> SmsCodes => _smsCodes;

    /// <summary>按用户名查找（不区分大小写）</summary>
    public UserRecord? FindUser(string userName)
    {
        lock (_gate) return _users.Find(u => u.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>按编号查找</summary>
    public UserRecord? FindUser(long id)
    {
        lock (_gate) return _users.Find(u => u.Id == id);
    }

    /// <summary>测试专用：为用户开通会员（从现在起 days 天），加入等级角色并去掉 free_user</summary>
    public void GrantMembership(string userName, string membershipType, int days)
    {
        if (!RoleCatalog.LevelPriority.Contains(membershipType)) throw new ArgumentException($"未知的会员类型：{membershipType}");
        lock (_gate)
        {
            var user = FindUser(userName) ?? throw new ArgumentException($"用户不存在：{userName}");
            var now = DateTime.UtcNow;
            user.Memberships.Add(new MembershipRecord(membershipType, now, now.AddDays(days)));
            if (!user.Roles.Contains(membershipType)) user.Roles.Add(membershipType);
            user.Roles.Remove("free_user");
        }
    }

    /// <summary>新建用户（角色 free_user，无会员）；用户名已存在时为 null</summary>
    internal UserRecord? AddUser(string userName, string password, string phone, string? email)
    {
        lock (_gate)
        {
            if (FindUser(userName) is not null) return null;
            var user = new UserRecord { Id = _users.Count + 1, UserName = userName, Password = password, Phone = phone, Email = email, Roles = { "free_user" } };
            _users.Add(user);
            return user;
        }
    }

    /// <summary>生效的角色：过期会员的等级不计，无生效会员的非管理员带 free_user</summary>
    internal List<string> RolesOf(UserRecord user)
    {
        lock (_gate)
        {
            var roles = user.Roles.Where(r => !RoleCatalog.LevelPriority.Contains(r)
                || user.Memberships.Any(m => m.MembershipType == r && m.EndAt > DateTime.UtcNow)).ToList();
            if (!roles.Any(r => r is "admin" or "free_user" || RoleCatalog.LevelPriority.Contains(r))) roles.Add("free_user");
            return roles;
        }
    }

    /// <summary>我的会员信息</summary>
    internal MyMembershipDto MyMembership(UserRecord user)
    {
        lock (_gate)
        {
            var now = DateTime.UtcNow;
            // Every record is reported with PaymentMethod manual and a status of only active or
            // expired; cancelled, which RoleCatalog can name, never comes from this store, because
            // records here cannot be cancelled.
            var all = user.Memberships.OrderByDescending(m => m.StartAt).Select(m => new MemberMembershipItemDto
            {
                MembershipType = m.MembershipType, StartAt = m.StartAt, EndAt = m.EndAt, PaymentMethod = "manual",
                Status = m.EndAt > now ? "active" : "expired",
                DaysLeft = m.EndAt > now ? (int)Math.Ceiling((m.EndAt - now).TotalDays) : null
            }).ToList();
            return new MyMembershipDto
            {
                UserName = user.UserName, Roles = RolesOf(user), RecentMemberships = all,
                ActiveMemberships = all.Where(m => m.Status == "active").ToList()
            };
        }
    }

    /// <summary>改密码（成功后刷新令牌作废）；原密码不对时为 false</summary>
    internal bool ChangePassword(UserRecord user, string oldPassword, string newPassword)
    {
        lock (_gate)
        {
            if (user.Password != oldPassword) return false;
            (user.Password, user.RefreshToken) = (newPassword, null);
            return true;
        }
    }

    /// <summary>签发新的刷新令牌（旧的随之作废）</summary>
    internal string NewRefreshToken(UserRecord user)
    {
        var token = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        lock (_gate) user.RefreshToken = token;
        return token;
    }

    /// <summary>作废用户的刷新令牌</summary>
    internal void ClearRefreshToken(UserRecord user)
    {
        lock (_gate) user.RefreshToken = null;
    }

    /// <summary>刷新令牌属于该用户时换发新的，否则为 null</summary>
    internal string? RotateRefreshToken(UserRecord user, string refreshToken)
    {
        lock (_gate) return user.RefreshToken is { } current && current == refreshToken ? NewRefreshToken(user) : null;
    }

    /// <summary>为手机号生成 6 位验证码</summary>
    internal string NewSmsCode(string phone) => _smsCodes[phone] = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");

    /// <summary>新建工单，首条消息为用户的内容</summary>
    internal TicketDetailDto CreateTicket(UserRecord user, TicketCreateRequestDto r)
    {
        lock (_gate)
        {
            var now = DateTime.UtcNow;
            var ticket = new Ticket
            {
                Id = _tickets.Count + 1, OwnerId = user.Id, Title = r.Title, Category = r.Category, Status = "open",
                Messages = [new() { SenderType = "user", SenderName = user.UserName, Content = r.Content, CreatedAt = now }]
            };
            ticket.TicketNo = $"TK{now:yyyyMMdd}{ticket.Id:D4}";
            _tickets.Add(ticket);
            return ticket.Copy();
        }
    }

    /// <summary>工单列表，最近活动在前（pageIndex 从 1 起）；ownerId 为 null 时含所有人的</summary>
    internal AdminPageResult<TicketItemDto> ListTickets(long? ownerId, string? status, int pageIndex, int pageSize)
    {
        pageSize = pageSize > 0 ? pageSize : 20;
        lock (_gate)
            return new()
            {
                Items = _tickets.Where(t => (ownerId is null || t.OwnerId == ownerId) && (string.IsNullOrEmpty(status) || t.Status == status))
                    .OrderByDescending(t => t.Messages[^1].CreatedAt).ThenByDescending(t => t.Id)
                    .Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize)
                    .Select(t => new TicketItemDto
                    {
                        Id = t.Id, TicketNo = t.TicketNo, Title = t.Title, Category = t.Category, Status = t.Status,
                        LastReplyAt = t.Messages[^1].CreatedAt
                    }).ToList()
            };
    }

    /// <summary>工单详情；ownerId 非 null 时只找该用户的工单</summary>
    internal TicketDetailDto? TicketDetail(long ticketId, long? ownerId)
    {
        lock (_gate) return FindTicket(ticketId, ownerId)?.Copy();
    }

    /// <summary>回复：用户回复置 open（已关闭的不可回复），管理员回复置 replied；找不到工单时为 null</summary>
    internal AdminResultDto? ReplyTicket(long ticketId, UserRecord sender, bool asAdmin, string content)
    {
        lock (_gate)
        {
            var ticket = FindTicket(ticketId, asAdmin ? null : sender.Id);
            if (ticket is null) return null;
            if (!asAdmin && ticket.Status == "closed") return new() { Message = "工单已关闭，无法回复" };
            ticket.Messages.Add(new() { SenderType = asAdmin ? "admin" : "user", SenderName = sender.UserName, Content = content, CreatedAt = DateTime.UtcNow });
            ticket.Status = asAdmin ? "replied" : "open";
            return new() { Succeeded = true, Message = "回复成功" };
        }
    }

    /// <summary>设置工单状态；ownerId 非 null 时只改该用户的工单；找不到工单时为 null</summary>
    internal AdminResultDto? SetTicketStatus(long ticketId, long? ownerId, string status)
    {
        lock (_gate)
        {
            if (FindTicket(ticketId, ownerId) is not { } ticket) return null;
            ticket.Status = status;
            return new() { Succeeded = true, Message = "工单状态已更新" };
        }
    }

    private Ticket? FindTicket(long id, long? ownerId) => _tickets.Find(t => t.Id == id && (ownerId is null || t.OwnerId == ownerId));

    private sealed class Ticket : TicketDetailDto
    {
        public long OwnerId { get; init; }

        public TicketDetailDto Copy() => new() { Id = Id, TicketNo = TicketNo, Title = Title, Category = Category, Status = Status, Messages = [.. Messages] };
    }
}
