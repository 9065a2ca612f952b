/*
 * Polls the POS API for print jobs and prints them on local Windows printers, or writes them to a
 * spool folder in dry run. RunAsync validates settings and lists printers once, then repeats
 * RunCycleAsync every PollSeconds until cancelled. A cycle signs in when needed, sends a
 * heartbeat, and replays ledger prints the server never confirmed. It then claims, prints and
 * reports each pending job. The ledger records a print before its status is sent, so a lost report
 * is replayed instead of the job being printed twice.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.Json;
using POS.Shared.Dtos;

internal sealed class PrintBridge : IDisposable
{
	private readonly BridgeSettings _settings;
	private readonly PrintJobLocalLedger _ledger;
	private readonly HttpClient _client;
	/// <summary>
	/// Captured once when RunAsync starts, so printers added later are not seen until the next run.
	/// </summary>
	private List<string> _printers = new();
	/// <summary>
	/// When empty, the next cycle signs in. SendAsync clears it on a 401 outside outlet-queue mode.
	/// </summary>
	private string _sessionToken = string.Empty;
	private string _status = string.Empty;
	private string _lastError = string.Empty;

	public PrintBridge(BridgeSettings settings)
	{
		_settings = settings;
		_ledger = new PrintJobLocalLedger(settings);
		// Redirects are not followed, and requests time out after 15 seconds. The trailing slash
		// keeps relative "api/..." paths under the configured base path.
		_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
		{
			BaseAddress = new Uri(settings.ApiBaseUrl.EndsWith('/') ? settings.ApiBaseUrl : settings.ApiBaseUrl + "/"),
			Timeout = TimeSpan.FromSeconds(15)
		};
	}

	public event EventHandler<string>? Logged;
	public event EventHandler<string>? StatusChanged;
	public event EventHandler<List<string>>? PrintersChanged;

	/// <summary>
	/// A hub print token switches to outlet-queue mode. That token becomes the bearer for every
	/// call, and no user sign-in happens.
	/// </summary>
	private bool IsOutletQueue => !string.IsNullOrEmpty(_settings.HubPrintToken);

	private string SpoolFolder => BridgeStorage.ResolveMutableFolder(_settings.SpoolFolder);

	public async Task RunAsync(CancellationToken cancellationToken)
	{
		_settings.Validate(allowMissingCredentials: IsOutletQueue);
		Directory.CreateDirectory(SpoolFolder);
		_printers = GetInstalledPrinters();
		PrintersChanged?.Invoke(this, _printers);
		SetStatus("Starting");
		Log($"Polling {_client.BaseAddress} every {_settings.PollSeconds}s as {_settings.BridgeName}"
			+ (_settings.DryRun ? $"; dry run, jobs are written to {SpoolFolder}." : "."));

		while (!cancellationToken.IsCancellationRequested)
		{
			// Checked before each cycle. Once the hub token has expired, this exception leaves
			// RunAsync and ends polling.
			if (IsOutletQueue && _settings.HubPrintExpiresUtc <= DateTime.UtcNow)
			{
				throw new InvalidOperationException("Outlet print access has expired; waiting for Cloud to renew it.");
			}

			try
			{
				await RunCycleAsync(cancellationToken);
				_lastError = string.Empty;
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				break;
			}
			catch (BridgeApiException ex) when (IsOutletQueue && ex.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
			{
				throw;
			}
			catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or BridgeApiException
				or JsonException or IOException or UnauthorizedAccessException)
			{
				// A long outage logs each distinct message once. A successful cycle resets
				// _lastError, so the next failure is logged again.
				if (ex.Message != _lastError)
				{
					Log("Waiting for the POS API: " + ex.Message);
				}

				_lastError = ex.Message;
				SetStatus("Offline");
			}

			try
			{
				await Task.Delay(TimeSpan.FromSeconds(_settings.PollSeconds), cancellationToken);
			}
			catch (OperationCanceledException)
			{
				break;
			}
		}

		SetStatus("Stopped");
	}

	private async Task RunCycleAsync(CancellationToken cancellationToken)
	{
		if (!IsOutletQueue && string.IsNullOrEmpty(_sessionToken))
		{
			var login = await SendAsync<LoginResultDto>(HttpMethod.Post, "api/auth/login",
				new LoginRequestDto { UserName = _settings.UserName, Password = _settings.Password }, cancellationToken);
			if (login?.IsSuccess != true || string.IsNullOrEmpty(login.SessionToken))
			{
				// Thrown as a 401 so that, outside outlet-queue mode, the bridge goes Offline and
				// the next cycle retries the sign-in.
				throw new BridgeApiException(HttpStatusCode.Unauthorized, "Sign-in failed: " + login?.Message);
			}

			_sessionToken = login.SessionToken;
			Log($"Signed in as {_settings.UserName}.");
		}

		await SendAsync<JsonElement>(HttpMethod.Post, "api/print-jobs/bridges/heartbeat", new PrintBridgeHeartbeatDto
		{
			OutletId = _settings.OutletId,
			BridgeName = _settings.BridgeName,
			MachineName = Environment.MachineName,
			ApiBaseUrl = _client.BaseAddress!.ToString(),
			Mode = _settings.DryRun ? "DryRun" : "Printer",
			PollSeconds = _settings.PollSeconds,
			LocalPrinters = _printers,
			AllowedTargets = _settings.AllowedTargets,
			DefaultPrinterName = _settings.DefaultPrinterName,
			Status = _status,
			AppVersion = typeof(PrintBridge).Assembly.GetName().Version?.ToString() ?? string.Empty,
			LastError = _lastError
		}, cancellationToken);

		// A 404 or 409 is treated as final, so the record is marked confirmed with the server's
		// reply and not retried forever. Any other error leaves the cycle, and the record stays
		// for next time.
		foreach (var record in _ledger.GetUnconfirmed(_settings.ClaimBatchSize))
		{
			var message = $"Printed on {record.BridgeName} at {record.PrintedAt:O}; confirmed from the local ledger.";
			try
			{
				await ReportAsync(record.JobId, "Printed", message, cancellationToken);
			}
			catch (BridgeApiException ex) when (ex.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Conflict)
			{
				message = ex.Message;
			}

			_ledger.MarkServerConfirmed(record.JobId, message);
			Log($"Job {record.JobId}: confirmed Printed from the local ledger.");
		}

		var unconfirmed = _ledger.GetUnconfirmedSummary();
		var warning = unconfirmed.OldestPrintedAt < DateTime.UtcNow.AddHours(-_settings.UnconfirmedLedgerWarningHours)
			? $"{unconfirmed.Count} printed job(s) not confirmed by the server for over {_settings.UnconfirmedLedgerWarningHours}h"
			: string.Empty;
		// The status from the previous cycle already ends with this text when the warning has been
		// shown. The warning is therefore logged again only when its wording, such as the count,
		// changes.
		if (warning.Length > 0 && !_status.EndsWith(warning, StringComparison.Ordinal))
		{
			Log("Warning: " + warning + ".");
		}

		var query = $"take={_settings.ClaimBatchSize}";
		if (_settings.OutletId.HasValue)
		{
			query = $"outletId={_settings.OutletId.Value}&{query}";
		}

		var jobs = await SendAsync<List<PrintJobDto>>(HttpMethod.Get, $"api/print-jobs/pending?{query}", null, cancellationToken)
			?? new List<PrintJobDto>();
		foreach (var job in jobs)
		{
			await ProcessAsync(job, cancellationToken);
		}

		_ledger.CleanupConfirmed(TimeSpan.FromHours(_settings.PrintedLedgerRetentionHours), _settings.PrintedLedgerMaxConfirmedRecords);
		var status = _settings.DryRun ? "Online (dry run)" : "Online";
		SetStatus(warning.Length > 0 ? status + " · " + warning : status);
	}

	private async Task ProcessAsync(PrintJobDto pending, CancellationToken cancellationToken)
	{
		PrintJobDto job;
		try
		{
			// A null claim body falls back to the data of the pending job.
			job = await SendAsync<PrintJobDto>(HttpMethod.Post, $"api/print-jobs/{pending.Id}/claim",
				new PrintJobClaimRequestDto { BridgeName = _settings.BridgeName }, cancellationToken) ?? pending;
		}
		catch (BridgeApiException ex) when (ex.StatusCode is HttpStatusCode.Conflict or HttpStatusCode.NotFound)
		{
			Log($"Job {pending.Id}: taken by another bridge.");
			return;
		}

		var target = string.IsNullOrWhiteSpace(job.DispatchTarget) ? _settings.DefaultPrinterName : job.DispatchTarget.Trim();
		string status;
		string message;
		// An empty AllowedTargets list permits any target. Otherwise the match ignores case, and a
		// refused job is reported Failed without printing.
		if (_settings.AllowedTargets.Count > 0 && !_settings.AllowedTargets.Contains(target, StringComparer.OrdinalIgnoreCase))
		{
			(status, message) = ("Failed", $"Target '{target}' is not allowed on {_settings.BridgeName}.");
		}
		else if (_ledger.IsPrinted(job, target))
		{
			(status, message) = ("Printed", $"Already printed on {_settings.BridgeName}; not printed again.");
		}
		else
		{
			try
			{
				message = Print(job, target);
				// Recorded before the report is sent, so if the report fails, a later cycle
				// confirms the print from the ledger.
				_ledger.MarkPrinted(job, target);
				status = "Printed";
			}
			catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException
				or InvalidPrinterException or Win32Exception or ArgumentException or ExternalException)
			{
				(status, message) = ("Failed", ex.Message);
			}
		}

		Log($"Job {job.Id} ({job.PrintType} {job.ReferenceNumber}): {status}. {message}");
		try
		{
			// Only Printed results are marked confirmed. The ledger holds no entry for a Failed
			// result, so an undelivered Failed report is only logged.
			await ReportAsync(job.Id, status, message, cancellationToken);
			if (status == "Printed")
			{
				_ledger.MarkServerConfirmed(job.Id, message);
			}
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or BridgeApiException)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				throw;
			}

			Log($"Job {job.Id}: the {status} status was not delivered ({ex.Message})"
				+ (status == "Printed" ? "; the local ledger will confirm it later." : "."));
		}
	}

	private string Print(PrintJobDto job, string target)
	{
		// For example, job 42 of type "KOT copy" gives "42-KOT_copy", because every character that
		// is not a letter or digit becomes '_'. A blank type becomes "job".
		var name = $"{job.Id}-{string.Concat((string.IsNullOrWhiteSpace(job.PrintType) ? "job" : job.PrintType).Select(c => char.IsLetterOrDigit(c) ? c : '_'))}";
		// Dry run writes the text, plus any HTML, to the spool folder and skips the printer checks
		// below.
		if (_settings.DryRun)
		{
			Directory.CreateDirectory(SpoolFolder);
			File.WriteAllText(Path.Combine(SpoolFolder, name + ".txt"), job.TextContent, Encoding.UTF8);
			if (!string.IsNullOrEmpty(job.HtmlContent))
			{
				File.WriteAllText(Path.Combine(SpoolFolder, name + ".html"), job.HtmlContent, Encoding.UTF8);
			}

			return $"Dry run: written to {Path.Combine(SpoolFolder, name)}.txt.";
		}

		if (string.IsNullOrWhiteSpace(target))
		{
			throw new InvalidOperationException("The job names no printer and no default printer is set.");
		}

		// Printer access needs Windows version 6.1 or later. On any other system, the job fails
		// unless DryRun is on.
		if (!OperatingSystem.IsWindowsVersionAtLeast(6, 1))
		{
			throw new InvalidOperationException($"Printer '{target}' cannot be reached: this operating system offers the bridge no printer API. Use DryRun to write jobs to the spool folder.");
		}

		if (!_printers.Contains(target, StringComparer.OrdinalIgnoreCase))
		{
			throw new InvalidOperationException($"Printer '{target}' was not found on {Environment.MachineName}.");
		}

		if (string.IsNullOrEmpty(job.TextContent))
		{
			throw new InvalidOperationException("The job has no text to print.");
		}

		PrintToWindowsPrinter(job, target);
		return $"Sent to {target}.";
	}

	[SupportedOSPlatform("windows6.1")]
	private static void PrintToWindowsPrinter(PrintJobDto job, string target)
	{
		// Lines print in a 9-point monospace font without wrapping. next lives outside the
		// handler, so each PrintPage call resumes where the last page stopped. For example, if 60
		// lines fit per page, 130 lines print as 60, 60 and 10.
		var lines = job.TextContent.Replace("\r\n", "\n").Split('\n');
		var next = 0;
		using var document = new PrintDocument { DocumentName = $"{job.PrintType} {job.ReferenceNumber}".Trim() };
		using var font = new Font(FontFamily.GenericMonospace, 9);
		document.PrinterSettings.PrinterName = target;
		// Clamped before the cast, so 0 prints once and large values cannot overflow short.
		document.PrinterSettings.Copies = (short)Math.Clamp(job.Copies, 1, 99);
		document.PrintPage += (_, e) =>
		{
			float top = e.MarginBounds.Top;
			var height = font.GetHeight(e.Graphics!);
			while (next < lines.Length && top + height <= e.MarginBounds.Bottom)
			{
				e.Graphics!.DrawString(lines[next++], font, Brushes.Black, e.MarginBounds.Left, top);
				top += height;
			}

			e.HasMorePages = next < lines.Length;
		};
		document.Print();
	}

	private Task ReportAsync(int jobId, string status, string message, CancellationToken cancellationToken) =>
		SendAsync<JsonElement>(HttpMethod.Post, $"api/print-jobs/{jobId}/status",
			new PrintJobStatusUpdateDto { Status = status, Message = message, BridgeName = _settings.BridgeName }, cancellationToken);

	private async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
	{
		using var request = new HttpRequestMessage(method, path);
		if (body is not null)
		{
			request.Content = JsonContent.Create(body);
		}

		// The bearer is the hub token in outlet-queue mode and the session token otherwise. With
		// neither, no Authorization header is sent.
		var token = IsOutletQueue ? _settings.HubPrintToken : _sessionToken;
		if (!string.IsNullOrEmpty(token))
		{
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
		}

		using var response = await _client.SendAsync(request, cancellationToken);
		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized && !IsOutletQueue)
			{
				_sessionToken = string.Empty;
			}

			var detail = await response.Content.ReadAsStringAsync(cancellationToken);
			throw new BridgeApiException(response.StatusCode,
				$"{method} {path} returned {(int)response.StatusCode} ({response.StatusCode}). {detail[..Math.Min(detail.Length, 300)]}".Trim());
		}

		return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
	}

	private static List<string> GetInstalledPrinters()
	{
		// Off Windows, or when enumeration fails, the list is empty, so every job that is not a
		// dry run fails the printer lookup.
		if (!OperatingSystem.IsWindowsVersionAtLeast(6, 1))
		{
			return new List<string>();
		}

		try
		{
			return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
		}
		catch (Exception ex) when (ex is Win32Exception or ExternalException or InvalidOperationException)
		{
			return new List<string>();
		}
	}

	private void SetStatus(string status)
	{
		if (status != _status)
		{
			_status = status;
			StatusChanged?.Invoke(this, status);
		}
	}

	private void Log(string message) => Logged?.Invoke(this, message);

	public void Dispose() => _client.Dispose();
}
