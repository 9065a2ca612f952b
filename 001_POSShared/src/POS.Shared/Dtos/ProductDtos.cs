/*
 * Product catalogue shapes: a read model, an upsert model whose DataAnnotations attributes set
 * accepted lengths and ranges, a label-name update, barcode label print settings, compatibility
 * groups, and bulk-import request, row, variant row and result shapes. Only the upsert, label-name
 * and label-settings types carry validation attributes; the read models and import shapes carry
 * none, so a row with a blank name or zero price passes through them as given. The one piece of
 * logic is the compatibility group's Models property, which derives a model list from a free-text
 * field on each read.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace POS.Shared.Dtos;

/// <summary>
/// Unlike the upsert shape, TrackStock and IsActive default to false and Uom to empty here, so a
/// bare instance reads as an inactive, untracked product.
/// </summary>
public class ProductDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    public string? OutletName { get; set; }
    public string Name { get; set; } = string.Empty;
    public string BarcodeLabelName { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string UniversalBarcode { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    /// <summary>
    /// FoodType and GstType start with the same literal defaults as in the upsert and import row
    /// shapes, so unset values match across all three.
    /// </summary>
    public string FoodType { get; set; } = "Not specified";
    public string KitchenDepartment { get; set; } = string.Empty;
    public int CategoryId { get; set; }
    public string Uom { get; set; } = string.Empty;
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public decimal WholesalePrice { get; set; }
    public decimal SpecialPrice { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    public string GstType { get; set; } = "CGST + SGST";
    public decimal TaxRate { get; set; }
    public decimal CessRate { get; set; }
    public decimal SalesCommissionPercent { get; set; }
    public bool TrackStock { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public string TrackingMode { get; set; } = "None";
    public string StorageLocation { get; set; } = string.Empty;
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public int ReorderQuantity { get; set; }
    public int ExpiryAlertDays { get; set; }
    public int WarrantyMonths { get; set; }
    public int? CompatibilityGroupId { get; set; }
    public string CompatibilityGroupCode { get; set; } = string.Empty;
    public string CompatibilityGroupName { get; set; } = string.Empty;
    public string SupportedModels { get; set; } = string.Empty;
    public bool IsQuickItem { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public List<ProductVariantDto> Variants { get; set; } = new();
}

/// <summary>
/// Range bounds are inclusive and StringLength caps only the maximum, so an empty string passes
/// every StringLength here; Name is the only Required member.
/// </summary>
public class ProductUpsertDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    /// <summary>
    /// Required rejects null, empty and, by default, whitespace-only names, and StringLength then
    /// caps the name at 140 characters.
    /// </summary>
    [Required]
    [StringLength(140)]
    public string Name { get; set; } = string.Empty;
    [StringLength(80)]
    public string BarcodeLabelName { get; set; } = string.Empty;
    [StringLength(64)]
    public string Barcode { get; set; } = string.Empty;
    [StringLength(64)]
    public string UniversalBarcode { get; set; } = string.Empty;
    [StringLength(80)]
    public string BrandName { get; set; } = string.Empty;
    [StringLength(120)]
    public string CompanyName { get; set; } = string.Empty;
    [StringLength(60)]
    public string ProductCode { get; set; } = string.Empty;
    [StringLength(30)]
    public string FoodType { get; set; } = "Not specified";
    [StringLength(80)]
    public string KitchenDepartment { get; set; } = string.Empty;
    /// <summary>
    /// Range starting at 1 makes the int default of 0 fail, so a caller that never sets CategoryId
    /// fails validation.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int CategoryId { get; set; }
    [StringLength(30)]
    public string Uom { get; set; } = "Pc";
    [Range(0, 999999)]
    public decimal PurchasePrice { get; set; }
    /// <summary>
    /// Selling price alone has a floor of 0.01, so a zero-priced product fails validation while
    /// zero purchase, wholesale and special prices pass.
    /// </summary>
    [Range(0.01, 999999)]
    public decimal SellingPrice { get; set; }
    [Range(0, 999999)]
    public decimal WholesalePrice { get; set; }
    [Range(0, 999999)]
    public decimal SpecialPrice { get; set; }
    [StringLength(40)]
    public string HsnCode { get; set; } = string.Empty;
    [StringLength(30)]
    public string GstType { get; set; } = "CGST + SGST";
    [Range(0, 100)]
    public decimal TaxRate { get; set; }
    [Range(0, 100)]
    public decimal CessRate { get; set; }
    [Range(0, 100)]
    public decimal SalesCommissionPercent { get; set; }
    /// <summary>
    /// TrackStock and IsActive default to true here, whereas ProductDto and the import row default
    /// TrackStock to false, so a new upsert object is stock-tracked and active unless a caller
    /// clears them.
    /// </summary>
    public bool TrackStock { get; set; } = true;
    [StringLength(20)]
    public string TrackingMode { get; set; } = "None";
    [StringLength(80)]
    public string StorageLocation { get; set; } = string.Empty;
    [Range(0, int.MaxValue)]
    public int StockQuantity { get; set; }
    [Range(0, int.MaxValue)]
    public int ReorderLevel { get; set; }
    [Range(0, int.MaxValue)]
    public int ReorderQuantity { get; set; }
    /// <summary>
    /// Expiry alert days are capped at 3650 and warranty months at 240; both accept 0.
    /// </summary>
    [Range(0, 3650)]
    public int ExpiryAlertDays { get; set; }
    [Range(0, 240)]
    public int WarrantyMonths { get; set; }
    public int? CompatibilityGroupId { get; set; }
    public bool IsQuickItem { get; set; }
    public bool IsActive { get; set; } = true;
    public List<ProductVariantUpsertDto> Variants { get; set; } = new();
}

public class ProductBarcodeLabelNameDto
{
    [Required]
    [StringLength(80)]
    public string LabelName { get; set; } = string.Empty;
}

/// <summary>
/// Label layout and printer settings held as plain values; the four string keys at the top carry no
/// attribute, so any string is accepted for them, while the later strings only have a maximum
/// length.
/// </summary>
public sealed class BarcodeLabelSettingsDto
{
    public string PresetKey { get; set; } = "square50";
    public string BarcodeSource { get; set; } = "auto";
    public string PriceStyle { get; set; } = "selling";
    public string Symbology { get; set; } = "code39";
    [StringLength(140)]
    public string ClientName { get; set; } = string.Empty;
    [StringLength(30)]
    public string ContactNumber { get; set; } = string.Empty;
    /// <summary>
    /// SecretCodeName starts as a non-empty literal, so it has a value even when a caller never
    /// sets it; StringLength limits it to 20 characters.
    /// </summary>
    [StringLength(20)]
    public string SecretCodeName { get; set; } = "pc's";

    public bool ShowProductName { get; set; } = true;
    public bool ShowBrand { get; set; } = true;
    public bool ShowSku { get; set; }
    public bool ShowHumanCode { get; set; } = true;
    public bool ShowClientName { get; set; } = true;
    public bool ShowContact { get; set; } = true;
    public bool ShowSecretMargin { get; set; } = true;
    public bool ShowBorder { get; set; } = true;

    public bool BoldClient { get; set; } = true;
    public bool BoldProduct { get; set; } = true;
    public bool BoldPrice { get; set; } = true;
    public bool BoldBrand { get; set; } = true;
    public bool BoldSku { get; set; }
    public bool BoldDigits { get; set; }
    public bool BoldContact { get; set; } = true;
    public bool BoldSecret { get; set; }

    [Range(5, 18)]
    public int ClientFontSize { get; set; } = 8;
    [Range(5, 18)]
    public int ProductFontSize { get; set; } = 8;
    [Range(5, 18)]
    public int PriceFontSize { get; set; } = 10;
    [Range(5, 18)]
    public int BrandFontSize { get; set; } = 7;
    [Range(5, 18)]
    public int SkuFontSize { get; set; } = 6;
    [Range(5, 18)]
    public int DigitsFontSize { get; set; } = 7;
    [Range(5, 18)]
    public int ContactFontSize { get; set; } = 6;
    [Range(5, 18)]
    public int SecretFontSize { get; set; } = 6;

    /// <summary>
    /// Spacing values are kept as integers rather than decimals, so each range bound and default is
    /// a whole count in the unit the member name gives.
    /// </summary>
    [Range(5, 40)]
    public int InnerPaddingTenthsMm { get; set; } = 15;
    [Range(0, 20)]
    public int FieldGapTenthsMm { get; set; } = 3;
    [Range(0, 100)]
    public int RollGapTenthsMm { get; set; } = 20;
    [Range(5, 18)]
    public int BarcodeHeightMm { get; set; } = 8;
    [StringLength(30)]
    public string FontFamily { get; set; } = "Arial";
    [StringLength(10)]
    public string FontStyle { get; set; } = "normal";
    [StringLength(10)]
    public string TextAlign { get; set; } = "center";
    [Range(500, 900)]
    public int BoldFontWeight { get; set; } = 800;
    [Range(0, 10)]
    public int BorderWidthTenthsMm { get; set; } = 2;
    [Range(0, 30)]
    public int BarcodeSidePaddingTenthsMm { get; set; } = 5;
    [Range(0, 30)]
    public int BorderRadiusTenthsMm { get; set; }
    /// <summary>
    /// The offsets accept negative values, horizontal within plus or minus 50 and vertical within
    /// plus or minus 100, and default to 0.
    /// </summary>
    [Range(-50, 50)]
    public int HorizontalOffsetTenthsMm { get; set; }
    [Range(-100, 100)]
    public int VerticalOffsetTenthsMm { get; set; }
    [StringLength(10)]
    public string VerticalAlign { get; set; } = "center";
    [StringLength(10)]
    public string BarcodeAlign { get; set; } = "center";
    [StringLength(10)]
    public string FooterAlign { get; set; } = "center";
    public bool PreviewActualSize { get; set; }
    public bool ContactOnNewLine { get; set; } = true;
    [Range(0, 270)]
    public int PrintRotation { get; set; }
    [Range(-100, 100)]
    public int PrintOffsetXTenthsMm { get; set; }
    [Range(-100, 100)]
    public int PrintOffsetYTenthsMm { get; set; }
    /// <summary>
    /// StringLength checks only length, so any text up to 8000 characters passes, including text
    /// that is not JSON; the default is an empty JSON object.
    /// </summary>
    [StringLength(8000)]
    public string FieldLayoutJson { get; set; } = "{}";

    /// <summary>
    /// The custom size defaults of 750 by 500 lie inside their ranges of 100 to 1200 and 100 to
    /// 1000; CustomColumns accepts 1 to 4 with a default of 1.
    /// </summary>
    [Range(100, 1200)]
    public int CustomWidthTenthsMm { get; set; } = 750;
    [Range(100, 1000)]
    public int CustomHeightTenthsMm { get; set; } = 500;
    [Range(1, 4)]
    public int CustomColumns { get; set; } = 1;
    [Range(0, 100)]
    public int ColumnGapTenthsMm { get; set; }
    [Range(0, 100)]
    public int LinerLeftTenthsMm { get; set; }
    [Range(0, 100)]
    public int LinerRightTenthsMm { get; set; }

    /// <summary>
    /// PrinterDpi defaults to its own lower bound of 203, so any lower value fails validation;
    /// RasterThresholdPercent defaults to 72 within 35 to 90.
    /// </summary>
    [Range(203, 600)]
    public int PrinterDpi { get; set; } = 203;
    [Range(35, 90)]
    public int RasterThresholdPercent { get; set; } = 72;
    [Range(1, 6)]
    public int PrintSpeed { get; set; } = 3;
    [Range(0, 15)]
    public int PrintDensity { get; set; } = 10;
    /// <summary>
    /// MediaTracking, PrintMethod and PrinterLanguage are free strings limited to 12 characters;
    /// the attribute does not restrict them to the default values shown.
    /// </summary>
    [StringLength(12)]
    public string MediaTracking { get; set; } = "gap";
    [StringLength(12)]
    public string PrintMethod { get; set; } = "direct";
    [StringLength(12)]
    public string PrinterLanguage { get; set; } = "tspl";

    public bool JobsheetStickerEnabled { get; set; } = true;
    public bool JobsheetStickerPromptAfterSave { get; set; } = true;
    /// <summary>
    /// Jobsheet sticker width and height share a lower bound of 150 and default to 500 each.
    /// </summary>
    [Range(150, 1200)]
    public int JobsheetStickerWidthTenthsMm { get; set; } = 500;
    [Range(150, 1000)]
    public int JobsheetStickerHeightTenthsMm { get; set; } = 500;
    public bool JobsheetStickerShowEstimate { get; set; } = true;
    public bool JobsheetStickerShowMobile { get; set; } = true;
    public bool JobsheetStickerShowFaults { get; set; } = true;
    public bool JobsheetStickerShowUnlock { get; set; } = true;
    [StringLength(60)]
    public string JobsheetStickerFontFamily { get; set; } = "Arial";
    [Range(6, 24)]
    public int JobsheetStickerNumberFontSize { get; set; } = 13;
    [Range(6, 24)]
    public int JobsheetStickerDeviceFontSize { get; set; } = 10;
    [Range(5, 18)]
    public int JobsheetStickerDetailFontSize { get; set; } = 8;
    [Range(5, 18)]
    public int JobsheetStickerUnlockFontSize { get; set; } = 8;
    public bool JobsheetStickerShowQrCode { get; set; } = true;
    [Range(120, 220)]
    public int JobsheetStickerQrSizeTenthsMm { get; set; } = 140;
    /// <summary>
    /// QR size defaults to 140 within 120 to 220, and pattern size to 95 within 70 to 160.
    /// </summary>
    [Range(70, 160)]
    public int JobsheetStickerPatternSizeTenthsMm { get; set; } = 95;
    /// <summary>
    /// Like the layout JSON above, only the length is checked, here capped at 1000 characters.
    /// </summary>
    [StringLength(1000)]
    public string JobsheetStickerFieldOffsetsJson { get; set; } = "{}";
}

/// <summary>
/// Supported models are kept as one free-text field; ProductCount is a plain settable number with
/// no link to any list in this type.
/// </summary>
public class ProductCompatibilityGroupDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string SupportedModels { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public int ProductCount { get; set; }
    /// <summary>
    /// Recomputed on every read: the text is split on newline, comma, semicolon and slash, each
    /// piece trimmed and blanks dropped, then duplicates removed ignoring case, keeping the first
    /// spelling in order. For example "A10, a10;B20/\r\nC30" gives A10, B20, C30, since trimming
    /// removes the stray carriage return. An empty string gives an empty list, and a new list is
    /// built each time, so adding to it does not change SupportedModels.
    /// </summary>
    public List<string> Models => SupportedModels
        .Split(new[] { '\n', ',', ';', '/' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToList();
}

/// <summary>
/// Tenant and outlet are nullable here, and the rows list carries no size or content validation.
/// </summary>
public class ProductBulkImportRequestDto
{
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    public List<ProductBulkImportRowDto> Rows { get; set; } = new();
}

public class ProductBulkImportRowDto
{
    public int RowNumber { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Category is given as a path string rather than the CategoryId the upsert shape requires, and
    /// compatibility as a nullable id.
    /// </summary>
    public string CategoryPath { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public string StorageLocation { get; set; } = string.Empty;
    public string FoodType { get; set; } = "Not specified";
    public string KitchenDepartment { get; set; } = string.Empty;
    public string Uom { get; set; } = "Pc";
    public string HsnCode { get; set; } = string.Empty;
    public string GstType { get; set; } = "CGST + SGST";
    public int? CompatibilityGroupId { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public decimal WholesalePrice { get; set; }
    public decimal SpecialPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal CessRate { get; set; }
    public decimal SalesCommissionPercent { get; set; }
    public bool TrackStock { get; set; }
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public int ReorderQuantity { get; set; }
    public int ExpiryAlertDays { get; set; }
    public bool IsQuickItem { get; set; }
    public bool IsActive { get; set; } = true;
    public string UniversalBarcode { get; set; } = string.Empty;
    /// <summary>
    /// Variants appear twice, as one string and as a structured list; nothing in this type ties the
    /// two together, so each must be read on its own.
    /// </summary>
    public string Variants { get; set; } = string.Empty;
    public List<ProductBulkImportVariantRowDto> VariantRows { get; set; } = new();
}

public class ProductBulkImportVariantRowDto
{
    public string Name { get; set; } = string.Empty;
    public string UniversalBarcode { get; set; } = string.Empty;
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public bool TrackStock { get; set; }
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    /// <summary>
    /// IsDefault is a plain flag with no cross-row check in this type.
    /// </summary>
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}

public class ProductBulkImportResultDto
{
    /// <summary>
    /// The counts are plain settable values; nothing here keeps TotalRows equal to CreatedCount
    /// plus FailedCount or to the Rows count.
    /// </summary>
    public int TotalRows { get; set; }
    public int CreatedCount { get; set; }
    public int FailedCount { get; set; }
    public List<ProductBulkImportRowResultDto> Rows { get; set; } = new();
}
