/*
 * Shows that InvoicesApiClient keeps a bill whose send was lost in the browser's recovery storage,
 * refuses a different bill while that one waits, and sends the kept bill on retry. LostConnection
 * is added to the named API HttpClient so that only the first invoice POST throws. The test then
 * walks the pending, blocked, retried and empty states in that order.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using POS.Shared.Constants;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Tests.Services;

/// <summary>InvoicesApiClient keeps a bill whose send failed in the recovery module and sends that same bill on retry.</summary>
public sealed class InvoiceRecoveryTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>Drops the next invoice send as a lost connection would.</summary>
    private sealed class LostConnection(int[] dropsLeft) : DelegatingHandler
    {
        /// <summary>
        /// dropsLeft is a one-element array shared by every handler the factory creates, so one
        /// count spans them all. Starting at 1, the first matching POST decrements it to 0 and
        /// throws, and later POSTs take it to -1 and pass through.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.Method == HttpMethod.Post && request.RequestUri!.AbsolutePath.EndsWith("/api/invoices") && Interlocked.Decrement(ref dropsLeft[0]) >= 0
                ? throw new HttpRequestException("The connection was reset.")
                : base.SendAsync(request, cancellationToken);
    }

    private static CreateInvoiceDto Bill(int productId, decimal price) => new()
    {
        OutletId = 1, CommandId = Guid.NewGuid(), InvoiceDate = DateTime.UtcNow, PaymentMethod = PaymentMethod.Cash, AmountPaid = price,
        Items = [new CreateInvoiceItemDto { ProductId = productId, Quantity = 1, UnitPrice = price }]
    };

    [Fact]
    public async Task Failed_bill_is_kept_blocks_another_bill_and_is_sent_once_on_retry()
    {
        var browser = new RecoveryJsRuntime();
        var drops = new[] { 1 };
        using var services = standIn.CreateServices(s =>
        {
            s.AddSingleton<IJSRuntime>(browser);
            s.AddHttpClient(ApiRoutes.HttpClientName).AddHttpMessageHandler(() => new LostConnection(drops));
        });
        await standIn.SignedInAsync(services);
        var invoices = services.GetRequiredService<InvoicesApiClient>();
        var bill = Bill(3, 250m);

        var lost = await invoices.CreateAsync(bill);
        Assert.True(lost.IsUnavailable);
        var pending = await invoices.GetPendingBillingAsync();
        // The pending request is keyed by the bill's CommandId and records the API base address
        // without its trailing slash.
        Assert.Equal((bill.CommandId, standIn.BaseUri.AbsoluteUri.TrimEnd('/')), (pending!.Id, pending.Authority));
        Assert.Equal(250m, Assert.Single(pending.Invoice.Items).UnitPrice);

        var other = await invoices.CreateAsync(Bill(4, 90m));
        Assert.False(other.IsSuccess);
        Assert.Contains("A previous bill or payment is awaiting confirmation.", other.ErrorMessage);

        var retried = await invoices.RetryPendingBillingAsync();
        Assert.True(retried.IsSuccess, retried.ErrorMessage);
        Assert.Null(await invoices.GetPendingBillingAsync());
        // Only the retried bill was stored; the blocked bill never reached the server.
        Assert.Equal(retried.Data!.Id, Assert.Single((await invoices.GetAllAsync()).Data!).Id);

        // Once the retry succeeds nothing is pending, so a further retry fails with this message.
        Assert.EndsWith("There is no billing request awaiting confirmation.", (await invoices.RetryPendingBillingAsync()).ErrorMessage);
    }
}
