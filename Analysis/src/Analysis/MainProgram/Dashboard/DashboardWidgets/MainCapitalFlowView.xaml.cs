/*
 * WPF code-behind for a ReactiveUI control that makes its view model the binding source once the
 * view activates.
 */
using System.Windows;
using System.Windows.Controls;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using ReactiveUI;

namespace Analysis.MainProgram.Dashboard.DashboardWidgets;

public partial class MainCapitalFlowView : ReactiveUserControl<MainCapitalFlowViewModel>
{
    public MainCapitalFlowView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // The constructor never sets ViewModel, so it is copied into DataContext on activation
            // instead.
            DataContext = ViewModel;
        });
    }
}
