/*
 * Holds the state and commands behind the registration window: bound input fields, a register
 * command and a send-code command, each enabled by an observable built from those fields. Register
 * copies and trims the inputs, checks the password match, password strength and phone format
 * locally, then posts a request and returns a result object instead of throwing. Sending a code
 * posts the phone number and, on success, starts a background resend countdown whose ticks update
 * the button text and keep sending disabled. The SMS switch is read once at construction and
 * decides whether a code is required. Dispose cancels the countdown.
 */
using Analysis.Common.Core;
using Analysis.Config;
using MainService.Shared.Dtos.Auth;
using Microsoft.Extensions.Configuration;
using ReactiveUI;
using RxVoid = ReactiveUI.Primitives.RxVoid;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Splat;
using Serilog;
using TaskExtensions = Analysis.MainProgram.Core.TaskExtensions;

namespace Analysis.MainProgram.User.Login
{
    public partial class RegisterViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Accepts an optional +86 prefix, then 11 digits whose first digit is 1 and whose second
        /// digit is 3 to 9. For example, 13812345678 and +8613812345678 match, and 12812345678 does
        /// not.
        /// </summary>
        private static readonly Regex PhoneRegex = new(@"^(\+86)?1[3-9]\d{9}$", RegexOptions.Compiled);

        [Reactive] private string _userName = "";
        [Reactive] private string _password = "";
        [Reactive] private string _confirmPassword = "";
        [Reactive] private string _email = "";
        [Reactive] private string _phone = "";
        [Reactive] private string _smsCode = "";

        [Reactive] private bool _isSmsCodeEnabled;
        [Reactive] private string _sendCodeButtonContent = "获取验证码";
        [Reactive] private string _errorMessage = string.Empty;
        [Reactive] private bool _isSubmitting;
        [Reactive] private bool _isAgreed;           // 用户协议勾选状态
        [Reactive] private string _submitButtonContent = "注册";
        [Reactive] private int _smsCountdown;        // 短信验证码重发倒计时（0=可重发）
        [Reactive] private bool _isSendingCode;      // 正在调用发送验证码接口（防并发）
        /// <summary>
        /// One token is shared by every countdown run and is cancelled only in Dispose, so closing
        /// the window stops a countdown in the middle of its delay.
        /// </summary>
        private readonly CancellationTokenSource _countdownCts = new();

        /// <summary>
        /// Set only after a successful registration, taking the name returned by the server in
        /// preference to the trimmed input.
        /// </summary>
        public string RegisteredUserName { get; private set; } = string.Empty;

        public ReactiveCommand<RxVoid, AuthDialogResult> RegisterCommand { get; }
        public ReactiveCommand<RxVoid, RxVoid> SendSmsCodeCommand { get; }
        public ReactiveCommand<RxVoid, RxVoid> CancelCommand { get; }

        /// <summary>
        /// Supplied by the view. The cancel command invokes it and does nothing while it is null.
        /// </summary>
        public Action? CloseAction { get; set; }

        public RegisterViewModel()
        {
            // 启动时读取短信验证开关；关闭时不要求输入验证码
            IsSmsCodeEnabled = LoadSmsEnabledFlag();

            // 输入完整性观察同时覆盖：短信验证开启（验证码必填）/关闭（验证码非必填）两种模式，
            // 以及必须勾选用户协议；注册按钮的可用性统一在这里判定
            var canRegister = this
                .WhenAnyValue(x => x.UserName, x => x.Password, x => x.ConfirmPassword,
                              x => x.Phone, x => x.SmsCode, x => x.IsSmsCodeEnabled,
                              x => x.IsSubmitting, x => x.IsAgreed,
                              (user, pwd, confirm, phone, smsCode, smsEnabled, submitting, isAgreed) =>
                              {
                                  var inputReady = !string.IsNullOrWhiteSpace(user)
                                                   && !string.IsNullOrWhiteSpace(pwd)
                                                   && !string.IsNullOrWhiteSpace(confirm)
                                                   && !string.IsNullOrWhiteSpace(phone)
                                                   // 短信验证码：开关开启时必填，关闭时不要求
                                                   && (!smsEnabled || !string.IsNullOrWhiteSpace(smsCode));
                                  // Email is not part of this check, so it stays optional.
                                  // IsSubmitting keeps the button disabled while a request is in
                                  // flight.
                                  return inputReady && isAgreed && !submitting;
                              })
                .ObserveOn(SchedulerProvider.MainThread)
                .DistinctUntilChanged();

            // The command can execute only while canRegister last produced true.
            RegisterCommand = ReactiveCommand.CreateFromTask(ExecuteRegisterAsync, canRegister);

            // 发送验证码按钮可用性：验证开启、手机号合法、未发送中且不在倒计时内
            var canSendSms = this
                .WhenAnyValue(x => x.IsSmsCodeEnabled, x => x.Phone, x => x.IsSendingCode, x => x.SmsCountdown,
                              (smsEnabled, phone, sending, countdown) =>
                                  smsEnabled && !string.IsNullOrWhiteSpace(phone) && !sending && countdown <= 0)
                .ObserveOn(SchedulerProvider.MainThread)
                .DistinctUntilChanged();

            // With SMS verification off this gate stays false, so the send button never enables. A
            // positive SmsCountdown also holds it off until the countdown resets to 0.
            SendSmsCodeCommand = ReactiveCommand.CreateFromTask(ExecuteSendSmsCodeAsync, canSendSms);

            CancelCommand = ReactiveCommand.Create(() => CloseAction?.Invoke());

            // These handlers see only exceptions that escape the command bodies. Failures inside
            // their try blocks are already turned into ErrorMessage and do not reach here.
            RegisterCommand.ThrownExceptions.Subscribe(ex =>
            {
                Log.Error(ex, "注册命令执行异常");
                ErrorMessage = $"注册异常：{ex.Message}";
            });

            SendSmsCodeCommand.ThrownExceptions.Subscribe(ex =>
            {
                Log.Error(ex, "发送验证码命令执行异常");
                ErrorMessage = $"发送验证码异常：{ex.Message}";
            });
        }

