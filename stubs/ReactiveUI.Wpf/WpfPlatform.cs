// Stand-in for ReactiveUI.WPF (not served here): view activation from WPF's Loaded/Unloaded (and a
// window's Closed), registered with Splat through the ReactiveUI builder.
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI.Builder;
using ReactiveUI.Primitives.Concurrency;
using Splat;

namespace ReactiveUI.Wpf;

/// <summary>
/// Activates a WPF view while it is loaded.
/// </summary>
public sealed class WpfActivationForViewFetcher : IActivationForViewFetcher
{
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view)
    {
        var element = (FrameworkElement)view;
        var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
            h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
        var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
            h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
        // A window raises Closed, not Unloaded, when it goes away.
        var closed = element is Window window
            ? Observable.FromEventPattern(h => window.Closed += h, h => window.Closed -= h).Select(_ => false)
            : Observable.Never<bool>();
        var current = element.IsLoaded ? Observable.Return(true) : Observable.Empty<bool>();
        return current.Concat(Observable.Merge(loaded, unloaded, closed)).DistinctUntilChanged();
    }
}

/// <summary>
/// Sets ReactiveUI up for WPF.
/// </summary>
public static class WpfPlatform
{
    /// <summary>
    /// Registers WPF view activation; the main-thread sequencer posts to the calling thread's
    /// synchronization context (the dispatcher's, on WPF's UI thread).
    /// </summary>
    public static IReactiveUIBuilder WithWpf(this IReactiveUIBuilder builder)
    {
        ISequencer mainThread = SynchronizationContext.Current is { } context
            ? new SynchronizationContextSequencer(context)
            : CurrentThreadSequencer.Instance;
        return builder.ForCustomPlatform(mainThread,
            resolver => resolver.RegisterConstant<IActivationForViewFetcher>(new WpfActivationForViewFetcher()));
    }
}
