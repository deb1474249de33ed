using System.Reactive.Concurrency;

namespace Analysis.Common.Core;

/// <summary>
/// 调度器提供程序（主线程、后台、即时、当前线程、任务池）
/// </summary>
public interface ISchedulerProvider
{
    /// <summary>主线程（UI）调度器</summary>
    IScheduler MainThread { get; }

    /// <summary>后台线程调度器</summary>
    IScheduler Background { get; }

    /// <summary>即时调度器</summary>
    IScheduler Immediate { get; }

    /// <summary>当前线程调度器</summary>
    IScheduler CurrentThread { get; }

    /// <summary>任务池调度器</summary>
    IScheduler TaskPool { get; }
}
