/*
 * Runs a change-password dialog. The three password fields and the submitting flag drive a guard
 * that enables the submit command only when every field is non-blank and no submission is running.
 * The command checks the input locally, posts the request with the stored token, and on success
 * clears local login state and returns a result asking the user to log in again. Each failure sets
 * ErrorMessage and returns an unsuccessful result. CancelCommand only invokes CloseAction, which
 * the owning view must set.
 */
using MainService.Shared.Dtos.Auth;
using Serilog;
using Splat;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Analysis.Common.Core;
using Analysis.Common.Core.Token;
using IUserSettingsService = Analysis.Services.IUserSettingsService;
using ReactiveUI;
using RxVoid = ReactiveUI.Primitives.RxVoid;
using ReactiveUI.SourceGenerators;
using UserLoginSettings = Analysis.MainProgram.User.Login.UserLoginSettings;

namespace Analysis.MainProgram.User.Login;

public partial class ChangePasswordViewModel : ReactiveObject
{
    private readonly ITokenService _tokenService;
    private readonly Analysis.Services.SignalR.IStockSignalRService _signalRService;

    [Reactive]
    private bool _isSubmitting;

    public ChangePasswordViewModel()
    {
        // Both services come from Splat's locator here, so they must be registered before this
        // view model is built, or the constructor throws.
        _tokenService = Locator.Current.GetService<ITokenService>()
            ?? throw new InvalidOperationException("无法获取 ITokenService 实例");
        _signalRService = Locator.Current.GetService<Analysis.Services.SignalR.IStockSignalRService>()
            ?? throw new InvalidOperationException("无法获取 IStockSignalRService 实例");

        // Setting IsSubmitting to true turns the guard false, which blocks a second submission
        // while one is in flight. DistinctUntilChanged sends the value only when it flips, so
        // typing more characters into already-filled fields emits nothing new.
        var canExecute = this.WhenAnyValue(
            x => x.OldPassword,
            x => x.NewPassword,
            x => x.ConfirmNewPassword,
            x => x.IsSubmitting,
            (oldPwd, newPwd, confirmPwd, submitting) =>
                !string.IsNullOrWhiteSpace(oldPwd) &&
                !string.IsNullOrWhiteSpace(newPwd) &&
                !string.IsNullOrWhiteSpace(confirmPwd) &&
                !submitting)
            .ObserveOn(SchedulerProvider.MainThread)
            .DistinctUntilChanged();

        ChangePasswordCommand = ReactiveCommand.CreateFromTask(ExecuteChangePasswordAsync, canExecute);
        // Handles exceptions that escape ExecuteChangePasswordAsync. They are logged and shown in
        // ErrorMessage instead of reaching ReactiveUI's default handler.
        ChangePasswordCommand.ThrownExceptions.Subscribe(ex =>
        {
            Log.Error(ex, "修改密码命令执行异常");
            ErrorMessage = $"操作异常：{ex.Message}";
        });

        CancelCommand = ReactiveCommand.Create(() =>
        {
            CloseAction?.Invoke();
        });
    }

    /// <summary>
    /// Subscribers read IsSuccess and Message from each execution to decide whether to close the
    /// dialog.
    /// </summary>
    public ReactiveCommand<RxVoid, AuthDialogResult> ChangePasswordCommand { get; }
    public ReactiveCommand<RxVoid, RxVoid> CancelCommand { get; }

    public Action? CloseAction { get; set; }

    [Reactive]
    private string _oldPassword = "";

    [Reactive]
    private string _newPassword = "";

    [Reactive]
    private string _confirmNewPassword = "";

    [Reactive]
    private string _errorMessage = string.Empty;

    [Reactive]
    private string _submitButtonContent = "确认修改";

    private async Task<AuthDialogResult> ExecuteChangePasswordAsync()
    {
        // The finally block undoes these settings on every path, including the early validation
        // returns.
        IsSubmitting = true;
        SubmitButtonContent = "提交中";
        ErrorMessage = string.Empty;

        try
        {
            // 校验两次输入一致
            if (NewPassword != ConfirmNewPassword)
            {
                ErrorMessage = "两次输入的新密码不一致";
                return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
            }

            // 本地校验新密码规则
            if (NewPassword.Length < 8 || NewPassword.Length > 64 ||
                !Regex.IsMatch(NewPassword, @"[A-Za-z]") ||
                !Regex.IsMatch(NewPassword, @"\d"))
            {
                ErrorMessage = "新密码长度必须在8-64位之间，且同时包含字母和数字";
                return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
            }

            // 校验新旧密码不同
            if (OldPassword == NewPassword)
            {
                ErrorMessage = "新密码不能与原密码相同";
                return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
            }

            var requestDto = new ChangePasswordRequestDto
            {
                OldPassword = OldPassword,
                NewPassword = NewPassword,
                ConfirmNewPassword = ConfirmNewPassword
            };

            var httpResult = await AuthApi.PostWithTokenAsync<ChangePasswordRequestDto, ChangePasswordResponseDto>(
                AuthApi.ChangePasswordPath,
                requestDto);

            if (!httpResult.TransportOk)
            {
                ErrorMessage = httpResult.Message;
                return new AuthDialogResult { IsSuccess = false, Message = httpResult.Message };
            }

            // Data is dereferenced only after TransportOk is true, which assumes a transport
            // success always carries a body.
            var changeResponse = httpResult.Data!;

            if (!changeResponse.Succeeded)
            {
                var msg = changeResponse.Message ?? "修改密码失败，请稍后重试";
                Log.Warning("修改密码业务失败：{Message}", msg);
                ErrorMessage = msg;
                return new AuthDialogResult { IsSuccess = false, Message = msg };
            }

            // Cleanup has its own catch because the server has already changed the password. A
            // cleanup failure is logged, and the method still reports success.
            try
            {
                await _tokenService.ClearAllTokensAsync();
                if (_signalRService.IsConnectedSync)
                {
                    await _signalRService.StopAsync();
                }
                // If the settings service is not registered, the saved current user is left in
                // place.
                var settingsService = Locator.Current.GetService<IUserSettingsService>();
                if (settingsService is not null)
                {
                    var settings = await settingsService.LoadAsync();
                    settings.CurrentUser = null;
                    await settingsService.SaveAsync(settings);
                }
            }
            catch (Exception clearEx)
            {
                Log.Error(clearEx, "修改密码成功后清理本地登录态失败");
            }

            Log.Information("修改密码成功，已清理本地登录态");
            // When the response Message is null, the text is "密码修改成功，请重新登录".
            return new AuthDialogResult
            {
                IsSuccess = true,
                Message = (changeResponse.Message ?? "密码修改成功") + "，请重新登录"
            };
        }
        catch (Exception ex)
        {
            // This covers exceptions from the request and from building the result, and turns them
            // into an unsuccessful result.
            Log.Error(ex, "修改密码执行异常");
            ErrorMessage = $"操作失败：{ex.Message}";
            return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
        }
        finally
        {
            IsSubmitting = false;
            SubmitButtonContent = "确认修改";
        }
    }
}
