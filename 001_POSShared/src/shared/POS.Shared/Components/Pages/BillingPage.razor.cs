/*
 * Part of the billing page that turns an existing sale into a return in the cart and shows what
 * happens after an invoice is saved. ApplyReturnPrefillAsync checks approval and loads the source
 * invoice. It then resets discount and payment state, rebuilds the cart from the invoice lines and
 * saves the table order. OpenInvoiceSuccessDialogAsync picks between a receipt dialog and a
 * summary dialog based on the completion mode. The summary dialog can then open the receipt if it
 * returns true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using QRCoder;

namespace POS.Shared.Components.Pages;

public partial class BillingPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Selects how the active discount value is read; a loaded return resets it to Amount with a
    /// value of zero.
    /// </summary>
    private enum DiscountMode
    {
        Amount = 0,
        Percent = 1,
        Coupon = 2
    }

    /// <summary>
    /// Controls the dialog shown after completion: SaveAndPrint with a loaded invoice skips the
    /// summary and opens the receipt directly.
    /// </summary>
    private enum InvoiceCompletionMode
    {
        Save = 0,
        SaveAndPrint = 1,
        Charge = 2
    }

    private enum KeypadTarget
    {
        Quantity = 0,
        Discount = 1,
        AmountPaid = 2
    }

    private enum PosMainWorkspace
    {
        Products = 0,
        Tables = 1
    }

    private enum PosTableViewMode
    {
        Comfort = 0,
        Compact = 1
    }

    private enum ProductCardView
    {
        Cards = 0,
        Buttons = 1
    }

    private enum WorkspaceResizeTarget
    {
        Categories = 0,
        Bill = 1
    }

    /// <summary>
    /// Every early exit clears _returnInvoiceId, so a failed approval, failed load or chained
    /// return leaves no return source selected. Cart and payment state are only touched once all
    /// checks pass.
    /// </summary>
    private async Task ApplyReturnPrefillAsync(int invoiceId)
    {
        if (!await EnsureApprovalAsync("billing.sales_return"))
        {
            _returnInvoiceId = null;
            return;
        }

        var invoiceResult = await InvoicesApiClient.GetByIdAsync(invoiceId);

        if (!invoiceResult.IsSuccess || invoiceResult.Data is null)
        {
            Snackbar.Add(invoiceResult.ErrorMessage ?? "Unable to load invoice for return.", Severity.Warning);
            _returnInvoiceId = null;
            return;
        }

        var invoice = invoiceResult.Data;

        if (invoice.IsSalesReturn)
        {
            Snackbar.Add("A return invoice cannot be used as the source for another return.", Severity.Warning);
            _returnInvoiceId = null;
            return;
        }

        _cart.Clear();
        _isSalesReturn = true;
        _returnInvoiceId = invoice.Id;
        _returnInvoiceNumber = invoice.InvoiceNumber;
        // The name "Walk-in Customer" maps to no customer. Any other name is matched
        // case-insensitively against the loaded customers and also yields null when nothing
        // matches.
        _selectedCustomerId = invoice.CustomerName == "Walk-in Customer"
            ? null
            : _customers.FirstOrDefault(c => string.Equals(c.Name, invoice.CustomerName, StringComparison.OrdinalIgnoreCase))?.Id;
        _selectedServiceMode = NormalizeServiceMode(invoice.ServiceMode);
        _discount = 0;
        _activeDiscountMode = DiscountMode.Amount;
        _activeDiscountValue = 0;
        _activeCouponCode = null;
        _splitPayments.Clear();
        _paymentMethod = PaymentMethod.Cash;
        _amountPaid = 0;

        foreach (var item in invoice.Items)
        {
            // The catalogue lookup supplies category and stock data only. Name, price, HSN code
            // and tax come from the invoice line, so a product no longer in the lookup can still
            // be returned.
            var product = SellableProductLookup.FirstOrDefault(product => product.Id == item.ProductId);
            var variant = product?.Variants.FirstOrDefault(variant => variant.Id == item.ProductVariantId);
            // Quantity and ReturnMaxQuantity are both floored at 1, so a line sold as 0 loads as
            // 1. Stock tracking defaults to true and stock to 0 when neither variant nor product
            // is found. Tax rate is zeroed when GST is off.
            _cart.Add(new CartLine
            {
                ProductId = item.ProductId,
                ProductVariantId = item.ProductVariantId,
                CategoryId = product?.CategoryId ?? ProductCategoryId(item.ProductId),
                ProductName = item.ProductName,
                VariantName = item.VariantName,
                Quantity = Math.Max(1, item.Quantity),
                ReturnMaxQuantity = Math.Max(1, item.Quantity),
                UnitPrice = item.UnitPrice,
                HsnCode = item.HsnCode,
                TrackStock = variant?.TrackStock ?? product?.TrackStock ?? true,
                AvailableStock = variant?.StockQuantity ?? product?.StockQuantity ?? 0,
                TaxRate = GstEnabled ? item.TaxRate : 0,
                Note = $"Return from {invoice.InvoiceNumber}"
            });
        }

        Snackbar.Add($"Return loaded from {invoice.InvoiceNumber}. Quantities are capped to sold items.", Severity.Success);
        // Persists the rebuilt return cart through the table-order save once the success message
        // is queued.
        await SaveTableOrderAsync();
    }

    /// <summary>
    /// A null invoice is allowed. The summary then falls back to the page's own totals, and no
    /// receipt can be opened.
    /// </summary>
    private async Task OpenInvoiceSuccessDialogAsync(
        InvoiceDetailDto? invoice,
        InvoiceCompletionMode completionMode)
    {
        var invoiceNumber = invoice?.InvoiceNumber ?? "Invoice saved";

        // The receipt here blocks Escape and backdrop clicks, so it closes only through its own
        // controls. The method returns after it closes without showing the summary.
        if (completionMode == InvoiceCompletionMode.SaveAndPrint && invoice is not null)
        {
            var receiptParameters = new DialogParameters<InvoiceReceiptDialog>
            {
                { receipt => receipt.Invoice, invoice },
                { receipt => receipt.AutoPrint, false },
                { receipt => receipt.CloseAfterAutoPrint, false }
            };

            var autoDismissOptions = new DialogOptions
            {
                MaxWidth = MaxWidth.ExtraLarge,
                FullWidth = true,
                CloseOnEscapeKey = false,
                BackdropClick = false
            };

            var autoReceiptDialog = await DialogService.ShowAsync<InvoiceReceiptDialog>(
                string.Empty,
                receiptParameters,
                autoDismissOptions);

            await autoReceiptDialog.Result;
            return;
        }

        // Each figure prefers the saved invoice and otherwise uses page state. For example, a null
        // invoice shows _amountPaid and a bargain discount of 0, while a loaded one sums its
        // payment amounts.
        var parameters = new DialogParameters<InvoiceSuccessDialog>
        {
            { dialog => dialog.InvoiceNumber, invoiceNumber },
            { dialog => dialog.Message, InvoiceCompletionMessage(completionMode) },
            { dialog => dialog.SubTotal, invoice?.SubTotal ?? SubTotal },
            { dialog => dialog.Discount, invoice?.Discount ?? _discount },
            { dialog => dialog.BargainDiscount, invoice?.BargainDiscount ?? 0 },
            { dialog => dialog.Tax, invoice?.Tax ?? TaxTotal },
            { dialog => dialog.GrandTotal, invoice?.GrandTotal ?? GrandTotal },
            { dialog => dialog.AmountPaid, invoice?.Payments.Sum(payment => payment.Amount) ?? _amountPaid },
            { dialog => dialog.PaymentStatus, invoice?.PaymentStatus.ToString() ?? "Saved" },
            { dialog => dialog.CanPrint, false }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraSmall,
            FullWidth = true,
            CloseButton = false
        };

        var dialog = await DialogService.ShowAsync<InvoiceSuccessDialog>(
            string.Empty,
            parameters,
            options);

        var result = await dialog.Result;

        // Only a non-cancelled result whose data is the boolean true continues to the receipt;
        // anything else ends here.
        if (result is null ||
            result.Canceled ||
            result.Data is not bool printReceipt ||
            !printReceipt)
        {
            return;
        }

        // A true result without invoice data cannot build a receipt, so the user gets a warning
        // naming the invoice number fallback.
        if (invoice is null)
        {
            Snackbar.Add($"Unable to load receipt details for {invoiceNumber}.", Severity.Warning);
            return;
        }

        var receiptDialogParameters = new DialogParameters<InvoiceReceiptDialog>
        {
            { receipt => receipt.Invoice, invoice },
            { receipt => receipt.AutoPrint, false }
        };

        var receiptOptions = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true
        };

        var receiptDialog = await DialogService.ShowAsync<InvoiceReceiptDialog>(
            $"Receipt {invoice.InvoiceNumber}",
            receiptDialogParameters,
            receiptOptions);

        await receiptDialog.Result;
    }
}
