/*
 * Sets the global Serilog logger to write Information and above to daily files.
 */
using Analysis.Config;
using Serilog;

namespace Analysis.Logging;

/// <summary>
/// Serilog 初始化
/// </summary>
public static class SerilogConfig
{
    /// <summary>
    /// 日志写入安装目录 logs/ 下按天滚动的文件
    /// </summary>
    public static void InitializeSerilog()
    {
        // Serilog inserts the date before the extension of analysis-.log and deletes all but the
        // newest 30 files.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(Path.Combine(InstallLayout.LogsDir, "analysis-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 30)
            .CreateLogger();
    }
}
