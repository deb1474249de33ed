using ReactiveUI;

namespace Analysis.MainProgram.User.Ticket;

/// <summary>
/// 工单中心窗口
/// </summary>
public partial class TicketCenterView : ReactiveWindow<TicketCenterViewModel>
{
    public TicketCenterView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            DataContext = ViewModel;
        });
        // Closing stops the view model's polling timer.
        Closed += (_, _) => ViewModel?.Dispose();
    }
}
