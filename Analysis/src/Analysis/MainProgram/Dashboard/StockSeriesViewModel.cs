/*
 * Base for dashboard widgets that load one stock's rows. A subclass fixes a URL prefix and a
 * display name; LoadAsync appends the stock code, fetches a list through IApiClientService
 * (resolved from Splat at construction) and replaces Rows. Failures returned by the API show in
 * ErrorMessage, while exceptions from the call propagate after IsLoading is reset.
 */
using System.Collections.ObjectModel;
using Analysis.Services;
using MainService.Shared.Dtos;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using Splat;

namespace Analysis.MainProgram.Dashboard;

/// <summary>
/// 单只股票的一组数据行（通过 IApiClientService 加载）
/// </summary>
/// <typeparam name="TRow">数据行类型</typeparam>
public abstract partial class StockSeriesViewModel<TRow> : ReactiveObject
{
    private readonly IApiClientService _apiClient;
    private readonly string _pathPrefix;
    private readonly string _seriesName;

    [Reactive] private ObservableCollection<TRow> _rows = [];
    [Reactive] private string _title;
    [Reactive] private string _errorMessage = string.Empty;
    [Reactive] private bool _isLoading;

    protected StockSeriesViewModel(string pathPrefix, string seriesName)
    {
        _apiClient = Locator.Current.GetService<IApiClientService>()
                     ?? throw new InvalidOperationException("无法获取 IApiClientService 实例");
        _pathPrefix = pathPrefix;
        _seriesName = seriesName;
        _title = seriesName;
    }

    /// <summary>
    /// 加载指定股票的数据；失败时清空数据并显示错误
    /// </summary>
    public async Task LoadAsync(string secuCode)
    {
        IsLoading = true;
        ErrorMessage = string.Empty;
        try
        {
            // Example: prefix "api/stock/minute/" and code " 600519 " request
            // "api/stock/minute/600519"; escaping stops a '/' in the code from changing the path.
            var result = await _apiClient.GetAsync<List<TRow>>(_pathPrefix + Uri.EscapeDataString(secuCode.Trim()));
            if (!result.Succeeded)
            {
                // A new empty collection is assigned, and Title keeps its previous value.
                Rows = [];
                ErrorMessage = $"{_seriesName}加载失败：{result.Errors}";
                Log.Warning("{Series}加载失败：{SecuCode}，{Errors}", _seriesName, secuCode, result.Errors);
                return;
            }

            // Null data counts as empty, which shows the no-data message.
            Rows = new ObservableCollection<TRow>(result.Data ?? []);
            Title = $"{_seriesName} · {secuCode.Trim()}";
            if (Rows.Count == 0)
                ErrorMessage = "暂无数据";
        }
        finally
        {
            // Reset even when GetAsync throws.
            IsLoading = false;
        }
    }
}

/// <summary>
/// 分时走势（StockMinuteFullDto 序列）
/// </summary>
public class IntradayViewModel() : StockSeriesViewModel<StockMinuteFullDto>("api/stock/minute/", "分时走势");

/// <summary>
/// 主力资金流向（StockCapitalFlowDto 序列）
/// </summary>
public class MainCapitalFlowViewModel() : StockSeriesViewModel<StockCapitalFlowDto>("api/stock/capital-flow/", "主力资金");
