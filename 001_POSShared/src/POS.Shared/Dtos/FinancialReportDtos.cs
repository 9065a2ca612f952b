namespace POS.Shared.Dtos;

public class AccountingPeriodDto
{
}

public class BankStatementLineDto
{
}

public class FinancialAccountDto
{
}

public class FinancialCashbookAccountSummaryDto
{
}

public class FinancialOperationDto
{
}

public class FinancialReadinessCheckDto
{
    public bool IsReady { get; set; }
}

public class FinancialReportRowDto
{
}

public class OutletFinancialKpiDto
{
}

public class OutstandingInvoiceDto
{
}

public class PartyAgeingRowDto
{
}

public class PaymentAccountMappingDto
{
}

public class SupplierAccountDto
{
}

public class OperatingExpenseCategorySummaryDto
{
}

public class ProfitLossExpenseCategoryDto
{
}

public class ProfitLossLineDto
{
}
