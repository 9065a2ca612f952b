/// <summary>
/// Resolves the bridge's writable locations under the machine-wide application data folder.
/// EnsureReady creates the data and log folders and seeds the settings file from a copy beside the
/// executable, never overwriting an existing one. ResolveMutableFolder keeps rooted paths, turns
/// blanks into print-spool, and places relative names under the data directory.
/// </summary>
internal static class BridgeStorage
{
	public static string SettingsFile => Path.Combine(DataDirectory, "bridge-settings.json");
	public static string LogDirectory => Path.Combine(DataDirectory, "logs");

	public static string DataDirectory { get; } = Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
		"GaldaNo",
		"PrintBridge");

	public static void EnsureReady()
	{
		Directory.CreateDirectory(DataDirectory);
		Directory.CreateDirectory(LogDirectory);

		var pendingExampleSettings = Path.Combine(AppContext.BaseDirectory, "bridge-settings.json");
		if (!File.Exists(SettingsFile) && File.Exists(pendingExampleSettings))
		{
			File.Copy(pendingExampleSettings, SettingsFile, overwrite: false);
		}
	}

	public static string ResolveMutableFolder(string path)
	{
		var value = string.IsNullOrWhiteSpace(path) ? "print-spool" : path.Trim();
		return Path.IsPathRooted(value) ? value : Path.Combine(DataDirectory, value);
	}
}
