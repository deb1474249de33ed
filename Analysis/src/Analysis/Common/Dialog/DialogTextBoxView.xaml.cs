/*
 * Dialog window that binds its ViewModel on activation, closes when ClickCommand yields any
 * result, and disposes the ViewModel once closed.
 */
using ReactiveUI;
using System.Reactive.Disposables.Fluent;
using System.Windows;

namespace Analysis.Common.Dialog;

/// <summary>
/// DialogTextBoxView.xaml 交互逻辑
/// </summary>
public partial class DialogTextBoxView:ReactiveWindow<DialogTextBoxViewModel>
{
    public DialogTextBoxView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            this.DataContext = ViewModel;
            ViewModel.ClickCommand.Subscribe(CloseOnResult).DisposeWith(disposables);
            this.Closed += (s, e) => ViewModel?.Dispose();
        });
    }

    private void CloseOnResult(bool result)
    {
        // Invoke runs Close on the window's own thread, whichever thread delivers the result.
        this.Dispatcher.Invoke(this.Close);
    }
}
