/*
 * Hosts the broadcast view model: activation makes it the DataContext, points its CloseAction at
 * this window's Close, and disposes it once the window closes.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Analysis.MainProgram.User.Broadcast;

public partial class BroadcastWindow : ReactiveWindow<BroadcastViewModel>
{
    public BroadcastWindow()
    {
        InitializeComponent();
        
        this.WhenActivated(disposables =>
        {
            DataContext = ViewModel;
            
            ViewModel!.CloseAction = () => Close();
            
            Closed += (_, _) => ViewModel?.Dispose();
        });
    }
}
