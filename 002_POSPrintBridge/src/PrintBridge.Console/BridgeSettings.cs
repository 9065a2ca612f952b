/*
 * Builds the print bridge's configuration. Load reads a JSON settings file, first seeding that
 * file from an example file beside the executable when it is absent. It then restores the password
 * from its protected form, lays environment variables over the file values, and normalizes and
 * clamps the result before an optional Validate. Save applies the same normalization and writes a
 * clone in which only the protected password is kept. ApplyLaunchOptions folds in startup switches
 * afterwards.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

internal sealed class BridgeSettings
{
	public bool AutoConnectOutletHub { get; set; } = true;
	/// <summary>
	/// These three JsonIgnore properties exist only at run time: Load never fills them from the
	/// file and Save never writes them.
	/// </summary>
	[System.Text.Json.Serialization.JsonIgnore]
	public string HubPrintToken { get; set; } = "";
	[JsonIgnore]
	public DateTime HubPrintExpiresUtc { get; set; }

	[JsonIgnore]
	public string QueueIdentity { get; set; } = "";
	public int? OutletId { get; set; }

	public bool StartMinimizedToTray { get; set; }
	
	public string ApiBaseUrl { get; set; } = "https://api.galdano.example/";
	public string UserName { get; set; } = string.Empty;
	public string Password { get; set; } = string.Empty;
	// Save writes the password here, protected for the current Windows user, never in plain text.
	public string ProtectedPassword { get; set; } = string.Empty;
	public string BridgeName { get; set; } = $"{Environment.MachineName}-PrintBridge";
	public int PollSeconds { get; set; } = 5;
	public int ClaimBatchSize { get; set; } = 20;
	public bool DryRun { get; set; } = true;
	public bool StartBridgeOnLaunch { get; set; } = true;
	public string DefaultPrinterName { get; set; } = string.Empty;
	public List<string> AllowedTargets { get; set; } = new();
	public string SpoolFolder { get; set; } = "print-spool";
	public int PrintedLedgerRetentionHours { get; set; } = 24;
	public int PrintedLedgerMaxConfirmedRecords { get; set; } = 5000;
	public int UnconfirmedLedgerWarningHours { get; set; } = 24;

	public static BridgeSettings Load(bool validateCredentials = true)
	{
		BridgeStorage.EnsureReady();

		var path = BridgeStorage.SettingsFile;
		var exampleSettingsPath = Path.Combine(AppContext.BaseDirectory, "bridge-settings.example.json");
		BridgeSettings settings;

		if (!File.Exists(path))
		{
			if (!File.Exists(exampleSettingsPath))
			{
				throw new FileNotFoundException("bridge-settings.example.json was not found beside the print bridge executable.", exampleSettingsPath);
			}

			// The copy means the next Load finds a settings file. This run deserializes the
			// example text directly, which gives the same values.
			File.Copy(exampleSettingsPath, path, overwrite: false);

			var exampleJson = File.ReadAllText(exampleSettingsPath);

			settings = JsonSerializer.Deserialize<BridgeSettings>(
				exampleJson,
				new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
				?? new BridgeSettings();
		}
		else
		{
			var json = File.ReadAllText(path);

			settings = JsonSerializer.Deserialize<BridgeSettings>(
				json,
				new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
				?? new BridgeSettings();
		}

		// A non-empty plain Password in the file takes precedence, and ProtectedPassword is then
		// ignored. A malformed Base64 string, or data protected under a different Windows account,
		// makes Load throw here.
		if (string.IsNullOrEmpty(settings.Password) && !string.IsNullOrEmpty(settings.ProtectedPassword))
		{
			settings.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(settings.ProtectedPassword), null, DataProtectionScope.CurrentUser));
		}

		// Overrides run after the password is restored and before normalization. An environment
		// password therefore wins over the stored one, and environment values are still trimmed
		// and clamped below.
		settings.ApplyEnvironmentOverrides();

		// The trailing slash matters when relative URIs are resolved against this base. With a
		// base of .../api, a relative path replaces the api segment, while .../api/ keeps it.
		if (!settings.ApiBaseUrl.EndsWith('/'))
		{
			settings.ApiBaseUrl += "/";
		}

		if (string.IsNullOrWhiteSpace(settings.BridgeName))
		{
			settings.BridgeName = $"{Environment.MachineName}-PrintBridge";
		}

		settings.BridgeName = settings.BridgeName.Trim();
		// Clamping makes out-of-range values usable instead of failing. For example, a poll value
		// of 1 becomes 2 and a batch of 500 becomes 100, so the range checks in Validate pass for
		// anything Load returns.
		settings.PollSeconds = Math.Clamp(settings.PollSeconds, 2, 60);
		settings.ClaimBatchSize = Math.Clamp(settings.ClaimBatchSize, 1, 100);
		settings.PrintedLedgerRetentionHours = Math.Clamp(settings.PrintedLedgerRetentionHours, 1, 720);
		settings.PrintedLedgerMaxConfirmedRecords = Math.Clamp(settings.PrintedLedgerMaxConfirmedRecords, 100, 100000);
		settings.UnconfirmedLedgerWarningHours = Math.Clamp(settings.UnconfirmedLedgerWarningHours, 1, 720);
		
		// Entries are trimmed before de-duplication, which compares case-insensitively and keeps
		// the first spelling. For example, [" A", "a", ""] becomes ["A"].
		settings.AllowedTargets = settings.AllowedTargets
			.Where(target => !string.IsNullOrWhiteSpace(target))
			.Select(target => target.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();

		// Passing false skips the whole of Validate, not just the credential check.
		if (validateCredentials)
		{
			settings.Validate();
		}

		return settings;
	}

	public void Save()
	{
		if (!ApiBaseUrl.EndsWith('/'))
		{
			ApiBaseUrl += "/";
		}

		// Save repeats Load's normalization, so a value set in memory, such as PollSeconds 90, is
		// written as 60.
		PollSeconds = Math.Clamp(PollSeconds, 2, 60);
		ClaimBatchSize = Math.Clamp(ClaimBatchSize, 1, 100);
		PrintedLedgerRetentionHours = Math.Clamp(PrintedLedgerRetentionHours, 1, 720);
		PrintedLedgerMaxConfirmedRecords = Math.Clamp(PrintedLedgerMaxConfirmedRecords, 100, 100000);
		UnconfirmedLedgerWarningHours = Math.Clamp(UnconfirmedLedgerWarningHours, 1, 720);
		AllowedTargets = AllowedTargets
			.Where(target => !string.IsNullOrWhiteSpace(target))
			.Select(target => target.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();
		
		BridgeStorage.EnsureReady();

		var path = BridgeStorage.SettingsFile;
		// The shallow clone lets the live object keep its plain Password while the written copy
		// carries only the protected form. An empty password is stored as an empty string.
		var saved = (BridgeSettings)MemberwiseClone();
		saved.ProtectedPassword = string.IsNullOrEmpty(Password) ? "" : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.CurrentUser));
		saved.Password = "";
		var json = JsonSerializer.Serialize(saved, new JsonSerializerOptions { WriteIndented = true });

		File.WriteAllText(path, json, Encoding.UTF8);
	}

	public void ApplyLaunchOptions(BridgeLaunchOptions launchOptions)
	{
		// A false StartMinimized never turns tray startup off. Only a StartBridgeOnLaunch that has
		// a value replaces the stored setting.
		if (launchOptions.StartMinimized)
		{
			StartMinimizedToTray = true;
		}

		if (launchOptions.StartBridgeOnLaunch.HasValue)
		{
			StartBridgeOnLaunch = launchOptions.StartBridgeOnLaunch.Value;
		}
	}

	public void Validate(bool allowMissingCredentials = false)
	{
		// The URL must parse as an absolute URI, so a relative or empty value is rejected.
		if (string.IsNullOrWhiteSpace(ApiBaseUrl) || !Uri.TryCreate(ApiBaseUrl, UriKind.Absolute, out _))
		{
			throw new InvalidOperationException("Enter a valid API base URL: https://api.galdano.example/ for Cloud, or the paired Outlet Hub address ending in port 5167.");
		}

		var uri = new Uri(ApiBaseUrl);

		// When the URL names no port, Uri.Port reports the scheme default, for example 443 for
		// https. Only an explicit 5157 on a host other than localhost or a loopback address fails
		// here.
		if (uri.Port == 5157 && !uri.IsLoopback)
		{
			throw new InvalidOperationException("Port 5157 is a development POS API endpoint and must not be used on another PC. Use https://api.galdano.example/ or the paired Outlet Hub LAN address on port 5167.");
		}

		if (string.IsNullOrWhiteSpace(BridgeName))
		{
			throw new InvalidOperationException("Bridge name is required.");
		}

		// Whitespace-only credentials count as missing.
		if (!allowMissingCredentials && (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password)))
		{
			throw new InvalidOperationException("Bridge username and password are required before starting.");
		}

		if (PollSeconds < 2 || PollSeconds > 60)
		{
			throw new InvalidOperationException("Poll seconds must be between 2 and 60.");
		}

		if (ClaimBatchSize < 1 || ClaimBatchSize > 100)
		{
			throw new InvalidOperationException("Claim batch must be between 1 and 100.");
		}

		if (PrintedLedgerRetentionHours < 1 || PrintedLedgerRetentionHours > 720)
		{
			throw new InvalidOperationException("Printed ledger retention must be between 1 and 720 hours.");
		}

		if (PrintedLedgerMaxConfirmedRecords < 100 || PrintedLedgerMaxConfirmedRecords > 100000)
		{
			throw new InvalidOperationException("Printed ledger max confirmed records must be between 100 and 100000.");
		}

		if (UnconfirmedLedgerWarningHours < 1 || UnconfirmedLedgerWarningHours > 720)
		{
			throw new InvalidOperationException("Unconfirmed ledger warning must be between 1 and 720 hours.");
		}
	}

	private void ApplyEnvironmentOverrides()
	{
		ApiBaseUrl = ReadEnvironment("VALDERIA_PRINTBRIDGE_API", ApiBaseUrl);
		UserName = ReadEnvironment("VALDERIA_PRINTBRIDGE_USER", UserName);
		Password = ReadEnvironment("VALDERIA_PRINTBRIDGE_PASSWORD", Password);
		BridgeName = ReadEnvironment("VALDERIA_PRINTBRIDGE_NAME", BridgeName);
		DefaultPrinterName = ReadEnvironment("VALDERIA_PRINTBRIDGE_DEFAULT_PRINTER", DefaultPrinterName);
		SpoolFolder = ReadEnvironment("VALDERIA_PRINTBRIDGE_SPOOL", SpoolFolder);

		// Only a positive outlet id is taken: zero, negative or non-numeric values leave OutletId
		// unchanged. The other numeric overrides are not range-checked here because Load clamps
		// them afterwards.
		if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_OUTLET_ID"), out var outletId)
			 && outletId > 0)
		{
			OutletId = outletId;
		}

		if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_POLL_SECONDS"), out var pollSeconds))
		{
			PollSeconds = pollSeconds;
		}

		if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_BATCH"), out var batch))
		{
			ClaimBatchSize = batch;
		}

		if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_LEDGER_RETENTION_HOURS"), out var ledgerRetentionHours))
		{
			PrintedLedgerRetentionHours = ledgerRetentionHours;
		}

		if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_LEDGER_MAX_CONFIRMED"), out var ledgerMaxConfirmed))
		{
			PrintedLedgerMaxConfirmedRecords = ledgerMaxConfirmed;
		}

		if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_UNCONFIRMED_WARNING_HOURS"), out var unconfirmedWarningHours))
		{
			UnconfirmedLedgerWarningHours = unconfirmedWarningHours;
		}

		// bool.TryParse accepts only true or false in any letter case. Any other text, such as 1
		// or yes, leaves the current value unchanged.
		if (bool.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_DRYRUN"), out var dryRun))
		{
			DryRun = dryRun;
		}

		if (bool.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_AUTOSTART"), out var startOnLaunch))
		{
			StartBridgeOnLaunch = startOnLaunch;
		}

		if (bool.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_START_MINIMIZED"), out var startMinimized))
		{
			StartMinimizedToTray = startMinimized;
		}

		// A set variable replaces the whole list instead of adding to it. For example, "a; ;b"
		// becomes ["a","b"], and Load removes duplicates afterwards.
		var allowed = Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_ALLOWED_TARGETS");
		if (!string.IsNullOrWhiteSpace(allowed))
		{
			AllowedTargets = allowed
				.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
				.ToList();
		}
	}

	/// <summary>
	/// A variable that is unset, empty or only whitespace counts as absent and keeps the fallback.
	/// Otherwise its value is trimmed.
	/// </summary>
	private static string ReadEnvironment(string name, string fallback)
	{
		return string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(name))
			 ? fallback
			 : Environment.GetEnvironmentVariable(name)!.Trim();
	}
}
