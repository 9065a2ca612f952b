/*
 * Turns pasted spreadsheet or CSV text into product import rows and returns them to whoever opened
 * the dialog. Rows is rebuilt through ParseRows every time it is read, using the pasted text and
 * the current default category, UOM, tax rule and stock-tracking choice. ParseRows splits the text
 * into lines and each line into cells, then maps fixed cell positions to row fields. Blank
 * category, UOM and GST cells fall back to the defaults. Import closes the dialog with a request
 * only when at least one row was parsed, and Cancel closes it with no result.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public partial class ProductBulkImportDialog : ComponentBase
{
    /// <summary>
    /// The column order here is the order of cell indexes ParseRows reads, from 0 for Name to 7 for
    /// Stock.
    /// </summary>
    private const string ColumnHint = "Name, Category, Selling price, Purchase price, UOM, HSN, GST %, Stock";

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public int? ClientTenantId { get; set; }
    [Parameter] public int OutletId { get; set; }
    [Parameter] public string ClientLabel { get; set; } = string.Empty;
    [Parameter] public string OutletLabel { get; set; } = string.Empty;
    [Parameter] public string BusinessProfileCode { get; set; } = string.Empty;
    [Parameter] public List<string> VariantNames { get; set; } = new();
    [Parameter] public List<ClientTenantDto> ClientOptions { get; set; } = new();
    [Parameter] public List<OutletDto> OutletOptions { get; set; } = new();
    [Parameter] public bool IsSuperAdmin { get; set; }
    [Parameter] public List<CategoryDto> Categories { get; set; } = new();
    [Parameter] public List<ProductUomDto> Uoms { get; set; } = new();
    [Parameter] public List<TaxRuleDto> TaxRules { get; set; } = new();
    [Parameter] public List<ProductCompatibilityGroupDto> CompatibilityGroups { get; set; } = new();
    [Parameter] public bool CanManageSharedConfiguration { get; set; } = true;

    private string _pastedText = string.Empty;
    private string? _defaultCategoryPath;
    private string _defaultUom = "Pc";
    private int _defaultTaxRuleId;
    private bool _trackStock = true;

    /// <summary>
    /// Recomputed on each read. When _defaultTaxRuleId is 0 or matches no rule, the default rule is
    /// null, so a blank GST cell becomes a rate of 0 and no GST type or cess is copied.
    /// </summary>
    private List<ProductBulkImportRowDto> Rows => ParseRows(_pastedText, _defaultCategoryPath, _defaultUom, TaxRules.FirstOrDefault(rule => rule.Id == _defaultTaxRuleId), _trackStock);

    private static string CategoryPath(CategoryDto category) =>
        string.IsNullOrWhiteSpace(category.ParentCategoryName) ? category.Name : $"{category.ParentCategoryName} > {category.Name}";

    internal static List<ProductBulkImportRowDto> ParseRows(string text, string? defaultCategoryPath, string defaultUom, TaxRuleDto? defaultTaxRule, bool trackStock)
    {
        var rows = new List<ProductBulkImportRowDto>();
        // TrimEntries also strips the trailing '\r' of Windows line endings, and
        // RemoveEmptyEntries drops blank lines.
        var lines = (text ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var line in lines)
        {
            // A line with any tab is treated as a spreadsheet paste and split on tabs only, with
            // no quote handling. Otherwise it goes through the quote-aware comma split. In both
            // cases surrounding spaces and quote characters are trimmed from each cell.
            var cells = (line.Contains('\t') ? line.Split('\t') : SplitCells(line, ',')).Select(cell => cell.Trim().Trim('"')).ToArray();
            var name = Cell(cells, 0);
            // Rows with an empty first cell are skipped. A "Name" header is skipped only while no
            // row has been added yet, so a product called "Name" further down is still imported.
            if (string.IsNullOrWhiteSpace(name) || (rows.Count == 0 && string.Equals(name, "Name", StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            var taxText = Cell(cells, 6);
            var row = new ProductBulkImportRowDto
            {
                RowNumber = rows.Count + 1,
                Name = name,
                CategoryPath = string.IsNullOrWhiteSpace(Cell(cells, 1)) ? defaultCategoryPath ?? string.Empty : Cell(cells, 1),
                SellingPrice = Number(Cell(cells, 2)),
                PurchasePrice = Number(Cell(cells, 3)),
                Uom = string.IsNullOrWhiteSpace(Cell(cells, 4)) ? defaultUom : Cell(cells, 4),
                HsnCode = Cell(cells, 5),
                TaxRate = string.IsNullOrWhiteSpace(taxText) ? defaultTaxRule?.GstPercent ?? 0 : Number(taxText),
                StockQuantity = (int)Number(Cell(cells, 7)),
                TrackStock = trackStock,
                IsActive = true
            };
            // The tax rule's GST type and cess are copied only when the rate itself came from the
            // default rule. A row with an explicit GST % keeps the DTO's own defaults for both.
            if (string.IsNullOrWhiteSpace(taxText) && defaultTaxRule is not null)
            {
                row.GstType = defaultTaxRule.GstType;
                row.CessRate = defaultTaxRule.CessPercent;
            }

            rows.Add(row);
        }

        return rows;
    }

    private static string Cell(string[] cells, int index) => index < cells.Length ? cells[index] : string.Empty;

    /// <summary>
    /// Quote-aware splitter for one CSV line. Quote characters toggle quoted mode and are not kept,
    /// and a doubled quote inside quotes yields one literal quote. For example, a,"b,c","d""e"
    /// gives the cells a, b,c and d"e.
    /// </summary>
    private static string[] SplitCells(string line, char separator)
    {
        var cells = new List<string>();
        var current = new System.Text.StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < line.Length; i++)
        {
            var ch = line[i];
            if (ch == '"')
            {
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    current.Append('"');
                    i++;
                }
                else
                {
                    inQuotes = !inQuotes;
                }
            }
            else if (ch == separator && !inQuotes)
            {
                cells.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(ch);
            }
        }

        // The last cell is added after the loop, so a trailing comma gives an empty final cell,
        // and an empty line still gives one empty cell.
        cells.Add(current.ToString());
        return cells.ToArray();
    }

    /// <summary>
    /// Parsing uses the invariant culture, so the decimal point is '.' and thousands separators
    /// such as 1,234.50 are accepted in tab-separated input. Anything unparseable becomes 0, and
    /// the stock column is then cast to int, so "2.9" imports as 2.
    /// </summary>
    private static decimal Number(string value) =>
        decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var number) ? number : 0;

    private void Import()
    {
        var rows = Rows;
        // With no parsed rows the dialog stays open and nothing is returned.
        if (rows.Count == 0)
        {
            return;
        }

        MudDialog.Close(DialogResult.Ok(new ProductBulkImportRequestDto
        {
            ClientTenantId = ClientTenantId,
            OutletId = OutletId,
            Rows = rows
        }));
    }

    private void Cancel() => MudDialog.Cancel();
}
