// Stand-in for ReactiveUI.WPF (not served here): the two view base classes this program's XAML and
// code-behind derive from, and the "http://reactiveui.net" XML namespace they are declared under.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI;

/// <summary>
/// A window that is the view of a <typeparamref name="TViewModel"/>.
/// </summary>
public class ReactiveWindow<TViewModel> : Window, IViewFor<TViewModel>
    where TViewModel : class
{
    /// <summary>The view model, as a dependency property so XAML can bind to it.</summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(TViewModel), typeof(ReactiveWindow<TViewModel>));

    public TViewModel? ViewModel
    {
        get => (TViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel?)value;
    }
}

/// <summary>
/// A user control that is the view of a <typeparamref name="TViewModel"/>.
/// </summary>
public class ReactiveUserControl<TViewModel> : UserControl, IViewFor<TViewModel>
    where TViewModel : class
{
    /// <summary>The view model, as a dependency property so XAML can bind to it.</summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(TViewModel), typeof(ReactiveUserControl<TViewModel>));

    public TViewModel? ViewModel
    {
        get => (TViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TViewModel?)value;
    }
}
