/*
 * Keeps a record on disk of print jobs already printed, so that a job is not printed twice and its
 * prints can later be reported to the server. MarkPrinted writes one JSON file per job and target,
 * named from the job id and a SHA-256 fingerprint of the job's content and target. IsPrinted
 * checks that exact file first, then scans the job's other files for a matching fingerprint.
 * MarkServerConfirmed stamps a job's records with a confirmation time. GetUnconfirmed and
 * GetUnconfirmedSummary report the records still lacking that stamp, and CleanupConfirmed deletes
 * confirmed records by age and by count.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using POS.Shared.Dtos;

internal sealed class PrintJobLocalLedger
{
	private readonly BridgeSettings _settings;
	private readonly string _folder;
	private readonly JsonSerializerOptions _jsonOptions = new()
	{
		WriteIndented = true
	};

	public PrintJobLocalLedger(BridgeSettings settings)
	{
		_settings = settings;
		var baseFolder = BridgeStorage.ResolveMutableFolder(settings.SpoolFolder);

		_folder = Path.Combine(baseFolder, "printed-ledger");

		// When QueueIdentity is set, records go into a subfolder named by the hex SHA-256 of that
		// identity, so bridges sharing one spool folder keep separate ledgers.
		if (!string.IsNullOrEmpty(settings.QueueIdentity))
		{
			_folder = Path.Combine(
				_folder,
				Convert.ToHexString(
					SHA256.HashData(
						Encoding.UTF8.GetBytes(settings.QueueIdentity))));
		}
	}

	public bool IsPrinted(PrintJobDto job, string target)
	{
		if (File.Exists(GetRecordPath(job, target)))
		{
			return true;
		}

		// File names hold only the first 16 hex characters of the fingerprint, so this fallback
		// compares the full fingerprint and the job id stored inside each of the job's files.
		var prefix = $"{job.Id}-";

		return Directory.Exists(_folder)
			&& Directory.EnumerateFiles(_folder, prefix + "*.json").Any(file =>
			{
				var record = ReadRecord(file);

				return record is not null
					&& record.JobId == job.Id
					&& record.Fingerprint == BuildFingerprint(job, target);
			});
	}

	public void MarkPrinted(PrintJobDto job, string target)
	{
		Directory.CreateDirectory(_folder);

		var path = GetRecordPath(job, target);

		// An existing record is left as it is, so a repeated call keeps the first PrintedAt and
		// any confirmation already written.
		if (File.Exists(path))
		{
			return;
		}

		var record = new PrintedJobLedgerRecord
		{
			JobId = job.Id,
			Fingerprint = BuildFingerprint(job, target),
			PrintType = job.PrintType,
			ReferenceNumber = job.ReferenceNumber,
			Token = job.Token,
			Target = target,
			BridgeName = _settings.BridgeName,
			MachineName = Environment.MachineName,
			PrintedAt = DateTime.UtcNow
		};

		File.WriteAllText(
			path,
			JsonSerializer.Serialize(record, _jsonOptions),
			Encoding.UTF8);
	}

	public List<PrintedJobLedgerRecord> GetUnconfirmed(int take)
	{
		if (!Directory.Exists(_folder))
		{
			return new List<PrintedJobLedgerRecord>();
		}

		// Unreadable files are skipped, the oldest prints come first, and the count is clamped, so
		// take 0 returns at most 1 record and take 500 at most 100.
		return Directory.EnumerateFiles(_folder, "*.json")
			.Select(ReadRecord)
			.Where(record => record is not null && !record.ServerConfirmedAt.HasValue)
			.Select(record => record!)
			.OrderBy(record => record.PrintedAt)
			.Take(Math.Clamp(take, 1, 100))
			.ToList();
	}

	public UnconfirmedPrintLedgerSummary GetUnconfirmedSummary()
	{
		if (!Directory.Exists(_folder))
		{
			return new UnconfirmedPrintLedgerSummary();
		}

		var unconfirmed = Directory.EnumerateFiles(_folder, "*.json")
			.Select(ReadRecord)
			.Where(record => record is not null && !record.ServerConfirmedAt.HasValue)
			.Select(record => record!)
			.ToList();

		return new UnconfirmedPrintLedgerSummary
		{
			Count = unconfirmed.Count,
			OldestPrintedAt = unconfirmed.Count == 0 ? null : unconfirmed.Min(record => record.PrintedAt)
		};
	}

	public void MarkServerConfirmed(int jobId, string message)
	{
		if (!Directory.Exists(_folder))
		{
			return;
		}

		// Every readable record of the job is confirmed, whatever its target or fingerprint.
		foreach (var file in Directory.EnumerateFiles(_folder, $"{jobId}-*.json"))
		{
			var record = ReadRecord(file);

			if (record is null)
			{
				continue;
			}

			record.ServerConfirmedAt = DateTime.UtcNow;
			record.ConfirmationMessage = message;

			File.WriteAllText(
				file,
				JsonSerializer.Serialize(record, _jsonOptions),
				Encoding.UTF8);
		}
	}

	/// <summary>
	/// A confirmed record is deleted if it is older than retention or falls outside the newest
	/// maxConfirmedRecords by confirmation time. For example, with 150 confirmed records and a
	/// limit of 100, the 50 oldest go, plus any newer ones past retention. The returned count
	/// includes only files whose deletion did not throw.
	/// </summary>
	public int CleanupConfirmed(TimeSpan retention, int maxConfirmedRecords)
	{
		if (!Directory.Exists(_folder))
		{
			return 0;
		}

		var confirmedCandidates = Directory.EnumerateFiles(_folder, "*.json")
			.Select(path => new
			{
				Path = path,
				Record = ReadRecord(path)
			})
			.Where(item => item.Record?.ServerConfirmedAt is not null)
			.OrderByDescending(item => item.Record!.ServerConfirmedAt)
			.ToList();

		var deletable = new List<string>();
		var now = DateTime.UtcNow;

		foreach (var item in confirmedCandidates)
		{
			var confirmedAt = item.Record!.ServerConfirmedAt!.Value;

			if (now - confirmedAt > retention)
			{
				deletable.Add(item.Path);
			}
		}

		var overCountLimit = confirmedCandidates
			.Select(item => item.Path)
			.Skip(maxConfirmedRecords);

		// Paths are deduplicated case-insensitively, so a file matched by both rules is deleted
		// once.
		var deletableSet = deletable.Concat(overCountLimit)
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();

		var deletedCount = 0;

		foreach (var path in deletableSet)
		{
			try
			{
				File.Delete(path);
				deletedCount++;
			}
			catch
			{
				// Ignore cleanup failures, next cleanup cycle will retry.
			}
		}

		return deletedCount;
	}

	private string GetRecordPath(PrintJobDto job, string target)
	{
		var fingerprint = BuildFingerprint(job, target);

		// The fingerprint is 64 hex characters; only its first 16 go into the name, for example
		// "12-" followed by 16 characters and ".json".
		return Path.Combine(
			_folder,
			$"{job.Id}-{fingerprint[..16]}.json");
	}

	/// <summary>
	/// Returns null for any file that cannot be read or parsed, so callers simply skip it.
	/// </summary>
	private PrintedJobLedgerRecord? ReadRecord(string path)
	{
		try
		{
			return JsonSerializer.Deserialize<PrintedJobLedgerRecord>(
				File.ReadAllText(path),
				new JsonSerializerOptions
				{
					PropertyNameCaseInsensitive = true
				});
		}
		catch
		{
			return null;
		}
	}

	private static string BuildFingerprint(PrintJobDto job, string target)
	{
		// Null outlet, route and token values become empty strings. A change to any field or to
		// the target gives a new fingerprint, so edited content counts as a different print.
		var raw = string.Join(
			'\n',
			job.Id.ToString(CultureInfo.InvariantCulture),
			job.OutletId?.ToString(CultureInfo.InvariantCulture) ?? "",
			job.PrintRouteId?.ToString(CultureInfo.InvariantCulture) ?? "",
			job.PrintType,
			job.ReferenceNumber,
			job.TableCode,
			job.Token ?? "",
			target,
			job.TextContent,
			job.HtmlContent);

		return Convert.ToHexString(
			SHA256.HashData(
				Encoding.UTF8.GetBytes(raw)));
	}
}
