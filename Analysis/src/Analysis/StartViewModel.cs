/*
 * Simulated keyword search driven by changes to SearchText. Input is throttled to 500 ms, blank
 * text is dropped, and the work is marshalled to the main-thread scheduler before each search
 * runs. A search sets IsSearching and a progress message, waits one second, and then posts a
 * result. A running counter makes sure only the newest search writes the final result.
 */
using System;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Analysis.Common.Core;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Analysis;

public class StartViewModel : ReactiveObject, IDisposable
{
    private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new();
    private string _searchText = string.Empty;

    private string _searchResult = "请输入关键词开始搜索";

    private bool _isSearching;

    /// <summary>
    /// Counter for the most recent search; each call to ExecuteSearch increments it and keeps its
    /// own copy.
    /// </summary>
    private int _searchId;

    public StartViewModel()
    {
        // Typing "a", "ab" and "abc" within 500 ms and then pausing triggers a single search, for
        // "abc" only.
        this.WhenAnyValue(x => x.SearchText)
      .Throttle(TimeSpan.FromMilliseconds(500))
      .Where(text => !string.IsNullOrWhiteSpace(text))
      .ObserveOn(SchedulerProvider.MainThread)
      .Subscribe(async text =>
      {
          await ExecuteSearch(text);
      })
      .DisposeWith(_disposables);

    }

    public string SearchText
    {
        get => _searchText;
        set => this.RaiseAndSetIfChanged(ref _searchText, value);
    }

    public string SearchResult
    {
        get => _searchResult;
        set => this.RaiseAndSetIfChanged(ref _searchResult, value);
    }

    public bool IsSearching
    {
        get => _isSearching;
        set => this.RaiseAndSetIfChanged(ref _isSearching, value);
    }

    private async Task ExecuteSearch(string keyword)
    {
        // Example: search 1 is still delayed when search 2 starts, so _searchId becomes 2. Search
        // 1 then compares 1 with 2 and leaves the result alone.
        var searchId = ++_searchId;
        IsSearching = true;
        SearchResult = $"正在搜索「{keyword}」...";

        await Task.Delay(1000);

        // A newer search started meanwhile; it sets the result and ends the loading state.
        if (searchId != _searchId) return;
        SearchResult = $"搜索结果：找到与「{keyword}」相关的内容（ReactiveUI Demo）";
        IsSearching = false;
    }

    public void Dispose()
    {
        // Disposing ends the SearchText subscription, so no further searches start.
        _disposables.Dispose();
    }

}
