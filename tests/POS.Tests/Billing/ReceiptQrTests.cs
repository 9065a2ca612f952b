/*
 * Opens the receipt dialog for hand-built invoices and checks the print HTML it puts into an
 * iframe's srcdoc. An unpaid invoice gets a pending UPI order at the payment provider, and that
 * order's URI drives the receipt's QR image. A fully paid invoice shows only the invoice QR.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Helpers;

namespace POS.Tests.Billing;

public sealed class ReceiptQrTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task A_credit_bill_shows_the_providers_upi_qr_for_its_balance_and_a_paid_bill_only_the_invoice_qr()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);

        var credit = await PrintedReceiptAsync(pos, new InvoiceDetailDto { Id = 41, OutletId = 1, InvoiceNumber = "INV-041", GrandTotal = 231 }, "Scan to pay");
        // Single holds because the paid receipt is opened only later, so this credit receipt's
        // order is the one pending order for outlet 1.
        var order = (await pos.Api.GetFromJsonAsync<JsonObject>("api/payment-providers/orders?outletId=1&status=Pending"))!["items"]!.AsArray().Single()!;
        var payload = order["upiUri"]!.GetValue<string>();
        Assert.Contains("Scan to pay ₹231.00", credit);
        Assert.Contains("pa=demofoods%40upi", payload);
        Assert.Contains("am=231.00", payload);
        // The image is built from the provider order's own URI, so the receipt and the order carry
        // the same payload.
        Assert.Contains($"<img src=\"{UpiPaymentQr.BuildDataUriFromPayload(payload, 4)}\" alt=\"UPI payment QR\">", credit);
        Assert.Contains("Verify invoice", credit);

        var paid = await PrintedReceiptAsync(pos, new InvoiceDetailDto { Id = 42, OutletId = 1, InvoiceNumber = "INV-042", GrandTotal = 231, PaidAmount = 231 }, "Invoice QR code");
        Assert.Contains("alt=\"Invoice QR code\"", paid);
        Assert.DoesNotContain("UPI payment QR", paid);
    }

    /// <summary>The receipt's exact print HTML (the one sent to the printer) once it shows <paramref name="loaded"/>.</summary>
    private static async Task<string> PrintedReceiptAsync(BillingHarness pos, InvoiceDetailDto invoice, string loaded)
    {
        var dialogs = pos.Context.Services.GetRequiredService<IDialogService>();
        var dialog = await pos.Dialogs.InvokeAsync(() => dialogs.ShowAsync<InvoiceReceiptDialog>("Receipt", new DialogParameters { [nameof(InvoiceReceiptDialog.Invoice)] = invoice }));
        // Waiting for the marker text makes sure the HTML read is the loaded receipt, not an
        // earlier render.
        pos.Dialogs.WaitForAssertion(() => Assert.Contains(loaded, pos.Dialogs.Find("iframe").GetAttribute("srcdoc")), TimeSpan.FromSeconds(10));
        var html = pos.Dialogs.Find("iframe").GetAttribute("srcdoc")!;
        // Closing the dialog stops the next call's iframe lookup from finding this one.
        await pos.Dialogs.InvokeAsync(dialog.Close);
        return html;
    }
}
