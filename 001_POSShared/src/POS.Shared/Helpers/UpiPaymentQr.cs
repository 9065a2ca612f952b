using System.Text.RegularExpressions;

namespace POS.Shared.Helpers;

/// <summary>
/// Creates the payment instruction carried by a business-controlled UPI QR code.
/// </summary>
public static partial class UpiPaymentQr
{
    /// <summary>
    /// Accepts 2 to 256 letters, digits, dots, underscores or hyphens, then @, then 2 to 64
    /// letters, digits, dots or hyphens.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9._-]{2,256}@[A-Za-z0-9.-]{2,64}$", RegexOptions.CultureInvariant)]
    private static partial Regex UpiIdPattern();

    public static bool IsValidUpiId(string? value) =>
        !string.IsNullOrWhiteSpace(value) && UpiIdPattern().IsMatch(value.Trim());

    public static string BuildUri(string upiId, string payeeName, decimal amount, string reference, string? note = null)
    {
        if (!IsValidUpiId(upiId)) throw new ArgumentException("A valid UPI ID is required.", nameof(upiId));
        if (amount <= 0) throw new ArgumentOutOfRangeException(nameof(amount), "Payment amount must be greater than zero.");
        var transactionNote = string.IsNullOrWhiteSpace(note) ? $"Payment for {reference}" : note.Trim();
        // Every free-text value is percent-escaped; the amount is fixed to two decimals with the
        // invariant culture, so 1234.5 becomes am=1234.50 regardless of locale, and the currency
        // is always INR.
        return $"upi://pay?pa={Uri.EscapeDataString(upiId.Trim())}&pn={Uri.EscapeDataString(string.IsNullOrWhiteSpace(payeeName) ? "GaldaNo Merchant" : payeeName.Trim())}&am={amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}&cu=INR&tr={Uri.EscapeDataString(reference.Trim())}&tn={Uri.EscapeDataString(transactionNote)}";
    }

    public static string BuildDataUri(string upiId, string payeeName, decimal amount, string reference, string? note = null, int pixelsPerModule = 5)
        => BuildDataUriFromPayload(BuildUri(upiId, payeeName, amount, reference, note), pixelsPerModule);

    public static string BuildDataUriFromPayload(string payload, int pixelsPerModule = 5)
    {
        using var generator = new QRCoder.QRCodeGenerator();
        // Uses error-correction level Q; the PNG scale is pixelsPerModule pixels for each QR
        // module.
        using var data = generator.CreateQrCode(payload, QRCoder.QRCodeGenerator.ECCLevel.Q);
        var png = new QRCoder.PngByteQRCode(data).GetGraphic(pixelsPerModule);
        return "data:image/png;base64," + Convert.ToBase64String(png);
    }

    /// <summary>
    /// Replaces {document} case-insensitively, so "Inv {DOCUMENT}" with "INV-7" becomes "Inv
    /// INV-7".
    /// </summary>
    public static string ExpandNote(string? template, string documentNumber)
        => (string.IsNullOrWhiteSpace(template) ? "Payment for {document}" : template.Trim())
            .Replace("{document}", documentNumber, StringComparison.OrdinalIgnoreCase);
}
