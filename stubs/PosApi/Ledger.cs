// Stand-in for the POS cloud API, not the real server: the finance ledger, one list of postings (the stored ones plus those worked out
// from the accounts' opening balances, the stored invoices, the delivered jobsheets and the operating expenses) from which every balance and report is read.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

/// <summary>One side of an entry. Reference is "Kind:id": Opening:{accountId}, Invoice:{invoiceId} (sale, its payments and later collections,
/// kept on the invoice as "collections"), Jobsheet:{jobsheetId} (a delivered repair and its payments), Expense:{expenseId}, Transfer:{id}, Journal:{id}, Operation:{id} (money desk),
/// SupplierPayment:{id} (the request, with its supplierId, stored at api/financial-accounts/supplier-payments).</summary>
public sealed record LedgerPosting(int AccountId, decimal Debit, decimal Credit, DateTime Date, int OutletId, string Reference, string Narration);

/// <summary>An account as the seed and POST api/financial-accounts hold it, with its opening balance (in its own nature) and date.</summary>
public sealed class LedgerAccount : FinancialAccountDto
{
    public decimal OpeningBalance { get; set; }
    public DateTime OpeningDate { get; set; }
    public int? ClientTenantId { get; set; }
}

public static class Ledger
{
    public const string AccountsPath = "api/financial-accounts";
    public const string PostingsPath = "api/financial-accounts/postings";
    public const string MappingsPath = "api/financial-accounts/payment-mappings";
    private static readonly JsonSerializerOptions Web = JsonSerializerOptions.Web;

    /// <summary>Every posting: the stored ones plus those derived from the opening balances, stored invoices, delivered jobsheets and operating expenses.</summary>
    public static List<LedgerPosting> All(DocumentStore documents) => All(documents, path => path);

    /// <summary>As <see cref="All(DocumentStore)"/>, reading each document at <paramref name="at"/>(path) (the business's copy).</summary>
    public static List<LedgerPosting> All(DocumentStore documents, Func<string, string> at)
    {
        var accounts = Accounts(documents, at);
        var postings = documents.Read<List<LedgerPosting>>(at(PostingsPath)) ?? [];
        postings.AddRange(accounts.Where(a => a.OpeningBalance != 0).Select(a =>
            Side(a.Id, DebitNature(a.AccountType) ? a.OpeningBalance : -a.OpeningBalance, a.OpeningDate, a.OutletId ?? 0, $"Opening:{a.Id}", "Opening balance")));
        var mappings = documents.Read<List<PaymentAccountMappingDto>>(at(MappingsPath)) ?? [];
        foreach (var invoice in Array(documents, at("api/invoices")))
        {
            postings.AddRange(FromInvoice(invoice, accounts, mappings));
        }

        foreach (var expense in Array(documents, at("api/operating-expenses")))
        {
            var outlet = Int(expense["outletId"]) ?? (expense["outletIds"] as JsonArray)?.Select(Int).FirstOrDefault() ?? 0;
            var paidFrom = Int(expense["paymentAccountId"]) is { } id and > 0 ? id : AccountFor(Text(expense["paymentMethod"]), outlet, accounts, mappings);
            var date = Api.Date(expense["expenseDate"]);
            var total = Api.Number(expense["totalAmount"]);
            var narration = $"Expense: {Text(expense["description"])}";
            postings.Add(Side(ByCode(accounts, "OPERATING_EXPENSE", outlet), total, date, outlet, $"Expense:{Int(expense["id"])}", narration));
            postings.Add(Side(paidFrom, -total, date, outlet, $"Expense:{Int(expense["id"])}", narration));
        }

        foreach (var job in Array(documents, at("api/jobsheets")))
        {
            if (documents.Read<JobsheetWorkflowDto>(at($"api/jobsheets/{Int(job["id"])}/workflow")) is { Delivery: not null } flow)
            {
                postings.AddRange(FromJobsheet(flow, documents.Read<JsonArray>(at($"api/jobsheets/{flow.Jobsheet.Id}/collections")), accounts, mappings));
            }
        }

        return postings;
    }

    /// <summary>Stores the postings after checking they balance (debits equal credits).</summary>
    public static void Post(DocumentStore documents, IEnumerable<LedgerPosting> postings) => Post(documents, postings, path => path);

