// Stand-in for the product's API server: answers only the paths the client calls, from in-memory state.
using System.IO.Compression;
using System.Text.Json;
using MainService.Shared.Dtos;
using MainService.Shared.Dtos.Auth;
using MainService.Shared.Dtos.System;
using MainService.Shared.Dtos.Ticket;

namespace ApiServer;

/// <summary>
/// 客户端调用的全部 HTTP 接口（且只有这些）。
/// </summary>
internal static class Endpoints
{
    private sealed record StockData(List<StockMinuteFullDto> Minutes, List<StockCapitalFlowDto> CapitalFlows);

    /// <summary>注册接口</summary>
    public static void Map(WebApplication app)
    {
        var store = app.Services.GetRequiredService<StandInStore>();
        var tokens = app.Services.GetRequiredService<TokenService>();
        var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("ApiServer");
        var config = app.Configuration;
        var stock = JsonSerializer.Deserialize<StockData>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "stock-data.json")), JsonSerializerOptions.Web)!;
        var api = app.MapGroup("/api");

        bool IsAdmin(HttpContext ctx) => store.RolesOf(Me(ctx)).Contains("admin");
        LoginOrRefreshTokenResponseDto Issue(UserRecord user, string message, string refreshToken) => new()
        {
            Succeeded = true, Message = message, AccessToken = tokens.Create(user, store.RolesOf(user)), RefreshToken = refreshToken
        };

        // 匿名接口
        api.MapPost("auth/login", (LoginRequestDto r) =>
        {
            var user = store.FindUser(r.UserName);
            if (user is null || user.Password != r.Password)
            {
                log.LogInformation("登录失败：用户名 {UserName}", r.UserName);
                return Envelope.Ok(new LoginOrRefreshTokenResponseDto { Message = "用户名或密码错误" });
            }
            log.LogInformation("用户 {UserName} 登录成功（设备 {DeviceId}）", user.UserName, r.DeviceId);
            return Envelope.Ok(Issue(user, "登录成功", store.NewRefreshToken(user)));
        });

        api.MapPost("auth/refresh-token", (RefreshTokenRequestDto r) =>
        {
            var payload = tokens.Validate(r.AccessToken, checkExpiry: false);
            var user = payload is null ? null : store.FindUser(payload.UserId);
            var fresh = user is null ? null : store.RotateRefreshToken(user, r.RefreshToken);
            if (fresh is null) return Envelope.Fail(401, "刷新令牌无效或已失效，请重新登录");
            log.LogInformation("用户 {UserName} 刷新了令牌", user!.UserName);
            return Envelope.Ok(Issue(user, "刷新成功", fresh));
        });

        api.MapPost("auth/register", (RegisterRequestDto r) =>
        {
            // Only the SMS code is checked: ConfirmPassword is never compared with Password here,
            // and a null SmsCode skips verification entirely.
            if (r.SmsCode is not null && (!store.SmsCodes.TryGetValue(r.Phone, out var code) || code != r.SmsCode))
                return Envelope.Ok(new RegisterResponseDto { Message = "验证码错误或已过期" });
            var user = store.AddUser(r.UserName, r.Password, r.Phone, r.Email);
            if (user is null) return Envelope.Ok(new RegisterResponseDto { Message = "用户名已存在" });
            log.LogInformation("新用户注册：{UserName}（编号 {UserId}）", user.UserName, user.Id);
            return Envelope.Ok(new RegisterResponseDto { Succeeded = true, Message = "注册成功，请使用新账号登录", UserId = user.Id, UserName = user.UserName });
        });

        api.MapPost("auth/send-sms-code", (SendSmsCodeRequestDto r) =>
        {
            var code = store.NewSmsCode(r.Phone);
            log.LogInformation("（替身不发真实短信）手机 {Phone} 用途 {Purpose} 的验证码：{Code}", r.Phone, r.Purpose, code);
            // RetryAfterSeconds is always 60, but nothing here holds the caller to it: a new code
            // can be requested at once and replaces the previous one.
            return Envelope.Ok(new SendSmsCodeResponseDto { Succeeded = true, Message = "验证码已发送", RetryAfterSeconds = 60 });
        });

        api.MapGet("app/latest-version", () => Envelope.Ok<object>(new
        {
            version = config["Update:Version"] ?? "1.0.0", packageUrl = "api/app/package", fullPackageUrl = config["Update:FullPackageUrl"] ?? ""
        }));

        api.MapGet("app/package", () =>
        {
            var folder = config["Update:PackageFolder"];
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return Envelope.Fail(404, "更新包不存在");
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(folder, zip, CompressionLevel.Fastest, includeBaseDirectory: false);
            zip.Position = 0;
            return Results.File(zip, "application/zip", "package.zip");
        });

        // 需要令牌的接口
        api.MapPost("auth/logout", (HttpContext ctx) =>
        {
            store.ClearRefreshToken(Me(ctx));
            return Envelope.Ok(new object());
        });

        api.MapPost("auth/change-password", (ChangePasswordRequestDto r, HttpContext ctx) =>
            Envelope.Ok(store.ChangePassword(Me(ctx), r.OldPassword, r.NewPassword)
                ? new ChangePasswordResponseDto { Succeeded = true, Message = "密码修改成功" }
                : new ChangePasswordResponseDto { Message = "原密码错误" }));

        api.MapGet("member/my", (HttpContext ctx) => Envelope.Ok(store.MyMembership(Me(ctx))));

        // Every configured broadcast is returned, highest Id first, with no filtering by activity,
        // although IBroadcastApiClient describes the result as the active list.
        api.MapGet("broadcast/active", () => Envelope.Ok((config.GetSection("Broadcasts").Get<List<BroadcastDto>>() ?? [])
            .Select(b => { b.CreatedAt = b.CreatedAt.ToUniversalTime(); return b; })
            .OrderByDescending(b => b.Id).ToList()));

        static bool Same(string a, string b) => a.Equals(b, StringComparison.OrdinalIgnoreCase);
        api.MapGet("stock/minute/{code}", (string code) =>
            Envelope.Ok(stock.Minutes.Where(m => Same(m.SecuCode, code)).OrderBy(m => m.TradeTime).ToList()));
        api.MapGet("stock/capital-flow/{code}", (string code) =>
            Envelope.Ok(stock.CapitalFlows.Where(m => Same(m.SecuCode, code)).OrderBy(m => m.TradeTime).ToList()));

        // 工单
        api.MapPost("ticket/ticket-create", (TicketCreateRequestDto r, HttpContext ctx) => Envelope.Ok(store.CreateTicket(Me(ctx), r)));
        api.MapPost("ticket/my-list", (TicketMyListRequestDto r, HttpContext ctx) =>
            Envelope.Ok(store.ListTickets(Me(ctx).Id, null, r.PageIndex, r.PageSize)));
        api.MapPost("ticket/detail", (TicketDetailRequestDto r, HttpContext ctx) => Found(store.TicketDetail(r.TicketId, Me(ctx).Id)));
        api.MapPost("ticket/reply", (TicketReplyRequestDto r, HttpContext ctx) =>
            Found(store.ReplyTicket(r.TicketId, Me(ctx), asAdmin: false, r.Content)));
        api.MapPost("ticket/set-status", (TicketSetStatusRequestDto r, HttpContext ctx) =>
            r.Status is not ("open" or "replied" or "closed") ? Envelope.Fail(400, "工单状态无效")
            : Found(store.SetTicketStatus(r.TicketId, IsAdmin(ctx) ? null : Me(ctx).Id, r.Status)));

        var admin = api.MapGroup("ticket").AddEndpointFilter(async (c, next) =>
            IsAdmin(c.HttpContext) ? await next(c) : Envelope.Fail(403, "无权限"));
        admin.MapPost("admin-list", (TicketAdminListRequestDto r) => Envelope.Ok(store.ListTickets(null, r.Status, r.PageIndex, r.PageSize)));
        admin.MapPost("admin-detail", (TicketDetailRequestDto r) => Found(store.TicketDetail(r.TicketId, null)));
        admin.MapPost("admin-reply", (TicketReplyRequestDto r, HttpContext ctx) =>
            Found(store.ReplyTicket(r.TicketId, Me(ctx), asAdmin: true, r.Content)));
    }

    private static UserRecord Me(HttpContext ctx) => (UserRecord)ctx.Items[typeof(UserRecord)]!;

    private static IResult Found<T>(T? value) where T : class =>
        value is null ? Envelope.Fail(404, "工单不存在") : Envelope.Ok(value);
}
