/*
 * Drives the dashboard view models. Loading a code fills both widgets from the test server, and a
 * signed-out load shows the 401 text instead of rows. The dialog command returns and stores its
 * parsed parameter, the throttled search ignores blank text, and fen amounts are formatted by
 * size.
 */
using System.Reactive.Linq;
using Analysis.Common;
using Analysis.Common.Dialog;
using Analysis.MainProgram;
using Analysis.MainProgram.Dashboard;
using Microsoft.Extensions.Logging.Abstractions;

namespace Analysis.Tests.Dashboard;

public class DashboardTests
{
    [Fact]
    public async Task The_main_window_loads_both_widgets_for_the_entered_code()
    {
        await TestApp.SignInAsync(TestApp.AdminName, TestApp.AdminPassword);
        using var main = new MainViewModel { StockCode = "000001" };

        await main.LoadStockCommand.Execute();

        Assert.Equal(5, main.Intraday.Rows.Count);
        Assert.All(main.Intraday.Rows, row => Assert.Equal("000001", row.SecuCode));
        Assert.Equal(4, main.CapitalFlow.Rows.Count);
        Assert.All(main.CapitalFlow.Rows, row => Assert.Equal("000001", row.SecuCode));
        // An empty ErrorMessage marks a successful load, and the title carries the code.
        Assert.Equal(("分时走势 · 000001", ""), (main.Intraday.Title, main.Intraday.ErrorMessage));
    }

    [Fact]
    public async Task A_failed_load_shows_its_error_and_no_rows()
    {
        TestApp.EnsureStarted();
        // With the tokens cleared, the API client answers 401 itself, and the widget prefixes that
        // text with its own name.
        await TestApp.SignOutLocallyAsync();
        var vm = new IntradayViewModel();

        await vm.LoadAsync("600519");

        Assert.Empty(vm.Rows);
        Assert.Equal("分时走势加载失败：用户未登录或凭证已过期，请重新登录", vm.ErrorMessage);
    }

    [Theory]
    [InlineData("True", true)]
    [InlineData("False", false)]
    public async Task Dialog_click_sets_IsSuccess_from_its_parameter(string parameter, bool expected)
    {
        using var vm = new DialogTextBoxViewModel(NullLogger<DialogTextBoxViewModel>.Instance);

        Assert.Equal(expected, await vm.ClickCommand.Execute(parameter));
        Assert.Equal(expected, vm.IsSuccess);
    }

    [Fact]
    public async Task Search_demo_shows_the_result_after_the_throttle_and_ignores_blank_text()
    {
        TestApp.EnsureStarted();
        using var vm = new StartViewModel();

        vm.SearchText = "   ";
        // The fixed wait gives a throttled search time to fire, so whitespace text must by now
        // have been ignored and left the prompt.
        await Task.Delay(800);
        Assert.Equal("请输入关键词开始搜索", vm.SearchResult);

        vm.SearchText = "茅台";
        await TestApp.WaitUntil(() => vm.SearchResult.StartsWith("搜索结果"));
        Assert.Equal(("搜索结果：找到与「茅台」相关的内容（ReactiveUI Demo）", false), (vm.SearchResult, vm.IsSearching));
    }

    /// <summary>
    /// Amounts are in fen. 278100 fen is 2781.00 yuan, shown in full, and 2781000 fen is 27810
    /// yuan, shown as 2.78万. 25000000000 fen is 250000000 yuan, shown as 2.50亿. The sign is kept,
    /// and zero shows as a plain "0".
    /// </summary>
    [Theory]
    [InlineData(0L, "0")]
    [InlineData(278100L, "2781.00")]
    [InlineData(2781000L, "2.78万")]
    [InlineData(25000000000L, "2.50亿")]
    [InlineData(-2781000L, "-2.78万")]
    public void Money_is_formatted_from_fen_by_its_size(long fen, string expected)
        => Assert.Equal(expected, MoneyFormatHelper.FormatFromFen(fen));
}
