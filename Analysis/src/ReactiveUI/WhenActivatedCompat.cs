using System;
using System.Reactive.Disposables;

namespace ReactiveUI;

/// <summary>
/// ReactiveUI 库兼容扩展（基于 ReactiveUI 库的核心扩展）
/// </summary>
public static class WhenActivatedCompat
{
    /// <summary>
    /// 激活视图的扩展方法，适配 ReactiveUI 原本的 API 签名
    /// </summary>
    /// <typeparam name="TView">必须实现 IViewFor 接口的视图类型</typeparam>
    /// <param name="view">目标视图实例</param>
    /// <param name="block">激活后要执行的代码块，接收 CompositeDisposable 用于管理资源释放</param>
    public static void WhenActivated<TView>(
        this TView view, 
        Action<CompositeDisposable> block)
        where TView : class, IViewFor // 对齐 ReactiveUI 的约束（IViewFor 是 ReactiveUI 库自带接口）
    {
        // 调用 ReactiveUI 库原生的 WhenActivated 方法（方法完全归属 ReactiveUI.ViewForMixins）
        // IViewFor 继承自 IActivatableView，view 直接作为 IActivatableView 传入
        ViewForMixins.WhenActivated(
            view,
            d => 
            {
                // The library hands each activation its own registration delegate; a fresh
                // CompositeDisposable per activation means a reactivated view starts with an empty
                // set rather than one already disposed.
                var disposable = new CompositeDisposable();
                d(disposable); // 库的方法会自动管理这个 CompositeDisposable
                // Registration comes first so every subscription added by block is released when
                // the view deactivates.
                block(disposable); // 把你的业务代码传入库的方法
            });
    }
}
