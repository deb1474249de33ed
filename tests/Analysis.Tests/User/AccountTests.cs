using System.Reactive.Linq;
using Analysis.Common.Core.Token;
using Analysis.MainProgram.User.Login;
using Analysis.MainProgram.User.Member;
using Analysis.Services;

namespace Analysis.Tests.User;

public class AccountTests
{
    /// <summary>
    /// The defaults make a registration that passes the local checks with the agreement ticked;
    /// callers override one field to break it.
    /// </summary>
    private static RegisterViewModel NewRegistration(string userName, string password = "Passw0rd1", string confirm = "Passw0rd1",
        string phone = "13812345678") => new()
    {
        UserName = userName, Password = password, ConfirmPassword = confirm, Phone = phone, IsAgreed = true
    };

    [Fact]
    public async Task A_registered_user_can_sign_in()
    {
        TestApp.EnsureStarted();
        // Eight hex characters of a new Guid keep the name apart from other tests and runs.
        var userName = "reg" + Guid.NewGuid().ToString("N")[..8];
        using var vm = NewRegistration(userName);

        var result = await vm.RegisterCommand.Execute();

        Assert.True(result.IsSuccess, result.Message);
        Assert.Equal(userName, vm.RegisteredUserName);
        Assert.True((await TestApp.SignInAsync(userName, "Passw0rd1")).IsSuccess);
    }

    /// <summary>
    /// Each case breaks one rule: the passwords differ, the password has letters only, or the phone
    /// number's second digit is 2.
    /// </summary>
    [Theory]
    [InlineData("Passw0rd1", "Passw0rd2", "13812345678", "两次输入的密码不一致")]
    [InlineData("abcdefgh", "abcdefgh", "13812345678", "密码长度必须在8-64位之间，且同时包含字母和数字")]
    [InlineData("Passw0rd1", "Passw0rd1", "12812345678", "手机号格式不正确（支持 13812345678 或 +8613812345678）")]
    public async Task Registration_is_refused_locally(string password, string confirm, string phone, string message)
    {
        TestApp.EnsureStarted();
        var userName = "local" + Guid.NewGuid().ToString("N")[..8];
        using var vm = NewRegistration(userName, password, confirm, phone);

        var result = await vm.RegisterCommand.Execute();

        Assert.Equal((false, message), (result.IsSuccess, vm.ErrorMessage));
        // A local refusal means no account reaches the store.
        Assert.Null(TestApp.Store.FindUser(userName));
    }

    [Fact]
    public async Task With_sms_verification_on_the_code_is_required_and_sending_one_starts_the_countdown()
    {
        TestApp.EnsureStarted();
        // Turns SMS verification on for this test; finally restores the plain configuration for
        // the others.
        TestApp.PointUserConfigAt(TestApp.BaseUrl, enableSms: true);
        try
        {
            // Next's upper bound is exclusive, so this is always 139 followed by eight digits, an
            // 11-digit number. A random number keeps this phone's stored code apart from other
            // runs.
            var phone = "139" + Random.Shared.Next(10000000, 99999999);
            using var vm = NewRegistration("sms" + Guid.NewGuid().ToString("N")[..8], phone: phone);
            Assert.True(vm.IsSmsCodeEnabled);
            // Registration cannot run until a code is entered.
            Assert.False(await vm.RegisterCommand.CanExecute.FirstAsync());

            await vm.SendSmsCodeCommand.Execute();
            // The countdown is polled for rather than checked at once.
            await TestApp.WaitUntil(() => vm.SmsCountdown > 0);
            Assert.StartsWith("重发(", vm.SendCodeButtonContent);

            vm.SmsCode = TestApp.Store.SmsCodes[phone];
            Assert.True((await vm.RegisterCommand.Execute()).IsSuccess, vm.ErrorMessage);
        }
        finally
        {
            TestApp.PointUserConfigAt(TestApp.BaseUrl);
        }
    }

