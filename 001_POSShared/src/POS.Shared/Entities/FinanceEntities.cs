namespace POS.Shared.Entities;

public class FinancialAccount
{
}

public class OperatingExpense
{
}
