/*
 * Launches Analysis.exe from the launcher's own folder after copying any files staged in the
 * update subfolder over the install, then watches the new process for a fixed window. OnStartup
 * wraps Run, so any exception ends in a logged warning and the application shuts down either way.
 * Run refuses a second launch while a main process from this folder is alive, unless --apply is
 * passed; in that case it polls until that process is gone before copying. Copy, launch and health
 * check run in that order on the UI thread, blocking it with sleeps, and each step logs to
 * logs/start.log through Log.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;

namespace Analysis.Start;

/// <summary>
/// 启动器：上位机主程序的<b>宿主</b>，真正被用户双击的入口。
///
/// <para><b>为什么需要它</b>：Velopack 仅发布其更新器（Update.exe）进安装目录，并不发布主程序；
/// 安装目录里原本只有当初构建包时的那一版。所以无论哪种更新方式，真正干活的都得是一个
/// 已经在本机、且永远不会被覆盖的程序——它就是 Start.exe。它的职责极窄：
/// 把 update/ 里下载好的新版本"上场"，启动主程序，并确认主程序健康。</para>
///
/// <para><b>commands</b>：
/// 默认 → 应用 update/ 后启动主程序；<c>--apply</c> → 主程序退出后再应用并重启（升级回调）。
/// 监控退出保持素净，绝不重启，以免覆盖用户想要关闭的那次关闭。</para>
///
/// <para><b>启动保险</b>：健康窗口内主程序若退出（视同崩溃），提示重新安装且不重试，
/// 避免"下了一个坏包就崩"的死循环。</para>
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// 启动器文件夹——同时也是用户安装目录与更新槽位。
    ///
    /// <para>不写死为 current：Velopack 的邻位安装下可执行文件所在目录是 app-x.y.z。</para>
    /// </summary>
    private static readonly string Root = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

    /// <summary>
    /// Resolved against Root when launching, and used without its extension as the process name
    /// that IsMainRunning searches for.
    /// </summary>
    private const string MainExeName = "Analysis.exe";
    private static string UpdateDir => Path.Combine(Root, "update");
    private static string LogsDir => Path.Combine(Root, "logs");

    /// <summary>健康窗口；主程序在此期间退出视为崩溃。</summary>
    private static readonly TimeSpan HealthWindow = TimeSpan.FromSeconds(30);
    private const string InfoFile = "info.json";

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        try
        {
            Run(e.Args);
        }
        catch (Exception ex)
        {
            Log("启动器致命异常：" + ex);
            MessageBox.Show(
                "启动器异常：" + ex.Message,
                "启动器",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
        finally
        {
            // Running in finally makes the launcher exit on every path, including Run's early
            // returns and the end of the health window.
            Shutdown();
        }
    }

    private void Run(string[] args)
    {
        // Matched as an exact argument anywhere in the list; other arguments are ignored.
        bool apply = args.Contains("--apply");
        bool mainRunning = IsMainRunning();

        if (mainRunning)
        {
            if (!apply)
            {
                MessageBox.Show(
                    "软件已在运行中，请勿重复打开。",
                    "提示",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }
            // --apply：调用方已让主程序退出、update/ 已就绪，需等主程序最终退出后立即应用。
            if (!WaitMainExit(TimeSpan.FromSeconds(15)))
            {
                MessageBox.Show(
                    "主程序未能在预期时间内退出，本次升级未应用，请稍后重试。",
                    "软件更新",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                // Returning here leaves update/ untouched, so the staged files are applied on the
                // next launch instead.
                return;
            }
        }

        // Copying only after no main process from this folder is running keeps files in use by a
        // live process from being overwritten. Files stay in update/ afterwards, which also keeps
        // info.json there for OpenFullPackagePage.
        ApplyUpdateFolder();

        Process? proc = LaunchMain();
        if (proc == null)
        {
            MessageBox.Show(
                "主程序缺失或无法启动，请重新下载完整安装包安装。",
                "启动器",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return;
        }

        // --- 启动保险 ---
        if (!MonitorHealth(proc))
        {
            Log("主程序在健康窗口内退出，提示用户重新安装");
            OpenFullPackagePage();
            MessageBox.Show(
                "主程序启动失败，可能是本次升级不完整或存在兼容问题。\n\n已为您打开完整安装包的下载页面，请下载后重新安装即可解决。",
                "软件更新",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void OpenFullPackagePage()
    {
        try
        {
            // The URL comes from the staged metadata in update/, which ApplyUpdateFolder skips and
            // never deletes.
            string infoPath = Path.Combine(UpdateDir, InfoFile);
            if (!File.Exists(infoPath))
                return;

            using var doc = JsonDocument.Parse(File.ReadAllText(infoPath));
            string? url = doc.RootElement.TryGetProperty("fullPackageUrl", out JsonElement u)
                ? u.GetString() : null;
            if (string.IsNullOrWhiteSpace(url))
                return;
            // Only absolute http or https URLs get past this check, so a local path or any other
            // scheme in the metadata is never handed to the shell.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return;

            var psi = new ProcessStartInfo { FileName = url, UseShellExecute = true };
            Process.Start(psi);
            Log($"已打开完整安装包下载页：{url}");
        }
        catch (Exception ex)
        {
            // 打开失败不影响主流程
            Log("打开下载页失败（忽略）：" + ex.Message);
        }
    }

    /// <summary>
    /// 把 update/ 里的新版本复制到安装目录。
    /// update/ 是下载得到的<b>隔离区</b>，从未执行，这是最后一道防线。
    ///
    /// 有校验地复制：每个目标路径必须仍落在 Root 之内（防御畸形/恶意的升级包与路径穿越），
    /// 自身（Start.exe）与元数据（info.json）不应被覆盖。
    /// </summary>
    private void ApplyUpdateFolder()
    {
        if (!Directory.Exists(UpdateDir))
            return;

        // An update/ folder that exists but holds no files ends here, without an "applied 0 files"
        // log line.
        if (!Directory.EnumerateFiles(UpdateDir, "*", SearchOption.AllDirectories).Any())
            return;

        int count = 0;
        foreach (string src in Directory.EnumerateFiles(UpdateDir, "*", SearchOption.AllDirectories))
        {
            // For example, update/bin/a.dll gives "bin\a.dll". Only top-level Start.exe and
            // info.json are excluded; a file with either name in a subfolder is still copied.
            string rel = Path.GetRelativePath(UpdateDir, src);
            // 启动器自身与元数据不被覆盖（避免自更新悖论）
            if (rel.Equals("Start.exe", StringComparison.OrdinalIgnoreCase)
                || rel.Equals(InfoFile, StringComparison.OrdinalIgnoreCase))
                continue;

            string dst = Path.Combine(Root, rel);
            // For example, rel "..\x.dll" normalises to Root's parent and fails this prefix test.
            // Appending a separator to Root also rejects a sibling folder such as "RootX".
            if (!Path.GetFullPath(dst).StartsWith(Path.GetFullPath(Root + Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                Log("升级包路径越界，跳过：" + rel);
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(dst)!);
            // A failing copy throws out of the loop after earlier files were already replaced, and
            // ends in OnStartup's catch without launching.
            File.Copy(src, dst, overwrite: true);
            count++;
        }
        Log($"已应用升级包：{count} 个文件");
    }

    /// <summary>监控主程序存活。健康窗口内主程序退出视为崩溃，返回 false。</summary>
    private bool MonitorHealth(Process proc)
    {
        // Polls every 500 ms, so an exit is noticed at most half a second late. It returns true
        // only when the 30 s deadline passes with the process still alive, so a deliberate close
        // by the user inside the window also counts as a crash.
        DateTime deadline = DateTime.UtcNow + HealthWindow;
        while (DateTime.UtcNow < deadline)
        {
            try
            {
                if (proc.HasExited)
                    return false;
            }
            catch { /* 极端情况下的退化假设主程序仍在运行 */ }
            Thread.Sleep(500);
        }
        return true;
    }

    /// <summary>启动主程序。</summary>
    private Process? LaunchMain()
    {
        string exePath = Path.Combine(Root, MainExeName);
        if (!File.Exists(exePath))
        {
            Log("启动失败：" + exePath + " 不存在");
            return null;
        }
        try
        {
            // Setting the working directory to Root makes relative paths in the main program
            // resolve against the install folder, wherever the launcher was started from.
            var psi = new ProcessStartInfo { FileName = exePath, WorkingDirectory = Root, UseShellExecute = false };
            // Run treats a null result the same as a missing exe.
            return Process.Start(psi);
        }
        catch (Exception ex)
        {
            Log("启动主程序异常：" + ex);
            return null;
        }
    }

    /// <summary>判断主程序是否在"本安装目录"内运行。先按进程名筛，再校验路径，避免匹配到卸载目录等。</summary>
    private bool IsMainRunning()
    {
        // GetProcessesByName expects the name without ".exe", so this yields "Analysis".
        string name = Path.GetFileNameWithoutExtension(MainExeName);
        foreach (Process p in Process.GetProcessesByName(name))
        {
            try
            {
                string? path = p.MainModule?.FileName;
                // Matching on Root plus a trailing separator keeps a same-named Analysis process
                // installed in another folder, a sibling such as "RootX" included, from blocking
                // this launch; MainModule can throw for processes this user cannot inspect, and
                // those are skipped.
                if (path != null && path.StartsWith(Root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch { }
        }
        return false;
    }

    private bool WaitMainExit(TimeSpan timeout)
    {
        // Rescans all processes every 500 ms; with the 15 s timeout passed by Run, that is about
        // 30 checks.
        DateTime deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (!IsMainRunning())
                return true;
            Thread.Sleep(500);
        }
        return false;
    }

    /// <summary>
    /// 启动器自身日志：logs/start.log。
    /// 只记录启动器进程的生命周期事件（启动、应用升级、监控、退出），与主程序日志分开。
    /// </summary>
    private static void Log(string message)
    {
        try
        {
            // The folder is created on each call, so logging works before anything else has made
            // logs/. Any I/O error, such as a locked file, is swallowed.
            Directory.CreateDirectory(LogsDir);
            File.AppendAllText(
                Path.Combine(LogsDir, "start.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [INF] {message}{Environment.NewLine}");
        }
        catch { /* 日志失败不影响启动 */ }
    }
}
