namespace POS.Shared.Entities;

/// <summary>
/// A tenant's saved barcode-label design (Label Printing).
/// One row per client, holding the full design as columns so every setting survives a
/// browser reset.
/// </summary>
public sealed class BarcodeLabelSettings
{
    public int Id { get; set; }

    public int ClientTenantId { get; set; }

    #region Template

    public string PresetKey { get; set; } = "square50";

    /// <summary>
    /// What the encoded code is made from (auto / nosku / itemcode).
    /// </summary>
    public string BarcodeSource { get; set; } = "auto";

    /// <summary>regular / wholesale / cost / selling</summary>
    public string PriceStyle { get; set; } = "selling";

    /// <summary>code39 / code128 (code128 carries case)</summary>
    public string Symbology { get; set; } = "code39";

    #endregion

    #region Identity & visibility

    public string ClientName { get; set; } = string.Empty;
    public string ContactNumber { get; set; } = string.Empty;
    public string SecretCodeName { get; set; } = "pc's";

    public bool ShowProductName { get; set; } = true;
    public bool ShowBrand { get; set; } = true;
    public bool ShowHumanCode { get; set; } = true;
    public bool ShowClientName { get; set; } = true;
    public bool ShowContact { get; set; } = true;
    public bool ShowSecretMargin { get; set; } = true;
    public bool ShowBorder { get; set; } = true;
    public bool ShowSku { get; set; }

    #endregion

    #region Typography (per-field sizes + bold toggles)

    public bool BoldClient { get; set; } = true;
    public bool BoldProduct { get; set; } = true;
    public bool BoldPrice { get; set; } = true;
    public bool BoldBrand { get; set; } = true;
    public bool BoldContact { get; set; } = true;
    public bool BoldSku { get; set; }
    public bool BoldDigits { get; set; }
    public bool BoldSecret { get; set; }

    public int ClientFontSize { get; set; } = 8;
    public int ProductFontSize { get; set; } = 8;
    public int PriceFontSize { get; set; } = 10;
    public int BrandFontSize { get; set; } = 7;
    public int SkuFontSize { get; set; } = 6;
    public int DigitsFontSize { get; set; } = 7;
    public int ContactFontSize { get; set; } = 6;
    public int SecretFontSize { get; set; } = 6;

    public string FontFamily { get; set; } = "Arial";

    /// <summary>normal / italic</summary>
    public string FontStyle { get; set; } = "normal";

    /// <summary>left / center / right — the block-level alignment.</summary>
    public string TextAlign { get; set; } = "center";

    public int BoldFontWeight { get; set; } = 800;

    /// <summary>Readability padding, stored as TENTHS of a mm (15 = 1.5mm).</summary>
    public int InnerPaddingTenthsMm { get; set; } = 15;

    public int FieldGapTenthsMm { get; set; } = 3;

    /// <summary>Gap between labels on a roll, tenths of a mm.</summary>
    public int RollGapTenthsMm { get; set; } = 20;

    public int BarcodeHeightMm { get; set; } = 8;

    #endregion

    #region Stock card / barcode area

    public bool PreviewActualSize { get; set; }

    public int BorderWidthTenthsMm { get; set; } = 2;

    public int BorderRadiusTenthsMm { get; set; }

    public int HorizontalOffsetTenthsMm { get; set; }

    public int VerticalOffsetTenthsMm { get; set; }

    /// <summary>Left/right padding of the barcode area, tenths of a mm.</summary>
    public int BarcodeSidePaddingTenthsMm { get; set; } = 5;

    /// <summary>top / center / bottom — vertical placement of the barcode area.</summary>
    public string VerticalAlign { get; set; } = "center";

    /// <summary>Horizontal placement of the barcode INSIDE its area.</summary>
    public string BarcodeAlign { get; set; } = "center";

    /// <summary>left / center / right — the product + price row.</summary>
    public string FooterAlign { get; set; } = "center";

    /// <summary>Wrap contact to a second line.</summary>
    public bool ContactOnNewLine { get; set; } = true;

