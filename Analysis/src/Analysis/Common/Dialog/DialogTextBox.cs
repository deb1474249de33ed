using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging.Abstractions;

namespace Analysis.Common.Dialog;

/// <summary>
/// 输入对话框帮助类
/// </summary>
public static class DialogTextBox
{
    /// <summary>
    /// 串行化信号量（防止多个输入对话框同时弹出）
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>
    /// 弹出输入对话框（线程安全，串行化，带父窗口居中）
    /// </summary>
    /// <param name="defaultMessage">默认输入内容</param>
    /// <param name="title">窗口标题</param>
    /// <param name="width">窗口宽度（可选）</param>
    /// <param name="height">窗口高度（可选）</param>
    /// <param name="owner">父窗口（可选，默认使用主窗口）</param>
    /// <returns>(IsSuccess, MessageInfo) 元组</returns>
    /// <remarks>
    /// 线程安全版本：确保在 UI 线程执行 + 串行化
    /// </remarks>
    public static (bool isSuccess, string messageInfo) Show(string defaultMessage, string title = "", double? width = null, double? height = null, Window? owner = null)
    {
        // 1. 确保 UI 线程
        if (System.Windows.Application.Current?.Dispatcher != null && !System.Windows.Application.Current.Dispatcher.CheckAccess())
        {
            // Waits here, off the UI thread, for an earlier dialog to close, then marshals
            // synchronously. The calling thread blocks until the dialog closes and receives its result.
            _semaphore.Wait();
            try
            {
                return System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    Show(defaultMessage, title, width, height, owner));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        // 2. 串行化执行：UI 线程不能等待（前一个对话框的模态循环也在此线程上），
        // 信号量被占用时（由上面的调用线程持有，或前一个对话框仍开着）直接在其上弹出
        var acquired = _semaphore.Wait(0);
        // The owner falls back to the main window, then to an active window. With neither, the
        // dialog centers on the screen.
        try
        {
            // 3. 获取 owner 窗口（主窗口或指定窗口）
            var ownerWindow = owner ?? System.Windows.Application.Current.MainWindow ?? System.Windows.Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);

            // 4. 确定启动位置
            var startupLocation = ownerWindow != null
                ? System.Windows.WindowStartupLocation.CenterOwner
                : System.Windows.WindowStartupLocation.CenterScreen;

            // Disposed when Show returns, so the results are read at return before that. A
            // non-null logger means the locator fallback is never reached.
            using var viewModel = new DialogTextBoxViewModel(NullLogger<DialogTextBoxViewModel>.Instance);
            viewModel.Title = title;
            viewModel.MessageInfo = defaultMessage;

            // Owner is set before ShowDialog so CenterOwner has a window to center on.
            var view = new DialogTextBoxView
            {
                ViewModel = viewModel,
                Owner = ownerWindow,
                WindowStartupLocation = startupLocation
            };

            // An unset width or height keeps the size from the XAML.
            if (width.HasValue)
            {
                view.Width = width.Value;
            }

            if (height.HasValue)
            {
                view.Height = height.Value;
            }

            view.ShowDialog();
            // IsSuccess stays false if the window closes without the command running. MessageInfo
            // returns the current text even on cancel.
            return (viewModel.IsSuccess, viewModel.MessageInfo);
        }
        finally
        {
            // Released in finally so a throwing dialog does not block every later one.
            if (acquired) _semaphore.Release();
        }
    }

    /// <summary>
    /// 异步弹出输入对话框（线程安全，带父窗口居中）
    /// </summary>
    /// <param name="title">窗口标题</param>
    /// <param name="defaultMessage">默认输入内容</param>
    /// <param name="owner">父窗口（可选）</param>
    /// <param name="width">窗口宽度（可选）</param>
    /// <param name="height">窗口高度（可选）</param>
    public static async Task<(bool isSuccess, string messageInfo)> ShowAsync(string title, string defaultMessage = "", Window? owner = null, double? width = null, double? height = null)
    {
        // 确保 UI 线程
        if (System.Windows.Application.Current?.Dispatcher != null && !System.Windows.Application.Current.Dispatcher.CheckAccess())
        {
            // ShowAsync takes title first, Show takes defaultMessage first. On the UI thread the
            // call below moves Show to a pool thread, which waits for an earlier dialog there,
            // marshals back through Dispatcher.Invoke and blocks until the dialog closes.
            return await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                Show(defaultMessage, title, width, height, owner));
        }

        return await Task.Run(() => Show(defaultMessage, title, width, height, owner));
    }
}
