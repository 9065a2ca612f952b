/*
 * Checks the print bridge's settings and local ledger without a server: environment overrides and
 * clamping in BridgeSettings.Load, the refusals of Validate, and how PrintJobLocalLedger tracks
 * printed jobs, server confirmations and cleanup by age and count.
 */
using POS.Shared.Dtos;

namespace POS.Tests.PrintBridge;

public sealed class PrintBridgeRuleTests
{
    [Fact]
    public void Load_clamps_and_applies_the_environment_overrides()
    {
        // Several values sit outside their accepted range or need trimming, so that Load's
        // normalisation shows in the results.
        var overrides = new Dictionary<string, string>
        {
            ["VALDERIA_PRINTBRIDGE_API"] = "http://127.0.0.1:5999",
            ["VALDERIA_PRINTBRIDGE_NAME"] = "  till-bridge ",
            ["VALDERIA_PRINTBRIDGE_POLL_SECONDS"] = "1",
            ["VALDERIA_PRINTBRIDGE_BATCH"] = "500",
            ["VALDERIA_PRINTBRIDGE_LEDGER_MAX_CONFIRMED"] = "5",
            ["VALDERIA_PRINTBRIDGE_DRYRUN"] = "false",
            ["VALDERIA_PRINTBRIDGE_OUTLET_ID"] = "7",
            ["VALDERIA_PRINTBRIDGE_ALLOWED_TARGETS"] = " Counter ; Kitchen;counter"
        };
        // Environment variables are process-wide, so finally clears them even when an assertion
        // fails.
        try
        {
            foreach (var (name, value) in overrides)
            {
                Environment.SetEnvironmentVariable(name, value);
            }

            // Credentials are not checked because no user name or password is set here.
            var settings = BridgeSettings.Load(validateCredentials: false);

            // Load adds a trailing slash to the API URL and trims the bridge name.
            Assert.Equal(("http://127.0.0.1:5999/", "till-bridge", 7), (settings.ApiBaseUrl, settings.BridgeName, settings.OutletId));
            // Poll seconds of 1 rise to 2, a batch of 500 falls to 100, and a ledger cap of 5
            // rises to 100.
            Assert.Equal((2, 100, 100), (settings.PollSeconds, settings.ClaimBatchSize, settings.PrintedLedgerMaxConfirmedRecords));
            Assert.False(settings.DryRun);
            // The list is split on ';' and trimmed. "counter" is dropped as a case-insensitive
            // duplicate, keeping the first spelling.
            Assert.Equal(["Counter", "Kitchen"], settings.AllowedTargets);
        }
        finally
        {
            foreach (var name in overrides.Keys)
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }
    }

    [Theory]
    [InlineData("not a url", "owner", "Owner@123", "valid API base URL")]
    [InlineData("http://pos-server.example:5157/", "owner", "Owner@123", "Port 5157")]
    [InlineData("http://127.0.0.1:5157/", "owner", "", "username and password")]
    public void Validate_refuses_bad_settings(string apiBaseUrl, string userName, string password, string reason)
    {
        var settings = new BridgeSettings { ApiBaseUrl = apiBaseUrl, UserName = userName, Password = password };

        Assert.Contains(reason, Assert.Throws<InvalidOperationException>(() => settings.Validate()).Message);
        settings.ApiBaseUrl = "http://127.0.0.1:5157/";
        settings.Password = "Owner@123";
        // Once the loopback URL and the password are restored, the same object validates without
        // throwing.
        settings.Validate();
    }

    [Fact]
    public void Ledger_summarises_unconfirmed_jobs_and_cleans_up_by_age_and_by_count()
    {
        var spool = Directory.CreateTempSubdirectory("bridge-ledger-").FullName;
        try
        {
            var ledger = new PrintJobLocalLedger(new BridgeSettings { SpoolFolder = spool });
            var jobs = Enumerable.Range(1, 4).Select(id => new PrintJobDto { Id = id, PrintType = "Receipt", TextContent = $"Bill {id}" }).ToList();
            // All four jobs are recorded as printed to "Counter" and not yet confirmed by the
            // server.
            jobs.ForEach(job => ledger.MarkPrinted(job, "Counter"));
            Assert.Equal(4, ledger.GetUnconfirmedSummary().Count);
            Assert.NotNull(ledger.GetUnconfirmedSummary().OldestPrintedAt);

            jobs.Take(3).ToList().ForEach(job => ledger.MarkServerConfirmed(job.Id, "Printed"));
            // After jobs 1 to 3 are confirmed, only job 4 remains unconfirmed.
            Assert.Equal(4, Assert.Single(ledger.GetUnconfirmed(10)).JobId);

            // No confirmed record is an hour old, but the count cap of 2 forces one of the three
            // confirmed records out.
            Assert.Equal(1, ledger.CleanupConfirmed(TimeSpan.FromHours(1), 2));
            // An age of zero removes the two remaining confirmed records.
            Assert.Equal(2, ledger.CleanupConfirmed(TimeSpan.Zero, 100));
            // Cleanup never touches the unconfirmed job 4.
            Assert.Equal(1, ledger.GetUnconfirmedSummary().Count);
            Assert.True(ledger.IsPrinted(jobs[3], "Counter"));
            // Job 1's record was cleaned up, so the ledger no longer knows it was printed.
            Assert.False(ledger.IsPrinted(jobs[0], "Counter"));
        }
        finally
        {
            Directory.Delete(spool, recursive: true);
        }
    }
}
