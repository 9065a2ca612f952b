/*
 * Two near-identical shapes for a printer route: PrintRouteDto is what is read back and adds
 * OutletName, while PrintRouteUpsertDto carries the same settings for a create or update. A route
 * holds selection fields (print type, service mode, station, counter, category ids), then a device
 * with its connection, paper, template and layout values, plus optional printer-specific tuning.
 * Both classes share the same defaults, so a field added to one must also be added to the other
 * for values to round-trip.
 */
namespace POS.Shared.Dtos
{
    public class PrintRouteDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a route can be saved without any outlet id.
        /// </summary>
        public int? OutletId { get; set; }
        public string OutletName { get; set; } = string.Empty;
        public string RouteName { get; set; } = string.Empty;
        public string PrintType { get; set; } = "Receipt";
        public string ServiceMode { get; set; } = "All";
        public string StationName { get; set; } = string.Empty;
        public string CounterName { get; set; } = string.Empty;
        /// <summary>
        /// Category ids are held in one string rather than a list; any splitting happens outside
        /// this class.
        /// </summary>
        public string CategoryIdsCsv { get; set; } = string.Empty;
        public string DeviceAlias { get; set; } = string.Empty;
        public string PrinterName { get; set; } = string.Empty;
        /// <summary>
        /// The connection defaults to "Browser" with an empty Address.
        /// </summary>
        public string ConnectionType { get; set; } = "Browser";
        public string Address { get; set; } = string.Empty;
        /// <summary>
        /// Defaults are one copy, density 3, font scale 100 and 32 characters per line, the same as
        /// in ReceiptTemplateSettingsDto; SafeWidthMm defaults to 0.
        /// </summary>
        public int Copies { get; set; } = 1;
        public string PaperProfile { get; set; } = "Thermal80";
        public string PrintTemplate { get; set; } = "Standard";
        public int PrintDensity { get; set; } = 3;
        public int FontScale { get; set; } = 100;
        public int LineWidthChars { get; set; } = 32;
        public int SafeWidthMm { get; set; }
        public string PrinterModel { get; set; } = string.Empty;
        public string NativePrinterLanguage { get; set; } = string.Empty;
        /// <summary>
        /// The Native* integers are nullable, so an unset value stays distinct from a real 0 such
        /// as a zero offset. The TenthsMm fields count tenths of a millimetre, so 25 means 2.5 mm.
        /// </summary>
        public int? NativePrinterDpi { get; set; }
        public int? NativePrintRotation { get; set; }
        public int? NativeRollGapTenthsMm { get; set; }
        public int? NativeOffsetXTenthsMm { get; set; }
        public int? NativeOffsetYTenthsMm { get; set; }
        public int? NativePrintSpeed { get; set; }
        public int? NativePrintDarkness { get; set; }
        public string NativeMediaTracking { get; set; } = string.Empty;
        public bool IsDefault { get; set; }
        /// <summary>
        /// New routes start active and not marked as default.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }

    /// <summary>
    /// Has the same fields and defaults as PrintRouteDto, without the display-only OutletName.
    /// </summary>
    public class PrintRouteUpsertDto
    {
        public int Id { get; set; }
        public int? OutletId { get; set; }
        public string RouteName { get; set; } = string.Empty;
        public string PrintType { get; set; } = "Receipt";
        public string ServiceMode { get; set; } = "All";
        public string StationName { get; set; } = string.Empty;
        public string CounterName { get; set; } = string.Empty;
        public string CategoryIdsCsv { get; set; } = string.Empty;
        public string DeviceAlias { get; set; } = string.Empty;
        public string PrinterName { get; set; } = string.Empty;
        public string ConnectionType { get; set; } = "Browser";
        public string Address { get; set; } = string.Empty;
        public int Copies { get; set; } = 1;
        public string PaperProfile { get; set; } = "Thermal80";
        public string PrintTemplate { get; set; } = "Standard";
        public int PrintDensity { get; set; } = 3;
        public int FontScale { get; set; } = 100;
        public int LineWidthChars { get; set; } = 32;
        public int SafeWidthMm { get; set; }
        public string PrinterModel { get; set; } = string.Empty;
        public string NativePrinterLanguage { get; set; } = string.Empty;
        public int? NativePrinterDpi { get; set; }
        public int? NativePrintRotation { get; set; }
        public int? NativeRollGapTenthsMm { get; set; }
        public int? NativeOffsetXTenthsMm { get; set; }
        public int? NativeOffsetYTenthsMm { get; set; }
        public int? NativePrintSpeed { get; set; }
        public int? NativePrintDarkness { get; set; }
        public string NativeMediaTracking { get; set; } = string.Empty;
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
