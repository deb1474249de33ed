using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ReactiveUI;

/// <summary>
/// ViewModel 的 WhenActivated 兼容扩展
/// 作用：适配传统的 WhenActivated 用法（使用 CompositeDisposable 管理订阅）
/// 核心说明：订阅在 ViewModel 的 Activator 取消激活时自动释放
/// </summary>
public static class WhenActivatedCompatViewModel
{
    /// <summary>
    /// 兼容 ViewModel 激活和销毁的 WhenActivated 扩展方法
    /// 基于 Activator 的取消激活通知实现资源自动释放
    /// </summary>
    /// <typeparam name="TViewModel">必须实现 IActivatableViewModel 接口的 ViewModel 类型</typeparam>
    /// <param name="vm">目标 ViewModel 实例</param>
    /// <param name="block">立即执行的初始化代码，提供 CompositeDisposable 用于管理订阅</param>
    public static void WhenActivated<TViewModel>(
        this TViewModel vm,
        Action<CompositeDisposable> block)
        where TViewModel : class, IActivatableViewModel
    {
        // 1. 获取 ViewModel 的 Activator
        // Activator 负责追踪 ViewModel 的激活状态
        var activator = vm.Activator;

        // 2. 创建 CompositeDisposable，用于管理本次调用的所有订阅
        var cd = new CompositeDisposable();

        // 3. 执行用户业务逻辑：立即执行用户传入的初始化代码
        block(cd);

        // 4. 自动绑定退出激活 → 自动释放订阅
        // 使用 flag 防止 Deactivated 重复触发，确保订阅只被释放一次
        bool done = false;
        // Declared before the subscription so the handler can capture it; if Deactivated fires
        // synchronously during Subscribe, deact is still null here.
        IDisposable? deact = null;

        // 监听 Deactivated：当 Activator 取消激活时自动触发
        deact = activator.Deactivated.Subscribe(_ =>
        {
            // 防止重复触发：确保 Deactivated 只处理一次
            if (done) return;
            // Set before disposing, so a second Deactivated notification does nothing and cd is
            // disposed at most once.
            done = true;

            // 自动释放本次注册的所有订阅
            cd.Dispose();

            // 释放 Deactivated 订阅自身，防止内存泄漏
            deact!.Dispose();
        });

        // 将 Deactivated 订阅加入 CompositeDisposable
        // 确保 CompositeDisposable 被释放时，Deactivated 订阅也会被释放
        cd.Add(deact);
    }
}