    public static void Post(DocumentStore documents, IEnumerable<LedgerPosting> postings, Func<string, string> at)
    {
        var list = postings.ToList();
        if (list.Sum(p => p.Debit) != list.Sum(p => p.Credit) || list.Any(p => p.Debit < 0 || p.Credit < 0))
        {
            throw new InvalidOperationException("A posting's debits must equal its credits.");
        }

        var stored = documents.Read<List<LedgerPosting>>(at(PostingsPath)) ?? [];
        stored.AddRange(list);
        documents.Put(at(PostingsPath), JsonSerializer.SerializeToNode(stored, Web));
    }

    /// <summary>The accounts, seeded and added (their Balance is left for the reader to work out from the postings).</summary>
    public static List<LedgerAccount> Accounts(DocumentStore documents, Func<string, string> at) =>
        documents.Read<AccountsDocument>(at(AccountsPath))?.Accounts ?? [];

    /// <summary>Assets and expenses grow with debits; liabilities, equity and income with credits.</summary>
    public static bool DebitNature(string? accountType) => accountType is "Asset" or "Expense";

    /// <summary>A posting of <paramref name="amount"/> to the debit when positive, to the credit when negative.</summary>
    public static LedgerPosting Side(int accountId, decimal amount, DateTime date, int outletId, string reference, string narration) =>
        new(accountId, Math.Max(amount, 0), Math.Max(-amount, 0), date, outletId, reference, narration);

    /// <summary>The account with <paramref name="code"/>, the outlet's own first.</summary>
    public static int ByCode(List<LedgerAccount> accounts, string code, int outletId) =>
        accounts.Where(a => a.Code.Equals(code, StringComparison.OrdinalIgnoreCase)).OrderBy(a => a.OutletId == outletId ? 0 : 1).FirstOrDefault()?.Id ?? 0;

    /// <summary>The account a payment method settles into: the outlet's payment mapping, else cash for Cash, receivables for Credit, bank otherwise.</summary>
    public static int AccountFor(string method, int outletId, List<LedgerAccount> accounts, List<PaymentAccountMappingDto> mappings) =>
        mappings.Where(m => m.PaymentMethod.Equals(method, StringComparison.OrdinalIgnoreCase) && (m.OutletId ?? outletId) == outletId)
            .Select(m => m.FinancialAccountId).FirstOrDefault() is > 0 and var mapped
            ? mapped
            : ByCode(accounts, method.Equals("Cash", StringComparison.OrdinalIgnoreCase) ? "CASH" : method.Equals("Credit", StringComparison.OrdinalIgnoreCase) ? "ACCOUNTS_RECEIVABLE" : "BANK", outletId);

    /// <summary>A sale: receivable against sales (and GST payable), then each payment and later collection from receivable to its account. A return the other way.</summary>
    private static IEnumerable<LedgerPosting> FromInvoice(JsonObject invoice, List<LedgerAccount> accounts, List<PaymentAccountMappingDto> mappings)
    {
        var outlet = Int(invoice["outletId"]) ?? 0;
        var date = invoice["invoiceDate"] is null ? Api.Date(invoice["createdAt"]) : Api.Date(invoice["invoiceDate"]);
        var sign = invoice["isSalesReturn"]?.GetValueKind() == JsonValueKind.True ? -1 : 1;
        var (total, tax) = (Api.Number(invoice["grandTotal"]), Api.Number(invoice["tax"]));
        var reference = $"Invoice:{Int(invoice["id"])}";
        var narration = $"{(sign > 0 ? "Sale" : "Sales return")} {Text(invoice["invoiceNumber"])}";
        var receivable = ByCode(accounts, "ACCOUNTS_RECEIVABLE", outlet);
        var sales = ByCode(accounts, "SALES", outlet);
        yield return Side(receivable, sign * total, date, outlet, reference, narration);
        yield return Side(sales, -sign * (total - tax), date, outlet, reference, narration);
        yield return Side(ByCode(accounts, "OUTPUT_TAX", outlet) is > 0 and var gst ? gst : sales, -sign * tax, date, outlet, reference, narration);

        int Into(JsonNode? method) => AccountFor(MethodName(method), outlet, accounts, mappings);
        var payments = (invoice["payments"] as JsonArray)?.OfType<JsonObject>().Select(p => (Account: Into(p["method"]), Amount: sign * Api.Number(p["amount"]), At: date)).ToList() ?? [];
        if (payments.Count == 0)
        {
            payments.Add(sign > 0 ? (Into(invoice["paymentMethod"]), Api.Number(invoice["amountPaid"]), date) : (Into(invoice["refundMethod"]), -Api.Number(invoice["refundAmount"]), date));
        }

        // A collection names its method, or the account it was received into (an invoice allocation).
        payments.AddRange((invoice["collections"] as JsonArray)?.OfType<JsonObject>().Select(p => (Int(p["accountId"]) ?? Into(p["method"]), sign * Api.Number(p["amount"]), Api.Date(p["paidAt"]))) ?? []);
        foreach (var posting in Settle(payments, receivable, outlet, reference, $"Payment {Text(invoice["invoiceNumber"])}"))
        {
            yield return posting;
        }
    }

