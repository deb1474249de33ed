using Analysis.MainProgram;
using Analysis.MainProgram.User.Broadcast;
using Analysis.Services;

namespace Analysis.Tests.User;

public class BroadcastTests
{
    /// <summary>
    /// Loads, changes and saves the whole settings object, since SaveAsync takes the loaded object
    /// back.
    /// </summary>
    private static async Task SaveLastReadAsync(long id)
    {
        var settings = TestApp.Get<IUserSettingsService>();
        var saved = await settings.LoadAsync();
        saved.Settings.LastReadBroadcastId = id;
        await settings.SaveAsync(saved);
    }

    private static async Task<BroadcastViewModel> LoadedAsync()
    {
        var vm = new BroadcastViewModel();
        // The constructor starts loading. Polling until the tip leaves its placeholder waits for
        // the load to finish or fail.
        await TestApp.WaitUntil(() => vm.TipInfo != "正在加载公告...");
        return vm;
    }

    [Fact]
    public async Task Broadcasts_are_listed_the_first_selected_and_a_lower_read_mark_raised_to_the_highest_id()
    {
        await TestApp.SignInAsync(TestApp.AdminName, TestApp.AdminPassword);
        // A mark of 1 is below the highest id, 2, so the ticker shows the newest broadcast.
        await SaveLastReadAsync(1);
        using var main = new MainViewModel();
        await main.RefreshBroadcastTickerAsync();
        Assert.Equal((true, "【公告】系统维护通知：本周六 22:00 至 24:00 进行系统维护，期间部分功能不可用。"),
            (main.StatusBar.HasBroadcast, main.StatusBar.BroadcastTickerText));

        using var vm = await LoadedAsync();

        Assert.Equal(["系统维护通知", "欢迎使用"], vm.Broadcasts.Select(b => b.Title));
        Assert.Same(vm.Broadcasts[0], vm.SelectedBroadcast);
        Assert.Equal("共 2 条公告", vm.TipInfo);
        // Opening the list raised the mark from 1 to 2, which hides the ticker on the next
        // refresh.
        Assert.Equal(2, (await TestApp.Get<IUserSettingsService>().LoadAsync()).Settings.LastReadBroadcastId);
        await main.RefreshBroadcastTickerAsync();
        Assert.False(main.StatusBar.HasBroadcast);
    }

    [Fact]
    public async Task A_higher_read_mark_is_kept()
    {
        await TestApp.SignInAsync(TestApp.AdminName, TestApp.AdminPassword);
        await SaveLastReadAsync(5);

        using var vm = await LoadedAsync();

        Assert.Equal(2, vm.Broadcasts.Count);
        // A mark of 5 is above both ids, so it stays.
        Assert.Equal(5, (await TestApp.Get<IUserSettingsService>().LoadAsync()).Settings.LastReadBroadcastId);
    }

    [Fact]
    public async Task A_failing_call_shows_the_load_failure_and_leaves_no_unhandled_error()
    {
        TestApp.EnsureStarted();
        await TestApp.SignOutLocallyAsync();
        var unhandled = new List<Exception>();
        EventHandler<UnobservedTaskExceptionEventArgs> record = (_, e) => unhandled.Add(e.Exception.GetBaseException());
        TaskScheduler.UnobservedTaskException += record;

        using (var vm = await LoadedAsync())
            Assert.Equal("公告加载失败：用户未登录或凭证已过期，请重新登录", vm.TipInfo);
        // Collecting and running finalizers makes any faulted task that nobody observed raise
        // UnobservedTaskException now, while the handler is still attached.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        TaskScheduler.UnobservedTaskException -= record;

        Assert.DoesNotContain(unhandled, e => e is ApiException);
    }
}
