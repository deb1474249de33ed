/*
 * Wraps the authentication endpoints so that every call ends in one AuthApiResult and never throws
 * for network, HTTP or JSON failures. The three public methods serialize the request body with the
 * shared JSON options, or pass null for GET, and pick a named HttpClient. They then hand off to
 * SendAsync, which posts when it has JSON and otherwise sends a GET. SendAsync parses the body as
 * a ResponseDto envelope. Only a 2xx response whose envelope has non-null Data gives TransportOk
 * true; every other outcome gives false with a user-facing message.
 */
using Analysis.Common.Core;
using Analysis.Di;
using MainService.Shared.Dtos.Common;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Analysis.MainProgram.User.Login;

/// <summary>
/// 认证相关接口的统一调用帮助类（HTTP 读取 + 系统响应解析）
/// </summary>
public static class AuthApi
{
	/// <summary>
	/// 统一接口调用结果（TransportOk=请求是否顺利送达并解析）
	/// </summary>
	public class AuthApiResult<T>
	{
		/// <summary>
		/// False for network errors, timeouts, non-2xx statuses, unparsable bodies and a missing
		/// Data, so callers check only this flag; Data is set only when it is true.
		/// </summary>
		public bool TransportOk { get; set; }
		public string Message { get; set; } = string.Empty;
		public T? Data { get; set; }
	}

	/// <summary>
	/// Relative endpoint paths that callers pass as the url argument.
	/// </summary>
	public const string RegisterPath = "api/auth/register";
	public const string SendSmsCodePath = "api/auth/send-sms-code";
	public const string ChangePasswordPath = "api/auth/change-password";
	public const string ForgotPasswordPath = "api/auth/forgot-password";
	public const string ResetPasswordPath = "api/auth/reset-password";

	/// <summary>
	/// 调用不带 Token 的接口（POST）
	/// </summary>
	public static Task<AuthApiResult<T>> PostNoTokenAsync<TRequest, T>(string url, TRequest body)
		where T : class
	{
		var json = JsonSerializer.Serialize(body, JsonConfig.DefaultJsonOptions);
		// The client name is the only difference from PostWithTokenAsync.
		return SendAsync<T>("NoTokenClient", url, json);
	}

	/// <summary>
	/// 调用带 Token 的接口（POST）
	/// </summary>
	public static Task<AuthApiResult<T>> PostWithTokenAsync<TRequest, T>(string url, TRequest body)
		where T : class
	{
		var json = JsonSerializer.Serialize(body, JsonConfig.DefaultJsonOptions);
		return SendAsync<T>("TokenClient", url, json);
	}

	/// <summary>
	/// 调用带 Token 的 GET 接口（无请求体）
	/// </summary>
	public static Task<AuthApiResult<T>> GetWithTokenAsync<T>(string url)
		where T : class
	{
		// A null request JSON is what makes SendAsync issue a GET instead of a POST.
		return SendAsync<T>("TokenClient", url, null);
	}

	/// <summary>
	/// Logs the call, sends it, reads the body, then sorts the outcome in order: transport
	/// exception, HTTP status, JSON parse, then a null Data check.
	/// </summary>
	private static async Task<AuthApiResult<T>> SendAsync<T>(string clientName, string url, string? requestJson)
		where T : class
	{
		Serilog.Log.Information("认证接口请求：{Method} {Url}（客户端：{ClientName}）",
			requestJson != null ? "POST" : "GET", url, clientName);

		// The client is disposed when this method returns, so each call creates its own client.
		using var client = ServiceLocatorHelper.CreateHttpClient(clientName);

		string content;
		HttpResponseMessage response;
		try
		{
			response = requestJson != null
				? await client.PostAsync(url, new StringContent(requestJson, Encoding.UTF8, "application/json"))
				: await client.GetAsync(url);
			// The body is read before the status check so error responses can still supply their
			// own message.
			content = await response.Content.ReadAsStringAsync();
		}
		catch (HttpRequestException ex)
		{
			return new AuthApiResult<T> { TransportOk = false, Message = $"网络连接失败，请检查网络是否正常（{ex.Message}）" };
		}
		catch (TaskCanceledException)
		{
			// HttpClient timeouts surface as TaskCanceledException, so this branch reports them as
			// timeouts.
			return new AuthApiResult<T> { TransportOk = false, Message = "请求超时，请检查网络或稍后重试" };
		}

		// HTTP 业务失败（如 401/403/500）：优先取响应体中的错误信息，否则使用状态码提示
		if (!response.IsSuccessStatusCode)
		{
			var httpMessage = $"请求失败（{(int)response.StatusCode}）";
			try
			{
				// The error body is tried as the same envelope, and a non-blank Errors replaces
				// the status text; a 500 with a plain-text body keeps the message built from 500.
				var err = JsonSerializer.Deserialize<ResponseDto<T>>(content, JsonConfig.DefaultJsonOptions);
				if (!string.IsNullOrWhiteSpace(err?.Errors)) httpMessage = err.Errors;
			}
			catch (JsonException) { /* 非标准响应体，使用状态码提示 */ }
			// Checked after the body parse, so a 401 always shows the login prompt even when the
			// server sent its own Errors text.
			if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
				httpMessage = "登录已过期或未登录，请先登录";
			Serilog.Log.Warning("认证接口HTTP失败：{Method} {Url}，状态码：{StatusCode}，响应：{Response}",
				requestJson != null ? "POST" : "GET", url, (int)response.StatusCode, content);
			return new AuthApiResult<T> { TransportOk = false, Message = httpMessage };
		}

		ResponseDto<T>? result;
		try
		{
			result = JsonSerializer.Deserialize<ResponseDto<T>>(content, JsonConfig.DefaultJsonOptions);
		}
		catch (JsonException)
		{
			return new AuthApiResult<T> { TransportOk = false, Message = "服务端返回数据格式异常" };
		}

		// A 2xx with a null envelope or null Data also fails, so callers can rely on Data being
		// non-null whenever TransportOk is true.
		if (result?.Data == null)
		{
			return new AuthApiResult<T> { TransportOk = false, Message = "服务端返回数据格式异常（无有效数据）" };
		}

		return new AuthApiResult<T> { TransportOk = true, Message = string.Empty, Data = result.Data };
	}
}
