/*
 * Inventory service payloads: product audit entries with before and after text, list filters for
 * goods receipts and purchase returns, purchase return headers with their lines, the create
 * request for a return against a receipt, and minimal supplier shapes. Both filters default Take
 * to 100 and take optional outlet and date bounds.
 */
namespace POS.Shared.Dtos;

public class InventoryAuditLogDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    /// <summary>
    /// Before and after values are plain strings, so any structured value is flattened to text
    /// before it lands here.
    /// </summary>
    public string BeforeValue { get; set; } = string.Empty;
    public string AfterValue { get; set; } = string.Empty;
    public string ActorName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

public class GrnFilterDto
{
    /// <summary>
    /// Status and Search are nullable here, unlike the empty-string defaults on the operating
    /// expense filter. Consumers must handle null as the unset case.
    /// </summary>
    public string? Status { get; set; }
    public string? Search { get; set; }
    public int Take { get; set; } = 100;
    public int? OutletId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}

public class PurchaseReturnFilterDto
{
    public string? Search { get; set; }
    public int Take { get; set; } = 100;
    public int? OutletId { get; set; }
    public int? SupplierId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}

public class PurchaseReturnDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public int SupplierId { get; set; }
    public string ReturnNumber { get; set; } = string.Empty;
    public string GrnNumber { get; set; } = string.Empty;
    public DateTime ReturnDate { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string SupplierName { get; set; } = string.Empty;
    /// <summary>
    /// ItemCount and TotalAmount are stored beside Lines, so a header can be listed without loading
    /// its lines. Two lines of 30.00 and 45.50 match a TotalAmount of 75.50.
    /// </summary>
    public int ItemCount { get; set; }
    public decimal TotalAmount { get; set; }
    public List<PurchaseReturnLineDto> Lines { get; set; } = new();
}

public class PurchaseReturnLineDto
{
    public string ProductName { get; set; } = string.Empty;
    public string VariantName { get; set; } = string.Empty;
    public int QuantityReturned { get; set; }
    public decimal UnitCost { get; set; }
    public decimal LineTotal { get; set; }
}

public class PurchaseReturnCreateDto
{
    /// <summary>
    /// The return names its source receipt by id. Lines use PurchaseReturnLineCreateDto, a
    /// different type from the read-side PurchaseReturnLineDto.
    /// </summary>
    public int GoodsReceiptNoteId { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public List<PurchaseReturnLineCreateDto> Lines { get; set; } = new();
}

public class SupplierDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class SupplierUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