    #endregion

    #region Per-field position/size layout (Print Designer)

    /// <summary>
    /// Per-field positioning of the print designer, serialized as JSON.
    /// </summary>
    public string FieldLayoutJson { get; set; } = "{}";

    #endregion

    #region Unit / stationery

    /// <summary>Manual fallback only; the printer negotiates its own size.</summary>
    public int CustomWidthTenthsMm { get; set; } = 750;

    public int CustomHeightTenthsMm { get; set; } = 500;

    /// <summary>Labels across.</summary>
    public int CustomColumns { get; set; } = 1;

    /// <summary>203 (common) or 300.</summary>
    public int PrinterDpi { get; set; } = 203;

    public int RasterThresholdPercent { get; set; } = 72;

    #endregion

    #region Advanced printer engine

    public int PrintSpeed { get; set; } = 3;

    public int PrintDensity { get; set; } = 10;

    /// <summary>gap / continuous / blackMark.</summary>
    public string MediaTracking { get; set; } = "gap";

    /// <summary>direct (thermal) / transfer (needs a ribbon).</summary>
    public string PrintMethod { get; set; } = "direct";

    /// <summary>tspl / zpl / escpos.</summary>
    public string PrinterLanguage { get; set; } = "tspl";

    /// <summary>
    /// Label rotation baked into the engine (0/90/180/270).
    /// </summary>
    public int PrintRotation { get; set; }

    /// <summary>
    /// Print offset before rotation is applied, stored as FIXED-POINT TENTHS of a mm.
    /// </summary>
    public int PrintOffsetXTenthsMm { get; set; }

    public int PrintOffsetYTenthsMm { get; set; }

    #endregion

    #region Save-only meta

    /// <summary>
    /// Gap between a multi-column row's columns, stored in TENTHS of a mm
    /// under the same int convention as <see cref="InnerPaddingTenthsMm"/>.
    /// </summary>
    public int ColumnGapTenthsMm { get; set; }

    /// <summary>
    /// Liner margins, tenths of a mm.
    /// </summary>
    public int LinerLeftTenthsMm { get; set; }

    public int LinerRightTenthsMm { get; set; }

    public System.DateTime UpdatedAt { get; set; }

    #endregion

    #region Jobsheet received-order sticker
    // Designed on the same 0.1mm stock scale as the barcode labels and stored per client.
    // The default stock is 50×50mm.

    public bool JobsheetStickerEnabled { get; set; } = true;
    public bool JobsheetStickerPromptAfterSave { get; set; } = true;
    public int JobsheetStickerWidthTenthsMm { get; set; } = 500;
    public int JobsheetStickerHeightTenthsMm { get; set; } = 500;
    public bool JobsheetStickerShowEstimate { get; set; } = true;
    public bool JobsheetStickerShowMobile { get; set; } = true;
    public bool JobsheetStickerShowFaults { get; set; } = true;
    public bool JobsheetStickerShowUnlock { get; set; } = true;

    public string JobsheetStickerFontFamily { get; set; } = "Arial";
    public int JobsheetStickerNumberFontSize { get; set; } = 13;
    public int JobsheetStickerDeviceFontSize { get; set; } = 10;
    public int JobsheetStickerDetailFontSize { get; set; } = 8;
    public int JobsheetStickerUnlockFontSize { get; set; } = 8;
    public bool JobsheetStickerShowQrCode { get; set; } = true;

    /// <summary>QR size on the stock scale, tenths of a millimetre (140 = 14.0mm). Stored per client.</summary>
    public int JobsheetStickerQrSizeTenthsMm { get; set; } = 140;

    /// <summary>Security-grid size, tenths of a millimetre (95 = 9.5mm).</summary>
    public int JobsheetStickerPatternSizeTenthsMm { get; set; } = 95;

    /// <summary>Section positions as JSON, stock tenths.</summary>
    public string JobsheetStickerFieldOffsetsJson { get; set; } = "{}";

    #endregion
}
