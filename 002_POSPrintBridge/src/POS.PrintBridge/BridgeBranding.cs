/*
 * Loads the application icon and wordmark image from files beside the executable, returning null
 * when a file is missing or cannot be loaded.
 */
using System.Drawing;

internal static class BridgeBranding
{
	public static Icon? LoadIcon()
	{
		var source = Path.Combine(AppContext.BaseDirectory, "appicon.ico");
		try
		{
			return File.Exists(source) ? new Icon(source) : null;
		}
		catch
		{
			return null;
		}
	}

	public static Image? LoadWordmark()
	{
		var source = Path.Combine(AppContext.BaseDirectory, "branding", "galdano-wordmark-light.png");
		try
		{
			return File.Exists(source) ? Image.FromFile(source) : null;
		}
		catch
		{
			return null;
		}
	}
}
