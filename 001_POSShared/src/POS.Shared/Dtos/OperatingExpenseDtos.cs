namespace POS.Shared.Dtos;

public class OperatingExpenseDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public string OutletName { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string VendorName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public bool IsRecurring { get; set; }
    public bool IsAccountManaged { get; set; }
    public bool IsShared { get; set; }
}

public class OperatingExpenseUpsertDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public DateTime ExpenseDate { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string VendorName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public int PaymentAccountId { get; set; }
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public bool IsRecurring { get; set; }
}

public class OperatingExpenseFilterDto
{
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int? OutletId { get; set; }
    public string? Category { get; set; }
    public string? Search { get; set; }
    public int Take { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

public class OperatingExpenseListResultDto
{
    public List<OperatingExpenseDto> Expenses { get; set; } = new();
    public OperatingExpenseSummaryDto Summary { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public int TotalPages { get; set; }
    public int PendingSharedCorrections { get; set; }
}
