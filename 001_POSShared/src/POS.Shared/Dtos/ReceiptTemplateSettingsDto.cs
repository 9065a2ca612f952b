/*
 * Per-tenant receipt and document settings, optionally narrowed to one outlet by OutletId. They
 * cover business identity, header and footer text, estimate wording, bank and payment QR details,
 * visibility switches and print layout values. Nearly every property has a default, so a new
 * instance already holds a full set of values for a thermal tax invoice. The class does no
 * formatting itself and only carries the values.
 */
namespace POS.Shared.Dtos
{
    public class ReceiptTemplateSettingsDto
    {
        public int ClientTenantId { get; set; }
        /// <summary>
        /// ClientTenantId and the nullable OutletId are the only keys in this class.
        /// </summary>
        public int? OutletId { get; set; }

        public string BusinessName { get; set; } = "GaldaNo";
        public string AddressLine1 { get; set; } = string.Empty;
        public string AddressLine2 { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string TaxNumberLabel { get; set; } = "GSTIN";
        public string TaxNumber { get; set; } = string.Empty;
        public string FooterText { get; set; } = "Thank you, visit again.";
        /// <summary>
        /// Braced tokens such as {Product} and {Variant} are stored as literal text; no
        /// substitution happens in this class.
        /// </summary>
        public string ProductNameTemplate { get; set; } = "{Product} - {Variant}";
        public string PromotionFooter { get; set; } = "Billing powered by GaldaNo";
        public string LayoutMode { get; set; } = "Thermal";
        public string ContentStyle { get; set; } = "Balanced";
        public string DocumentTitle { get; set; } = "TAX INVOICE";
        public string BusinessSpecialization { get; set; } = string.Empty;
        public string EstimateDocumentTitle { get; set; } = "ESTIMATE / QUOTATION";
        public string EstimateFooterText { get; set; } = "This estimate is subject to final inspection and availability.";
        /// <summary>
        /// Multi-line defaults separate lines with \n, so a renderer receives one string with
        /// embedded newlines.
        /// </summary>
        public string EstimateTermsAndConditions { get; set; } = "Prices are valid for the stated validity period.\nWork begins after customer approval.";
        /// <summary>
        /// Estimates default to seven days of validity.
        /// </summary>
        public int EstimateValidityDays { get; set; } = 7;
        public string Email { get; set; } = string.Empty;
        public string Website { get; set; } = string.Empty;
        public string BankName { get; set; } = string.Empty;
        public string BankAccountName { get; set; } = string.Empty;
        public string BankAccountNumber { get; set; } = string.Empty;
        public string BankIfsc { get; set; } = string.Empty;
        public string TermsAndConditions { get; set; } = "Goods once sold will not be taken back.\nSubject to local jurisdiction.";
        /// <summary>
        /// Every visibility switch defaults to true except ShowBankDetails, ShowQrCode and
        /// ShowPaymentQr, which default to false, so bank and QR blocks stay off until they are
        /// set.
        /// </summary>
        public bool ShowOutletName { get; set; } = true;
        public bool ShowCustomerName { get; set; } = true;
        public bool ShowServiceMode { get; set; } = true;
        public bool ShowPaymentDetails { get; set; } = true;
        public bool ShowReprintLabel { get; set; } = true;
        public bool ShowHsnCode { get; set; } = true;
        public bool ShowAmountInWords { get; set; } = true;
        public bool ShowSignatureBlocks { get; set; } = true;
        public bool ShowBuyerAddress { get; set; } = true;
        public bool ShowBuyerGstin { get; set; } = true;
        public bool ShowOrderDetails { get; set; } = true;
        public bool ShowVehicleDetails { get; set; } = true;
        public bool ShowUnitColumn { get; set; } = true;
        public bool ShowTaxBreakdown { get; set; } = true;
        public bool ShowEstimateAdvance { get; set; } = true;
        public bool ShowEstimateBalance { get; set; } = true;
        public bool ShowCustomerSignature { get; set; } = true;
        public bool ShowBankDetails { get; set; }
        public bool ShowQrCode { get; set; }
        public bool ShowPaymentQr { get; set; }
        /// <summary>
        /// QrCodeMode is free text that defaults to "Invoice verification", and QrCodeValue starts
        /// empty.
        /// </summary>
        public string QrCodeMode { get; set; } = "Invoice verification";
        public string QrCodeValue { get; set; } = string.Empty;
        public string PaymentQrUpiId { get; set; } = string.Empty;
        public string PaymentQrPayeeName { get; set; } = string.Empty;
        /// <summary>
        /// The {document} token is kept as literal text here, like the braces in
        /// ProductNameTemplate.
        /// </summary>
        public string PaymentQrNote { get; set; } = "Payment for {document}";
        /// <summary>
        /// These two flags default to true, even though ShowPaymentQr defaults to false.
        /// </summary>
        public bool PaymentQrOnInvoice { get; set; } = true;
        public bool PaymentQrOnJobsheet { get; set; } = true;
        /// <summary>
        /// Print values use the same defaults as PrintRouteDto: Thermal80, Standard, density 3,
        /// font scale 100, 32 characters per line and SafeWidthMm 0.
        /// </summary>
        public string DefaultPaperProfile { get; set; } = "Thermal80";
        public string PrintTemplate { get; set; } = "Standard";
        public int PrintDensity { get; set; } = 3;
        public int FontScale { get; set; } = 100;
        public int LineWidthChars { get; set; } = 32;
        public int SafeWidthMm { get; set; }
        /// <summary>
        /// All five document kinds are enabled by default.
        /// </summary>
        public bool EnableThermalReceipt { get; set; } = true;
        public bool EnableProfessionalInvoice { get; set; } = true;
        public bool EnableEstimate { get; set; } = true;
        public bool EnableKot { get; set; } = true;
        public bool EnableJobsheet { get; set; } = true;
    }
}
