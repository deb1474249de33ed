// Stand-in for the product's API server: answers only the paths the client calls, from in-memory state.
using System.Security.Claims;
using MainService.Shared.Dtos.Common;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration.Json;

namespace ApiServer;

/// <summary>
/// 构建替身服务器，供 Program 与进程内托管它的测试使用。
/// </summary>
public static class ApiServerHost
{
    private static readonly HashSet<string> Anonymous = new(StringComparer.OrdinalIgnoreCase)
    {
        "/api/auth/login", "/api/auth/refresh-token", "/api/auth/register", "/api/auth/send-sms-code",
        "/api/app/latest-version", "/api/app/package"
    };

    /// <summary>
    /// 按命令行参数（如 --urls、--Update:PackageFolder=…）构建尚未启动的应用；未给 urls 时只监听 http://127.0.0.1:5080。
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // 自带设置放在最低优先级，命令行与环境变量可覆盖
        var own = new JsonConfigurationSource { Path = Path.Combine(AppContext.BaseDirectory, "ApiServer.appsettings.json") };
        own.ResolveFileProvider();
        builder.Configuration.Sources.Insert(0, own);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");

        builder.Services.AddSingleton<StandInStore>();
        builder.Services.AddSingleton<TokenService>();
        builder.Services.AddSignalR();

        var app = builder.Build();
        app.Use(Authenticate);
        Endpoints.Map(app);
        // StockHub declares no methods and nothing here sends through it, so a client connected at
        // this path, such as StockSignalRService, only sees its own connection status change and
        // never receives quotes.
        app.MapHub<StockHub>("/hubs/stock");
        return app;
    }

    /// <summary>校验受保护路径的访问令牌（SignalR 集线器也接受查询串 access_token）</summary>
    private static async Task Authenticate(HttpContext ctx, RequestDelegate next)
    {
        var path = ctx.Request.Path;
        var hub = path.StartsWithSegments("/hubs");
        if (!hub && (!path.StartsWithSegments("/api") || Anonymous.Contains(path.Value!.TrimEnd('/'))))
        {
            await next(ctx);
            return;
        }
        var header = ctx.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim()
            : hub ? ctx.Request.Query["access_token"].ToString() : null;
        var payload = ctx.RequestServices.GetRequiredService<TokenService>().Validate(token, checkExpiry: true);
        var user = payload is null ? null : ctx.RequestServices.GetRequiredService<StandInStore>().FindUser(payload.UserId);
        if (user is null)
        {
            await Envelope.Fail(401, "未登录或登录已过期").ExecuteAsync(ctx);
            return;
        }
        ctx.Items[typeof(UserRecord)] = user;
        ctx.User = new ClaimsPrincipal(new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()), new Claim(ClaimTypes.Name, user.UserName)], "StandIn"));
        await next(ctx);
    }
}

/// <summary>统一响应包裹 ResponseDto 的构造</summary>
internal static class Envelope
{
    /// <summary>成功：HTTP 200，data 为业务数据</summary>
    public static IResult Ok<T>(T data) =>
        Results.Json(new ResponseDto<T> { Succeeded = true, StatusCode = 200, Data = data });

    /// <summary>失败：给定 HTTP 状态码，errors 为中文说明</summary>
    public static IResult Fail(int status, string errors) =>
        Results.Json(new ResponseDto<object> { Succeeded = false, StatusCode = status, Errors = errors }, statusCode: status);
}

/// <summary>行情推送集线器（替身不推送任何内容）</summary>
internal sealed class StockHub : Hub
{
}
