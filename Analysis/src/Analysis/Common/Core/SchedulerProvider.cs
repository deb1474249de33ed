using System.Reactive.Concurrency;
using System.Windows.Threading;

namespace Analysis.Common.Core;

/// <summary>
/// 默认调度器提供程序
/// 使用指定的 Dispatcher 和系统默认调度器
/// </summary>
public class DefaultSchedulerProvider : ISchedulerProvider
{
    private readonly IScheduler _mainThreadScheduler;

    /// <summary>
    /// 创建默认调度器提供程序
    /// </summary>
    /// <param name="dispatcher">WPF Dispatcher（可选，默认为当前线程的 Dispatcher）</param>
    public DefaultSchedulerProvider(Dispatcher? dispatcher = null)
    {
        // CurrentDispatcher belongs to the calling thread and is created if that thread has none.
        // Construct this on the UI thread or pass the UI dispatcher, or MainThread targets the
        // wrong thread.
        var uiDispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;
        // Work scheduled here is posted to the dispatcher queue, not run inline.
        _mainThreadScheduler = new SynchronizationContextScheduler(
            new DispatcherSynchronizationContext(uiDispatcher));
    }

    /// <inheritdoc/>
    public IScheduler MainThread => _mainThreadScheduler;

    /// <inheritdoc/>
    public IScheduler Background => TaskPoolScheduler.Default;

    /// <inheritdoc/>
    public IScheduler Immediate => ImmediateScheduler.Instance;

    /// <inheritdoc/>
    public IScheduler CurrentThread => CurrentThreadScheduler.Instance;

    /// <inheritdoc/>
    public IScheduler TaskPool => TaskPoolScheduler.Default;
}

/// <summary>
/// 调度器提供程序静态访问器
/// 提供全局唯一的调度器访问点
/// </summary>
public static class SchedulerProvider
{
    /// <summary>
    /// Null until Initialize runs or Current is first read.
    /// </summary>
    private static ISchedulerProvider? _current;
    private static readonly object _lock = new();

    /// <summary>
    /// 当前调度器提供程序
    /// </summary>
    public static ISchedulerProvider Current
    {
        get
        {
            // The unlocked check skips the lock once set. The ??= inside the lock keeps racing
            // threads from creating two defaults.
            if (_current == null)
            {
                lock (_lock)
                {
                    // The lazy default binds to the dispatcher of whichever thread first reads
                    // Current. Without Initialize, that first read must come from the UI thread.
                    _current ??= new DefaultSchedulerProvider();
                }
            }

            return _current;
        }
    }

    /// <summary>
    /// 初始化调度器提供程序
    /// 必须在程序启动时调用
    /// </summary>
    /// <param name="provider">调度器提供程序</param>
    /// <exception cref="ArgumentNullException">provider 为 null 时抛出</exception>
    public static void Initialize(ISchedulerProvider provider)
    {
        // Null is rejected before locking, so the current provider stays unchanged.
        if (provider == null)

            throw new ArgumentNullException(nameof(provider));
        // Replaces any provider, including a lazily created default. Schedulers already read from
        // the old provider keep running there.
        lock (_lock)

            _current = provider;
    }

    /// <summary>
    /// 使用默认设置初始化（推荐在 WPF 应用程序中使用）
    /// </summary>
    /// <param name="dispatcher">可选的 Dispatcher</param>
    public static void InitializeWithDefault(Dispatcher? dispatcher = null)
    {
        // With no dispatcher passed, this must be called on the UI thread.
        Initialize(new DefaultSchedulerProvider(dispatcher ?? Dispatcher.CurrentDispatcher));
    }

    /// <summary>
    /// 使用测试调度器初始化
    /// 用于单元测试场景
    /// </summary>
    /// <param name="testScheduler">测试用的调度器</param>
    public static void InitializeForTesting(IScheduler testScheduler)
    {
        if (testScheduler == null)
            throw new ArgumentNullException(nameof(testScheduler));
        Initialize(new TestSchedulerProvider(testScheduler));
    }

    /// <summary>
    /// 重置调度器提供程序（主要用于测试）
    /// </summary>
    public static void Reset()
    {
        // After this, the next read of Current creates a new default on the reading thread.
        lock (_lock)

            _current = null;
    }

    /// <summary>
    /// 主线程调度器（快捷访问）
    /// </summary>
    public static IScheduler MainThread => Current.MainThread;

    /// <summary>
    /// 后台线程调度器（快捷访问）
    /// </summary>
    public static IScheduler Background => Current.Background;

    /// <summary>
    /// 即时调度器（快捷访问）
    /// </summary>
    public static IScheduler Immediate => Current.Immediate;

    /// <summary>
    /// 当前线程调度器（快捷访问）
    /// </summary>
    public static IScheduler CurrentThread => Current.CurrentThread;

    /// <summary>
    /// 任务池调度器（快捷访问）
    /// </summary>
    public static IScheduler TaskPool => Current.TaskPool;
}

/// <summary>
/// 测试调度器提供程序
/// 用于将所有操作派发到同一个（测试用的）调度器
/// </summary>
public class TestSchedulerProvider : ISchedulerProvider
{
    /// <summary>
    /// All five properties return this one scheduler, so UI and background work advance together
    /// under test time.
    /// </summary>
    private readonly IScheduler _testScheduler;

    /// <summary>
    /// 创建测试调度器提供程序
    /// </summary>
    /// <param name="testScheduler">测试用的调度器</param>
    public TestSchedulerProvider(IScheduler testScheduler)
    {
        _testScheduler = testScheduler ?? throw new ArgumentNullException(nameof(testScheduler));
    }

    /// <inheritdoc/>
    public IScheduler MainThread => _testScheduler;

    /// <inheritdoc/>
    public IScheduler Background => _testScheduler;

    /// <inheritdoc/>
    public IScheduler Immediate => _testScheduler;

    /// <inheritdoc/>
    public IScheduler CurrentThread => _testScheduler;

    /// <inheritdoc/>
    public IScheduler TaskPool => _testScheduler;
}
