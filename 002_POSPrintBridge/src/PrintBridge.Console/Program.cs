/*
 * Runs the print bridge as a console process: it reads launch arguments and saved settings, then
 * sends every message to both the console and a daily log file. Depending on AutoConnectOutletHub,
 * it runs PrintBridgeConnections or a single PrintBridge until Ctrl+C cancels the shared token.
 * Exit code 2 means bad arguments or settings, 1 a failure while running, 0 otherwise.
 */
using System.Text.Json;

internal static class Program
{
	public static async Task<int> Main(string[] args)
	{
		BridgeLaunchOptions launchOptions;
		BridgeSettings settings;
		try
		{
			launchOptions = BridgeLaunchOptions.Parse(args);
			// Credentials are not checked here; settings.Validate runs later, only once the bridge
			// is going to start.
			settings = BridgeSettings.Load(validateCredentials: false);
			settings.ApplyLaunchOptions(launchOptions);
		}
		catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException or JsonException)
		{
			Console.Error.WriteLine(ex.Message);
			return 2;
		}

		using var output = new BridgeConsoleOutput(BridgeStorage.LogDirectory);
		using var cancellation = new CancellationTokenSource();
		Console.CancelKeyPress += (_, e) =>
		{
			// Setting Cancel keeps the process alive, so the run loop stops through the token and
			// Main can log and dispose.
			e.Cancel = true;
			output.Log("Stopping.");
			cancellation.Cancel();
		};

		output.Log($"Print Bridge {settings.BridgeName}: settings {BridgeStorage.SettingsFile}, logs {BridgeStorage.LogDirectory}.");
		if (BridgePrivilegeGuard.IsElevated)
		{
			output.Log("Warning: running as administrator. Run the bridge as the signed-in user; outlet access is kept per user.");
		}

		if (!settings.StartBridgeOnLaunch)
		{
			output.Log("Not started (--no-start or StartBridgeOnLaunch is off). Run with --start to print.");
			return 0;
		}

		try
		{
			settings.Validate();
			if (settings.AutoConnectOutletHub)
			{
				using var connections = new PrintBridgeConnections(settings, output.Log, output.Status,
					printers => output.Log("Local printers: " + (printers.Count == 0 ? "none" : string.Join(", ", printers))),
					outlets => output.Log("Outlets: " + string.Join(", ", outlets.Select(outlet => $"{outlet.OutletName} (#{outlet.OutletId})"))));
				await connections.RunAsync(cancellation.Token);
			}
			else
			{
				using var bridge = new PrintBridge(settings);
				bridge.Logged += (_, message) => output.Log(message);
				bridge.StatusChanged += (_, status) => output.Status(status);
				bridge.PrintersChanged += (_, printers) => output.Log("Local printers: " + (printers.Count == 0 ? "none" : string.Join(", ", printers)));
				await bridge.RunAsync(cancellation.Token);
			}
		}
		catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
		{
		}
		catch (Exception ex)
		{
			// A Ctrl+C cancellation is caught above and falls through to exit 0; any other
			// exception ends here with code 1.
			output.Log("Stopped: " + ex.Message);
			return 1;
		}

		output.Log("Stopped.");
		return 0;
	}
}

internal sealed class BridgeConsoleOutput : IDisposable
{
	private readonly object _gate = new();
	private readonly StreamWriter _file;
	private readonly string _statusFile;

	public BridgeConsoleOutput(string folder)
	{
		Directory.CreateDirectory(folder);
		// Appends to a file named by the start date, flushing each line as it is written.
		_file = new StreamWriter(Path.Combine(folder, $"bridge-{DateTime.Now:yyyyMMdd}.log"), append: true) { AutoFlush = true };
		_statusFile = Path.Combine(folder, "status.txt");
	}

	public void Log(string message) => Write(message);

	public void Status(string status)
	{
		Write("Status: " + status);
		lock (_gate)
		{
			// The file is overwritten each time, so it holds only the latest status with its
			// timestamp.
			File.WriteAllText(_statusFile, $"{DateTime.Now:O} {status}{Environment.NewLine}");
		}
	}

	private void Write(string message)
	{
		var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}";
		// One lock keeps lines from concurrent callers whole, and Status shares it for the status
		// file.
		lock (_gate)
		{
			Console.WriteLine(line);
			_file.WriteLine(line);
		}
	}

	public void Dispose() => _file.Dispose();
}