    /// <summary>A delivered repair: receivable against repair revenue (less its bargain; none when cancelled), then the advance, the gateway payments,
    /// the payment at delivery (less what was handed back) and each later collection (kept at api/jobsheets/{id}/collections) from receivable to its account.</summary>
    private static IEnumerable<LedgerPosting> FromJobsheet(JobsheetWorkflowDto flow, JsonArray? collections, List<LedgerAccount> accounts, List<PaymentAccountMappingDto> mappings)
    {
        var (job, delivery) = (flow.Jobsheet, flow.Delivery!);
        var reference = $"Jobsheet:{job.Id}";
        var narration = $"Repair {job.JobsheetNumber}";
        var receivable = ByCode(accounts, "ACCOUNTS_RECEIVABLE", job.OutletId);
        var revenue = job.Status == "Cancelled" ? 0 : flow.PartsTotal - delivery.BargainAmount;
        yield return Side(receivable, revenue, delivery.DeliveredAt, job.OutletId, reference, narration);
        yield return Side(ByCode(accounts, "REPAIR_REVENUE", job.OutletId), -revenue, delivery.DeliveredAt, job.OutletId, reference, narration);
        int Into(string method) => AccountFor(method, job.OutletId, accounts, mappings);
        List<(int Account, decimal Amount, DateTime At)> payments =
        [
            (Into(job.AdvancePaymentMethod), job.AdvanceAmount, job.ReceivedAt), (Into("UPI"), flow.VerifiedGatewayPayments, delivery.DeliveredAt),
            (Into("Cash"), delivery.CashAmount - delivery.ReturnAmount, delivery.DeliveredAt), (Into("Online"), delivery.OnlineAmount, delivery.DeliveredAt),
            .. collections?.OfType<JsonObject>().Select(p => (Into(MethodName(p["method"])), Api.Number(p["amount"]), Api.Date(p["paidAt"]))) ?? []
        ];
        foreach (var posting in Settle(payments, receivable, job.OutletId, reference, $"Payment {job.JobsheetNumber}"))
        {
            yield return posting;
        }
    }

    /// <summary>Each payment (negative: a refund) moves from receivable to its account; one received on account stays there.</summary>
    private static IEnumerable<LedgerPosting> Settle(List<(int Account, decimal Amount, DateTime At)> payments, int receivable, int outlet, string reference, string narration)
    {
        foreach (var (account, amount, at) in payments.Where(p => p.Amount != 0 && p.Account != receivable))
        {
            yield return Side(account, amount, at, outlet, reference, narration);
            yield return Side(receivable, -amount, at, outlet, reference, narration);
        }
    }

    private sealed class AccountsDocument
    {
        public List<LedgerAccount> Accounts { get; set; } = [];
    }

    private static IEnumerable<JsonObject> Array(DocumentStore documents, string path) =>
        documents.TryGet(path, out var node) && node is JsonArray list ? list.OfType<JsonObject>() : [];

    /// <summary>A payment method stored as its name or its number.</summary>
    public static string MethodName(JsonNode? method) =>
        Int(method) is { } number ? ((PaymentMethod)number).ToString() : Text(method) is { Length: > 0 } name ? name : "Cash";

    private static string Text(JsonNode? node) => Api.IdText(node) ?? string.Empty;

    private static int? Int(JsonNode? node) => int.TryParse(Api.IdText(node), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;
}
