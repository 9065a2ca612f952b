/// <summary>
/// Parses launch switches. Each argument is trimmed, stripped of leading '-' or '/', and
/// lowercased. "minimized" or "tray" set StartMinimized, and "start" or "no-start" set
/// StartBridgeOnLaunch, with the last one winning. Any other value, even an empty one, throws
/// ArgumentException. StartBridgeOnLaunch stays null when neither switch is given.
/// </summary>
internal sealed class BridgeLaunchOptions
{
	public bool StartMinimized { get; set; }
	public bool? StartBridgeOnLaunch { get; set; }

	public static BridgeLaunchOptions Parse(IEnumerable<string> args)
	{
		var options = new BridgeLaunchOptions();

		foreach (var arg in args)
		{
			switch (arg.Trim().TrimStart('-', '/').ToLowerInvariant())
			{
				case "minimized":
				case "tray":
					options.StartMinimized = true;
					break;
				case "start":
					options.StartBridgeOnLaunch = true;
					break;
				case "no-start":
					options.StartBridgeOnLaunch = false;
					break;
				default:
					throw new ArgumentException($"Unknown option '{arg}'. Options: --start, --no-start, --minimized.");
			}
		}

		return options;
	}
}
