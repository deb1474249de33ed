/*
 * Carries a success flag and a message describing an operation's outcome.
 */
namespace Analysis.MainProgram.User.Login;

/// <summary>
/// 认证相关对话框的操作结果
/// </summary>
public class AuthDialogResult
{
	public bool IsSuccess { get; set; }
	public string Message { get; set; } = string.Empty;
}
