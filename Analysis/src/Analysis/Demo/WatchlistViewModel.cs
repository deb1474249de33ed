/*
 * Resolves IWatchlistApiClient from the Splat locator at construction and throws if it is not
 * registered, so registration must happen before this view model is created. Dispose releases
 * anything added to _disposables.
 */
using Analysis.Services;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Disposables;

namespace Analysis.Demo
{
    /// <summary>
    /// 自选股管理视图模型
    /// </summary>
    public class WatchlistViewModel : ReactiveObject, IDisposable
    {
        private readonly IWatchlistApiClient _watchlistApiClient;
        private readonly CompositeDisposable _disposables = new();

        public WatchlistViewModel()
        {
            _watchlistApiClient = Locator.Current.GetService<IWatchlistApiClient>()
                ?? throw new InvalidOperationException("无法获取 IWatchlistApiClient 实例");
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }
    }
}
