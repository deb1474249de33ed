using ReactiveUI;
using ReactiveUI.Wpf;
using System.Reactive.Disposables;
using System.Windows;

namespace Analysis.Demo
{
    /// <summary>
    /// 自选股管理主窗口（使用 ReactiveWindow 实现 ViewModel 自动绑定）
    /// </summary>
    public partial class WatchlistView : ReactiveWindow<WatchlistViewModel>
    {
        /// <summary>
        /// The window's DataContext is only set once it activates, so a ViewModel assigned before
        /// Show is picked up at that point.
        /// </summary>
        public WatchlistView()
        {
            InitializeComponent();

            // 使用 WhenActivated 设置 DataContext
            this.WhenActivated(disposables =>
            {
                // This runs on every activation and mirrors whatever ViewModel holds at that
                // moment.
                DataContext = ViewModel;
            });
        }
    }
}
