/*
 * Runs a task without awaiting it, while making sure any fault is logged and observed.
 */
using Serilog;

namespace Analysis.MainProgram.Core;

/// <summary>
/// Task 扩展
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// 不等待地运行任务：异常记录日志并交给 <paramref name="onError"/>，不会成为未观察的任务异常
    /// </summary>
    public static void FireAndForgetSafe(this Task task, Action<Exception>? onError = null)
    {
        task.ContinueWith(t =>
        {
            // OnlyOnFaulted guarantees Exception is set, and GetBaseException unwraps the
            // AggregateException; a cancelled task runs no continuation and is not logged.
            var ex = t.Exception!.GetBaseException();
            Log.Error(ex, "后台任务异常");
            onError?.Invoke(ex);
        }, TaskContinuationOptions.OnlyOnFaulted);
    }
}