    [Fact]
    public async Task Password_change_succeeds_and_clears_the_tokens_and_the_saved_user()
    {
        var userName = await TestApp.RegisterUserAsync("pwd");
        await TestApp.SignInAsync(userName, "Passw0rd1");
        var vm = new ChangePasswordViewModel { OldPassword = "Passw0rd1", NewPassword = "NewPassw0rd2", ConfirmNewPassword = "NewPassw0rd2" };

        var result = await vm.ChangePasswordCommand.Execute();

        Assert.True(result.IsSuccess, result.Message);
        // A successful change signs the user out locally, leaving no access token and an empty
        // saved user name.
        Assert.Null(await TestApp.Get<ITokenService>().GetAccessTokenAsync());
        Assert.Equal(string.Empty, (await TestApp.Get<IUserSettingsService>().LoadAsync()).CurrentUser.UserName);
        // The new password now signs in.
        Assert.True((await TestApp.SignInAsync(userName, "NewPassw0rd2")).IsSuccess);
    }

    [Fact]
    public async Task Password_change_shows_the_servers_message_for_a_wrong_old_password_and_refuses_an_unchanged_one()
    {
        var userName = await TestApp.RegisterUserAsync("pwd");
        await TestApp.SignInAsync(userName, "Passw0rd1");

        var wrongOld = await new ChangePasswordViewModel
            { OldPassword = "Wrong0ld1", NewPassword = "NewPassw0rd2", ConfirmNewPassword = "NewPassw0rd2" }.ChangePasswordCommand.Execute();
        var unchanged = await new ChangePasswordViewModel
            { OldPassword = "Passw0rd1", NewPassword = "Passw0rd1", ConfirmNewPassword = "Passw0rd1" }.ChangePasswordCommand.Execute();

        // The wrong old password's refusal text comes from the server.
        Assert.Equal((false, "原密码错误"), (wrongOld.IsSuccess, wrongOld.Message));
        Assert.Equal((false, "新密码不能与原密码相同"), (unchanged.IsSuccess, unchanged.Message));
    }

    /// <summary>
    /// Constructing the view model starts its load. The wait ends once loading is over and the
    /// level text has left its "加载中" placeholder.
    /// </summary>
    private static async Task<MemberCenterViewModel> LoadMemberCenterAsync(string userName)
    {
        await TestApp.SignInAsync(userName, "Passw0rd1");
        var vm = new MemberCenterViewModel();
        await TestApp.WaitUntil(() => !vm.IsLoading && vm.LevelText != "加载中");
        return vm;
    }

    [Fact]
    public async Task Member_center_without_a_membership_says_none_is_active()
    {
        var vm = await LoadMemberCenterAsync(await TestApp.RegisterUserAsync("free"));

        Assert.Equal(("免费用户", "暂无生效中的会员", false), (vm.LevelText, vm.ExpiryText, vm.HasActiveMember));
        Assert.Empty(vm.MembershipRecords);
    }

    [Fact]
    public async Task Member_center_shows_the_granted_level_its_expiry_and_the_tip_colours_at_7_and_3_days()
    {
        var weekUser = await TestApp.RegisterUserAsync("vip");
        var threeDayUser = await TestApp.RegisterUserAsync("vip");
        // Grants each user a membership of the given level for 7 and 3 days.
        TestApp.Store.GrantMembership(weekUser, "premium_pro", 7);
        TestApp.Store.GrantMembership(threeDayUser, "premium_vip", 3);

        var week = await LoadMemberCenterAsync(weekUser);
        var threeDays = await LoadMemberCenterAsync(threeDayUser);

        // Seven days left gives the amber tip colour #D97706 and three gives the red #DC2626, each
        // with its days shown in the expiry text.
        Assert.Equal(("专业会员", 7, "#D97706"), (week.LevelText, week.DaysLeft, week.ExpiryTipColor));
        Assert.EndsWith("到期（剩余 7 天）", week.ExpiryText);
        Assert.Equal("会员即将到期，请联系管理员续费", week.ExpiryTip);
        Assert.Equal(("至尊会员", 3, "#DC2626"), (threeDays.LevelText, threeDays.DaysLeft, threeDays.ExpiryTipColor));
        Assert.Equal("生效中", Assert.Single(threeDays.MembershipRecords).StatusText);
    }
}
