/*
 * ReactiveUI view for IntradayViewModel that sets its DataContext once activated.
 */
using Analysis.MainProgram.Dashboard;
using ReactiveUI;
using System.Windows;

namespace Analysis.MainProgram.Dashboard.DashboardWidgets;

public partial class IntradayView : ReactiveUserControl<IntradayViewModel>
{
    public IntradayView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // Plain XAML bindings read DataContext, not ViewModel, so it is copied here.
            DataContext = ViewModel;
        });
    }
}
