/*
 * Derives install-relative paths from the application base directory with trailing separators
 * trimmed, placing logs, updates, user config and Start.exe under it.
 */
namespace Analysis.Config
{
    public static class InstallLayout
    {
        public static string InstallRoot => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        public static string LogsDir => Path.Combine(InstallRoot, "logs");
        public static string UpdateDir => Path.Combine(InstallRoot, "update");
		public static string UserConfigPath => Path.Combine(InstallRoot, "config", "appsettings.user.json");
		public static string StartExePath => Path.Combine(InstallRoot, "Start.exe");
	}
}