        /// <summary>
        /// 从全局配置读取短信验证开关；关闭时注册不要求验证码
        /// </summary>
        private static bool LoadSmsEnabledFlag()
        {
            try
            {
                // A missing IConfiguration registration or any binding failure gives false, which
                // removes the code requirement and keeps the send button disabled.
                var configuration = Locator.Current.GetService<IConfiguration>();
                if (configuration == null)
                {
                    return false;
                }
                return ConfigurationSetup.BindApiServiceOptions(configuration).EnableSmsVerification;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "读取短信验证开关失败，默认关闭");
                return false;
            }
        }

        private async Task<AuthDialogResult> ExecuteRegisterAsync()
        {
            Log.Information("触发注册命令，用户名：{UserName}，手机号：{Phone}，邮箱：{Email}，验证码开关：{SmsEnabled}",
                UserName ?? "", Phone ?? "", Email ?? "", IsSmsCodeEnabled);
            // Setting IsSubmitting first disables the register button through canRegister. The
            // finally block clears it on every exit path.
            IsSubmitting = true;
            SubmitButtonContent = "注册中";
            ErrorMessage = string.Empty;

            // The inputs are copied once here, so the checks and the request use the same values
            // even if the fields change during the await.
            var userName = (UserName ?? "").Trim();
            var password = Password;
            var confirmPassword = ConfirmPassword;
            // A blank email becomes null rather than an empty string. With SMS off, smsCode is
            // null and is left out of the request.
            var email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim();
            var phone = (Phone ?? "").Trim();
            var smsCode = IsSmsCodeEnabled ? (SmsCode ?? "").Trim() : null;

            try
            {
                if (password != confirmPassword)
                {
                    Log.Warning("注册预检失败：两次输入的密码不一致");
                    ErrorMessage = "两次输入的密码不一致";
                    return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
                }

                // The password must be 8 to 64 characters long with at least one letter and one
                // digit. For example, abc12345 passes and 12345678 fails because it has no letter.
                if (password.Length < 8 || password.Length > 64 ||
                    !Regex.IsMatch(password, "[A-Za-z]") || !Regex.IsMatch(password, "\\d"))
                {
                    Log.Warning("注册预检失败：密码强度不达标（长度：{Length}）", password.Length);
                    ErrorMessage = "密码长度必须在8-64位之间，且同时包含字母和数字";
                    return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
                }

                // 手机号必填且格式校验
                if (!PhoneRegex.IsMatch(phone))
                {
                    Log.Warning("注册预检失败：手机号格式不正确（{Phone}）", phone);
                    ErrorMessage = "手机号格式不正确（支持 13812345678 或 +8613812345678）";
                    return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
                }

                var requestDto = new RegisterRequestDto
                {
                    UserName = userName,
                    Password = password,
                    ConfirmPassword = confirmPassword,
                    Email = email,
                    Phone = phone,
                    // 验证码开关关闭时不提交验证码
                    SmsCode = string.IsNullOrWhiteSpace(smsCode) ? null : smsCode
                };

                // When TransportOk is false, its Message is shown and Data is not touched.
                // Otherwise Data is taken as non-null.
                var apiResult = await AuthApi.PostNoTokenAsync<RegisterRequestDto, RegisterResponseDto>(
                    AuthApi.RegisterPath, requestDto);
                if (!apiResult.TransportOk)
                {
                    ErrorMessage = apiResult.Message;
                    return new AuthDialogResult { IsSuccess = false, Message = apiResult.Message };
                }

                var businessResult = apiResult.Data!;
                if (!businessResult.Succeeded)
                {
                    var error = businessResult.Message ?? "注册失败，请稍后重试";
                    Log.Warning("注册业务失败，用户名：{UserName}，服务端提示：{Error}", userName, error);
                    ErrorMessage = error;
                    return new AuthDialogResult { IsSuccess = false, Message = error };
                }

                RegisteredUserName = businessResult.UserName ?? userName;
                Log.Information("注册成功，用户ID：{UserId}，用户名：{UserName}", businessResult.UserId, userName);
                return new AuthDialogResult
                {
                    IsSuccess = true,
                    Message = businessResult.Message ?? "注册成功，请使用新账号登录"
                };
            }
            catch (Exception ex)
            {
                // Any exception inside the try becomes a failed result, so the view's subscription
                // sees IsSuccess false and the window stays open.
                Log.Error(ex, "注册执行异常，用户名：{UserName}", userName);
                ErrorMessage = $"注册失败：{ex.Message}";
                return new AuthDialogResult { IsSuccess = false, Message = ErrorMessage };
            }
            finally
            {
                IsSubmitting = false;
                SubmitButtonContent = "注册";
            }
        }

        /// <summary>
        /// 发送短信验证码（后台异步，倒计时独立不阻塞UI）
        /// </summary>
        private async Task ExecuteSendSmsCodeAsync()
        {
            // The phone is trimmed and checked again here because canSendSms only requires it to
            // be non-blank.
            var phone = Phone.Trim();
            if (!PhoneRegex.IsMatch(phone))
            {
                ErrorMessage = "手机号格式不正确（支持 13812345678 或 +8613812345678）";
                return;
            }

            // IsSendingCode feeds canSendSms, so the button stays disabled until the finally block
            // clears it.
            IsSendingCode = true;
            ErrorMessage = string.Empty;

            try
            {
                var requestDto = new SendSmsCodeRequestDto
                {
                    Phone = phone,
                    Purpose = "register"
                };

                var apiResult = await AuthApi.PostNoTokenAsync<SendSmsCodeRequestDto, SendSmsCodeResponseDto>(
                    AuthApi.SendSmsCodePath, requestDto);
                if (!apiResult.TransportOk)
                {
                    ErrorMessage = apiResult.Message;
                    return;
                }

                var business = apiResult.Data!;
                if (!business.Succeeded)
                {
                    ErrorMessage = business.Message ?? "验证码发送失败，请稍后重试";
                    return;
                }

                // Only the first three and last four characters are logged, so 13812345678 is
                // logged as 138****5678.
                Log.Information("短信验证码发送受理成功，手机号：{Phone}",
                    phone[..3] + "****" + phone[^4..]);

                // 按服务端指引启动重发倒计时
                var seconds = business.RetryAfterSeconds > 0 ? business.RetryAfterSeconds : 60;
                // A RetryAfterSeconds of 0 or less falls back to 60 seconds before the countdown
                // starts.
                RunSmsCountdown(seconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "发送验证码执行异常");
                ErrorMessage = $"发送验证码失败：{ex.Message}";
            }
            finally
            {
                IsSendingCode = false;
            }
        }

        /// <summary>
        /// 短信验证码重发倒计时（1秒一跳，归零恢复可重发）
        /// </summary>
        private void RunSmsCountdown(int seconds)
        {
            // The countdown runs on a pool thread and is not awaited. The send command therefore
            // finishes and clears IsSendingCode while the countdown alone keeps the button
            // disabled.
            TaskExtensions.FireAndForgetSafe(Task.Run(async () =>
            {
                try
                {
                    // For 60 seconds, the values 60 down to 1 are shown, each followed by a
                    // one-second delay. The button reads 重发(60s) first and enables again about 60
                    // seconds later.
                    for (var remaining = seconds; remaining > 0; remaining--)
                    {
                        SmsCountdown = remaining;
                        SendCodeButtonContent = $"重发({remaining}s)";
                        await Task.Delay(1000, _countdownCts.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // 窗口关闭，静默结束
                }
                finally
                {
                    // Runs after the last tick or on cancellation, and setting SmsCountdown to 0
                    // lets canSendSms enable sending again.
                    SmsCountdown = 0;
                    SendCodeButtonContent = "获取验证码";
                }
            }), null);
        }

        public void Dispose()
        {
            // Cancel comes before Dispose, so a pending delay ends with OperationCanceledException
            // and the countdown resets its fields.
            _countdownCts.Cancel();
            _countdownCts.Dispose();
        }
    }
}
