/*
 * Search window that takes its StartViewModel from the Splat locator, or builds a new one when
 * none is registered. On each activation it binds the search box two-way, the result text one-way,
 * and IsSearching to the loading panel's visibility. The bindings are added to the activation's
 * disposables, so they are released on deactivation.
 */
using ReactiveUI;
using System.Windows;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;

namespace Analysis;

public partial class StartView : ReactiveWindow<StartViewModel>
{
    public StartView()
    {
        InitializeComponent();

        ViewModel = Splat.Locator.Current.GetService<StartViewModel>() ?? new StartViewModel();

        // Bindings are made inside activation, not directly in the constructor, so they are tied
        // to the window's activation lifetime.
        ReactiveUI.WhenActivatedCompat.WhenActivated(this, (CompositeDisposable disposables) =>
        {
            // ViewModel绑定（双向 - 搜索文本）
            this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchText.Text)
                .DisposeWith(disposables);
            // ViewModel绑定（单向 - 搜索结果）
            this.OneWayBind(ViewModel, vm => vm.SearchResult, v => v.SearchResult.Text)
                .DisposeWith(disposables);
            // ViewModel绑定（单向 - 搜索状态）
            this.OneWayBind(ViewModel, vm => vm.IsSearching,
                v => v.LoadingPanel.Visibility,
                isSearching => isSearching ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposables);
        });
    }
}
