namespace POS.Shared.Dtos;

public class FinancialAccountUpsertDto
{
    public int? ClientTenantId { get; set; }
}

public class AccountingPeriodUpsertDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool ClosePeriod { get; set; }
}

public class FinancialTransferRequestDto
{
    public static FinancialTransferRequestDto Empty => new();

    public int? ClientTenantId { get; set; }
    public DateTime OccurredAt { get; set; }
}

public class ManualJournalRequestDto
{
    public static ManualJournalRequestDto Empty => new();

    public int? ClientTenantId { get; set; }
    public DateTime OccurredAt { get; set; }
}

public class GovernedPeriodCloseDto
{
    public int? ClientTenantId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class FinancialAuditPackageDto
{
    public string FileName { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
}

public class SupplierAccountActivityDto
{
    public string ActivityType { get; set; } = string.Empty;
    public string DocumentNumber { get; set; } = string.Empty;
}

public class Gstr2bImportDto
{
}
