/// <summary>
/// One locally printed job: its id, fingerprint, type, reference and target, which bridge and
/// machine printed it and when, plus the server confirmation time and message.
/// </summary>
internal sealed class PrintedJobLedgerRecord
{
	public int JobId { get; set; }
	public string Fingerprint { get; set; } = string.Empty;
	public string PrintType { get; set; } = string.Empty;
	public string ReferenceNumber { get; set; } = string.Empty;
	public string Token { get; set; } = string.Empty;
	public string Target { get; set; } = string.Empty;
	public string BridgeName { get; set; } = string.Empty;
	public string MachineName { get; set; } = string.Empty;
	public DateTime PrintedAt { get; set; }
	public DateTime? ServerConfirmedAt { get; set; }
	public string ConfirmationMessage { get; set; } = string.Empty;
}

/// <summary>
/// Count of unconfirmed records with the oldest print time, which may be null.
/// </summary>
internal sealed class UnconfirmedPrintLedgerSummary
{
	public int Count { get; set; }
	public DateTime? OldestPrintedAt { get; set; }
}
