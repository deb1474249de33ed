/*
 * Runs the WPF startup sequence and the matching shutdown cleanup. Serilog is set up first so that
 * every later step can log, then come the scheduler provider, the global exception handlers, the
 * exit hook, configuration loading and validation, service registration, the main window and a
 * background update check that is not awaited. Any exception during startup is logged as fatal and
 * shown with its whole inner-exception chain, and the app then shuts down with exit code 1. On
 * exit, the service provider resolved from Splat is disposed and Serilog is flushed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Threading.Tasks;
using Analysis.Common.Core;
using Analysis.Config;
using Analysis.Di;
using Analysis.Logging;
using Analysis.MainProgram;
using Serilog;
using Splat;

namespace Analysis
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // 1. 优先初始化 Serilog（所有注册操作的日志，此时已可用）
                SerilogConfig.InitializeSerilog();
                Log.Information("========== 应用开始启动 ==========");

                SchedulerProvider.InitializeWithDefault();
                Log.Information("✅ 调度器提供者初始化完成"); // 日志验证

                // 2. 注册全局异常处理
                RegisterGlobalExceptionHandlers();
                // The exit hook is attached before configuration loads, so a failed startup that
                // calls Shutdown(1) still reaches OnAppExit and flushes the fatal log.
                System.Windows.Application.Current.Exit += OnAppExit;

                // 3. 读取并验证配置
                var config = ConfigurationSetup.BuildConfiguration();
                Log.Information("配置文件加载完成，开始验证核心配置");
                // Any exception from validation, service registration or showing the window lands
                // in the catch below.
                ConfigurationSetup.ValidateCoreConfig(config);
                Log.Information("核心配置验证通过，开始构建ReactiveUI应用并注册服务");

                // 4. 构建 ReactiveUI 应用并注册服务
                ServiceRegistration.BuildReactiveUIApp(config);

                Log.Information("ReactiveUI应用构建完成，所有服务注册成功");
                // 5. 启动主窗口
                new MainView().Show();
                Log.Information("主窗口显示成功，应用启动完成 ==========");
                // A fault in this task is not observed here; if it stays unobserved, the
                // UnobservedTaskException handler registered above logs it.
                _ = Services.AutoUpdate.StartupUpdateChecker.RunAsync();// 启动后台更新检查，不等待其完成
            }
            catch (Exception ex)
            {
                // Example: an exception "A" wrapping an inner "B" gives "应用启动失败：A\n内部原因：B".
                var errorMsg = $"应用启动失败：{ex.GetFullErrorMessage()}";
                Log.Fatal(ex, errorMsg);
                System.Windows.MessageBox.Show(errorMsg, "启动致命错误", MessageBoxButton.OK, MessageBoxImage.Error);
                // Shutdown raises Exit, so OnAppExit still runs after this.
                System.Windows.Application.Current.Shutdown(1);
            }
        }

        /// <summary>
        /// 注册全局异常处理（覆盖 UI 线程、非 UI 线程与异步任务异常）
        /// </summary>
        private void RegisterGlobalExceptionHandlers()
        {
            // UI线程异常（可恢复）
            DispatcherUnhandledException += (s, e) =>
            {
                Log.Error(e.Exception, "【UI线程】未处理异常");
                // Marking the exception handled keeps the application running instead of
                // terminating on a UI-thread exception.
                e.Handled = true;
            };

            // 非UI线程异常（不可恢复，明确标记Fatal+检查空值）
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                // ExceptionObject is typed object, so a thrown value that is not an Exception is
                // skipped without logging.
                if (e.ExceptionObject is Exception ex)
                {
                    Log.Fatal(ex, "【非UI线程】未处理致命异常，应用即将崩溃");
                }
            };

            // Task异步异常
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                Log.Error(e.Exception, "【异步任务】未观察的异常");
                // Marking the exception observed stops it from being treated as unhandled later.
                e.SetObserved();
            };
        }

        /// <summary>
        /// 应用退出时释放全局资源与日志
        /// </summary>
        private void OnAppExit(object sender, ExitEventArgs e)
        {
            Log.Information("========== 应用开始退出，释放全局资源 ==========");
            // 释放Splat DI容器（第三方注册容器）
            var currentServiceProvider = Splat.Locator.Current.GetService<IServiceProvider>();
            (currentServiceProvider as IDisposable)?.Dispose();

            Log.Information("全局资源释放完成，Serilog日志已刷新 ==========");

            // 释放Serilog资源（刷日志到文件）
            Log.CloseAndFlush();
        }
    }
    /// <summary>
    /// Supplies the message chain used by the startup failure dialog and its log entry.
    /// </summary>
    internal static class ExceptionExtensions
    {
        /// <summary>
        /// 拼接异常及其所有内部异常的消息
        /// </summary>
        public static string GetFullErrorMessage(this Exception ex)
        {
            // A null exception yields an empty string rather than throwing.
            if (ex == null) return string.Empty;

            // 第一层：异常消息
            var message = ex.Message;

            // 第二层：内部异常
            var innerEx = ex.InnerException;
            // Walks the whole chain: "A" → "B" → "C" becomes "A\n内部原因：B\n内部原因：C".
            while (innerEx != null)
            {
                message += $"\n内部原因：{innerEx.Message}";
                innerEx = innerEx.InnerException;
            }

            return message;
        }
    }
}
