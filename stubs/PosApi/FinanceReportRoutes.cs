// Stand-in for the POS cloud API, not the real server: the finance reports (the accounts' reports tab, the profit and loss report,
// the operating expenses list and summary), worked out at read time from the invoices, jobsheets, purchases, expenses and the ledger.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace PosApi;

public static class FinanceReportRoutes
{
    private const string Expenses = "api/operating-expenses";
    private static readonly JsonSerializerOptions Web = JsonSerializerOptions.Web;

    public static void MapFinanceReportRoutes(this WebApplication app)
    {
        app.MapGet(Expenses, (DateTime? fromDate, DateTime? toDate, int? outletId, string? category, string? search, int? take, DocumentStore documents) =>
            Results.Json(FilterExpenses(documents, fromDate, toDate, outletId, category, search).Take(take > 0 ? take.Value : int.MaxValue).ToList(), Web));

        app.MapGet($"{Expenses}/summary", (DateTime? fromDate, DateTime? toDate, int? outletId, string? category, string? search, DocumentStore documents) =>
        {
            var expenses = FilterExpenses(documents, fromDate, toDate, outletId, category, search);
            return Results.Json(new OperatingExpenseSummaryDto
            {
                Amount = expenses.Sum(x => x.Amount), TaxAmount = expenses.Sum(x => x.TaxAmount), TotalAmount = expenses.Sum(x => x.TotalAmount),
                Count = expenses.Count, Categories = ByCategory<OperatingExpenseCategorySummaryDto>(expenses)
            }, Web);
        });

        app.MapGet("api/invoices/reports/profit-loss", (string? period, DateTime? fromDate, DateTime? toDate, int? outletId, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
            var name = new[] { "Today", "Quarter", "Year", "Custom" }.FirstOrDefault(x => x.Equals(period, StringComparison.OrdinalIgnoreCase)) ?? "Month";
            var from = fromDate?.Date ?? name switch
            {
                "Today" => today,
                "Quarter" => new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1),
                "Year" => new DateTime(today.Year, 1, 1),
                _ => new DateTime(today.Year, today.Month, 1)
            };
            var to = toDate?.Date ?? today;
            return Results.Json(ProfitLoss(new Books(request, auth, documents), name, from, to, outletId), Web);
        });

        app.MapGet($"{Ledger.AccountsPath}/reports", (DateTime? fromDate, DateTime? toDate, int? outletId, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
            Results.Json(Reports(new Books(request, auth, documents), fromDate?.Date ?? DateTime.MinValue, toDate?.Date ?? DateTime.Today, outletId), Web));
    }

    /// <summary>What a report reads: the business's invoices, products, customers and outlets, the jobsheets and the expenses.</summary>
    private sealed class Books(HttpRequest request, AuthSessions auth, DocumentStore documents)
    {
        public DocumentStore Documents { get; } = documents;
        public Func<string, string> At { get; } = path => TenantRoutes.Resolve(request, auth, documents, path);
        public List<JsonObject> Invoices => List(Documents, At("api/invoices"));
        public List<JsonObject> Products { get; } = List(documents, TenantRoutes.Resolve(request, auth, documents, "api/products"));
        public List<JsonObject> Categories => List(Documents, At("api/categories"));
        public List<JsonObject> Customers => List(Documents, At("api/customers"));
        public List<OutletDto> Outlets => Documents.Read<List<OutletDto>>(At("api/owner-admin/outlets")) ?? [];

        public JsonObject? Find(List<JsonObject> list, JsonNode? id) => list.FirstOrDefault(x => Api.IdMatches(x["id"], Api.IdText(id)));

        /// <summary>The invoices (sales and returns) dated in the period at the outlet asked.</summary>
        public IEnumerable<JsonObject> InvoicesIn(DateTime from, DateTime to, int? outletId) =>
            Invoices.Where(x => InvoiceDate(x).Date >= from && InvoiceDate(x).Date <= to && AtOutlet(x["outletId"], outletId));

        /// <summary>Every stored jobsheet's workflow (items, delivery and collections).</summary>
        public IEnumerable<JobsheetWorkflowDto> Jobsheets(int? outletId) =>
            List(Documents, "api/jobsheets").Select(x => Documents.Read<JobsheetWorkflowDto>($"api/jobsheets/{Api.IdText(x["id"])}/workflow"))
                .OfType<JobsheetWorkflowDto>().Where(x => outletId is not > 0 || x.Jobsheet.OutletId == outletId);

        public decimal PurchasePrice(JsonNode? productId, JsonNode? variantId)
        {
            var product = Find(Products, productId);
            var variant = (product?["variants"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(x => Api.IdMatches(x["id"], Api.IdText(variantId)));
            return Api.Number(variant?["purchasePrice"] ?? product?["purchasePrice"]);
        }
    }

    private static ProfitLossReportDto ProfitLoss(Books books, string period, DateTime from, DateTime to, int? outletId)
    {
        var invoices = books.InvoicesIn(from, to, outletId).ToList();
        var lines = invoices.SelectMany(invoice => (invoice["items"] as JsonArray ?? []).OfType<JsonObject>().Select(item =>
        {
            var sign = invoice["isSalesReturn"]?.GetValue<bool>() == true ? -1 : 1;
            var quantity = Api.Number(item["quantity"]);
            var product = books.Find(books.Products, item["productId"]);
            var category = Api.IdText(product?["categoryName"]) ?? Api.IdText(books.Find(books.Categories, product?["categoryId"])?["name"]) ?? "Uncategorised";
            return (Item: item, Sign: sign, Quantity: quantity, Gross: quantity * Api.Number(item["unitPrice"]), Discount: Api.Number(item["discount"]),
                Cost: quantity * books.PurchasePrice(item["productId"], item["productVariantId"]), Category: category);
        })).ToList();
        var sales = invoices.Where(x => x["isSalesReturn"]?.GetValue<bool>() != true).ToList();
        var returns = invoices.Except(sales).ToList();
        var repairs = books.Jobsheets(outletId).Where(x => x.Delivery is { } d && d.DeliveredAt.Date >= from && d.DeliveredAt.Date <= to && x.Jobsheet.Status != "Cancelled").ToList();
        var expenses = FilterExpenses(books.Documents, from, to, outletId, null, null);

        var summary = new ProfitLossSummaryDto
        {
            GrossSales = lines.Where(x => x.Sign > 0).Sum(x => x.Gross),
            SalesReturns = lines.Where(x => x.Sign < 0).Sum(x => x.Gross - x.Discount),
            Discounts = lines.Where(x => x.Sign > 0).Sum(x => x.Discount) + sales.Sum(x => Api.Number(x["discount"]) + Api.Number(x["bargainDiscount"])),
            RepairRevenue = repairs.Sum(x => x.PartsTotal),
            TaxCollected = sales.Sum(x => Api.Number(x["tax"])) - returns.Sum(x => Api.Number(x["tax"])),
            CostOfGoodsSold = lines.Sum(x => x.Sign * x.Cost),
            OperatingExpenses = expenses.Sum(x => x.Amount),
            OperatingExpenseTax = expenses.Sum(x => x.TaxAmount),
            RefundedAmount = returns.Sum(x => Api.Number(x["refundAmount"])),
            InvoiceCount = sales.Count,
            ReturnCount = returns.Count
        };
        summary.NetRevenue = summary.GrossSales - summary.SalesReturns - summary.Discounts;
        summary.GrossProfit = summary.NetRevenue + summary.RepairRevenue - summary.CostOfGoodsSold;
        summary.NetProfit = summary.GrossProfit - summary.OperatingExpenses;
        summary.GrossMarginPercent = Percent(summary.GrossProfit, summary.NetRevenue + summary.RepairRevenue);
        summary.NetMarginPercent = Percent(summary.NetProfit, summary.NetRevenue + summary.RepairRevenue);

        return new ProfitLossReportDto
        {
            FromDate = from, ToDate = to, Period = period,
            RangeLabel = period == "Month" && from.Day == 1 ? from.ToString("MMMM yyyy", CultureInfo.InvariantCulture)
                : from == to ? from.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) : $"{from:dd MMM yyyy} – {to:dd MMM yyyy}",
            Summary = summary,
            Lines = lines.GroupBy(x => (Api.IdText(x.Item["productId"]), Api.IdText(x.Item["productVariantId"]))).Select(g =>
            {
                var revenue = g.Sum(x => x.Sign * (x.Gross - x.Discount));
                var cost = g.Sum(x => x.Sign * x.Cost);
                return new ProfitLossLineDto
                {
                    ProductName = Api.IdText(g.First().Item["productName"]) ?? string.Empty,
                    VariantName = Api.IdText(g.First().Item["variantName"]) is { Length: > 0 } variant ? variant : null,
                    HsnCode = Api.IdText(g.First().Item["hsnCode"]) ?? string.Empty,
                    SoldQuantity = (int)g.Where(x => x.Sign > 0).Sum(x => x.Quantity),
                    ReturnedQuantity = (int)g.Where(x => x.Sign < 0).Sum(x => x.Quantity),
                    NetRevenue = revenue, CostOfGoodsSold = cost, GrossProfit = revenue - cost, MarginPercent = Percent(revenue - cost, revenue)
                };
            }).OrderByDescending(x => x.NetRevenue).ToList(),
            Categories = lines.GroupBy(x => x.Category).Select(g =>
            {
                var revenue = g.Sum(x => x.Sign * (x.Gross - x.Discount));
                var cost = g.Sum(x => x.Sign * x.Cost);
                return new ProfitLossCategoryDto { CategoryName = g.Key, NetRevenue = revenue, CostOfGoodsSold = cost, GrossProfit = revenue - cost, MarginPercent = Percent(revenue - cost, revenue) };
            }).OrderByDescending(x => x.NetRevenue).ToList(),
            OperatingExpenses = ByCategory<ProfitLossExpenseCategoryDto>(expenses)
        };
    }

    /// <summary>
    /// The accounts' reports: the trial balance (the period's debits and credits, the balance at its end), profit and loss (the period's net of
    /// income and expense accounts), balance sheet (balances at the end, with the earnings to date), cash flow (cash and bank in the period);
    /// receivables from the ledger's balance of each invoice, outstanding and profitable repairs from the jobsheets, payables from the purchases.
    /// </summary>
    private static FinancialReportDto Reports(Books books, DateTime from, DateTime to, int? outletId)
    {
        var accounts = Ledger.Accounts(books.Documents, books.At);
        var postings = Ledger.All(books.Documents, books.At).Where(p => p.Date.Date <= to && (outletId is not > 0 || p.OutletId == outletId)).ToList();
        var rows = accounts.Select(a =>
        {
            var mine = postings.Where(p => p.AccountId == a.Id).ToList();
            var period = mine.Where(p => p.Date.Date >= from).ToList();
            var nature = Ledger.DebitNature(a.AccountType) ? 1 : -1;
            return new FinancialReportRowDto
            {
                AccountName = a.Name, AccountCode = a.Code, AccountType = a.AccountType, OutletName = a.OutletName,
                Debit = period.Sum(p => p.Debit), Credit = period.Sum(p => p.Credit), Balance = nature * mine.Sum(p => p.Debit - p.Credit)
            };
        }).Where(r => r.Debit != 0 || r.Credit != 0 || r.Balance != 0).ToList();
        FinancialReportRowDto Net(FinancialReportRowDto r, decimal balance) => new()
        {
            AccountName = r.AccountName, AccountCode = r.AccountCode, AccountType = r.AccountType, OutletName = r.OutletName, Debit = r.Debit, Credit = r.Credit, Balance = balance
        };
        var earnings = rows.Where(r => r.AccountType == "Income").Sum(r => r.Balance) - rows.Where(r => r.AccountType == "Expense").Sum(r => r.Balance);

        var report = new FinancialReportDto
        {
            TrialBalance = rows,
            ProfitAndLoss = rows.Where(r => r.AccountType is "Income" or "Expense")
                .Select(r => Net(r, (r.AccountType == "Expense" ? 1 : -1) * (r.Debit - r.Credit))).ToList(),
            BalanceSheet = [.. rows.Where(r => r.AccountType is "Asset" or "Liability" or "Equity"),
                new() { AccountName = "Current period earnings", AccountCode = "RETAINED_EARNINGS", AccountType = "Equity", Balance = earnings }],
            CashFlow = rows.Where(r => r.AccountCode is "CASH" or "BANK").Select(r => Net(r, r.Debit - r.Credit)).ToList()
        };
        Receivables(books, report, postings, accounts, to, outletId);
        Repairs(books, report, from, to, outletId);
        Payables(books, report, to, outletId);
        return report;
    }

    /// <summary>Each invoice's balance is its receivable in the ledger; a customer's balance is aged by the days past its due date (invoice date plus credit days).</summary>
    private static void Receivables(Books books, FinancialReportDto report, List<LedgerPosting> postings, List<LedgerAccount> accounts, DateTime to, int? outletId)
    {
        var receivable = accounts.Where(a => a.Code == "ACCOUNTS_RECEIVABLE").Select(a => a.Id).ToHashSet();
        var due = postings.Where(p => receivable.Contains(p.AccountId)).GroupBy(p => p.Reference).ToDictionary(g => g.Key, g => g.Sum(p => p.Debit - p.Credit));
        var outlets = books.Outlets;
        var customers = books.Customers;
        foreach (var invoice in books.InvoicesIn(DateTime.MinValue, to, outletId))
        {
            if (due.GetValueOrDefault($"Invoice:{Api.IdText(invoice["id"])}") is not (> 0.005m and var balance))
            {
                continue;
            }

            var customer = books.Find(customers, invoice["customerId"]);
            var total = Api.Number(invoice["grandTotal"]);
            var row = new OutstandingInvoiceDto
            {
                InvoiceId = (int)Api.Number(invoice["id"]), PartyId = (int)Api.Number(invoice["customerId"]), InvoiceNumber = Api.IdText(invoice["invoiceNumber"]) ?? string.Empty,
                CustomerName = Api.IdText(invoice["customerName"]) ?? string.Empty, PhoneNumber = Api.IdText(customer?["phoneNumber"]) ?? string.Empty,
                OutletName = outlets.FirstOrDefault(o => AtOutlet(invoice["outletId"], o.Id))?.Name ?? string.Empty,
                InvoiceDate = InvoiceDate(invoice), DueDate = InvoiceDate(invoice).Date.AddDays((double)Api.Number(customer?["creditDays"])),
                InvoiceTotal = total, PaidAmount = total - balance, BalanceDue = balance, CreditLimit = Api.Number(customer?["creditLimit"])
            };
            report.OutstandingInvoices.Add(row);
            Age(report.Receivables, row.PartyId, row.CustomerName, balance, row.DueDate, to);
        }
    }

    /// <summary>Delivered repairs: those left outstanding (less what was collected since) and each one's profit from its parts' purchase prices.</summary>
    private static void Repairs(Books books, FinancialReportDto report, DateTime from, DateTime to, int? outletId)
    {
        foreach (var flow in books.Jobsheets(outletId).Where(x => x.Delivery is { } d && d.DeliveredAt.Date <= to && x.Jobsheet.Status != "Cancelled"))
        {
            var (job, delivered) = (flow.Jobsheet, flow.Delivery!.DeliveredAt);
            if (flow.IsPaymentDue)
            {
                report.OutstandingJobsheets.Add(new OutstandingJobsheetDto
                {
                    JobsheetId = job.Id, JobsheetNumber = job.JobsheetNumber, CustomerName = job.CustomerName, PhoneNumber = job.Mobile, OutletName = job.OutletName,
                    DeliveredAt = delivered, DueDate = delivered, RepairTotal = flow.PartsTotal, PaidAmount = flow.PartsTotal - flow.OutstandingBalance, BalanceDue = flow.OutstandingBalance
                });
            }

            if (delivered.Date >= from)
            {
                var parts = flow.RepairItems.Sum(item => item.Quantity * Api.Number(books.Products.FirstOrDefault(p => Api.IdText(p["name"]) == item.ProductName)?["purchasePrice"]));
                report.JobsheetProfitability.Add(new JobsheetProfitabilityDto
                {
                    JobsheetId = job.Id, JobsheetNumber = job.JobsheetNumber, OutletName = job.OutletName, CustomerName = job.CustomerName,
                    Revenue = flow.PartsTotal, PartsCost = parts, GrossProfit = flow.PartsTotal - parts, MarginPercent = Percent(flow.PartsTotal - parts, flow.PartsTotal)
                });
            }
        }
    }

    /// <summary>A supplier owes what its purchases (GRNs) left unpaid less its later payments, which settle the oldest purchases first.</summary>
    private static void Payables(Books books, FinancialReportDto report, DateTime to, int? outletId)
    {
        var receipts = (books.Documents.Read<List<GrnDetailDto>>(books.At("api/grn")) ?? []).Where(g => g.GrnDate.Date <= to && (outletId is not > 0 || g.OutletId == outletId)).ToList();
        var payments = (books.Documents.Read<List<SupplierPaymentRequestDto>>(books.At($"{Ledger.AccountsPath}/supplier-payments")) ?? [])
            .Where(p => p.PaymentDate.Date <= to && (outletId is not > 0 || p.OutletId == outletId)).ToList();
        foreach (var supplier in List(books.Documents, books.At("api/grn/suppliers")))
        {
            var id = (int)Api.Number(supplier["id"]);
            var bought = receipts.Where(g => g.SupplierId == id).OrderBy(g => g.GrnDate).ToList();
            var paid = payments.Where(p => p.SupplierId == id).ToList();
            var account = new SupplierAccountDto
            {
                SupplierId = id, SupplierName = Api.IdText(supplier["name"]) ?? string.Empty, PhoneNumber = Api.IdText(supplier["phoneNumber"]) ?? string.Empty,
                Gstin = Api.IdText(supplier["gstin"]) ?? string.Empty, TotalPurchases = bought.Sum(g => g.GrandTotal), PaidAtReceipt = bought.Sum(g => g.AmountPaid),
                LaterPayments = paid.Sum(p => p.Amount),
                Activities = [.. bought.Select(g => new SupplierAccountActivityDto { ActivityType = "PURCHASE", DocumentNumber = g.GrnNumber, Amount = g.GrandTotal, OccurredAt = g.GrnDate }),
                    .. paid.Select(p => new SupplierAccountActivityDto { ActivityType = "PAYMENT", DocumentNumber = p.ReferenceNumber, Amount = p.Amount, OccurredAt = p.PaymentDate })]
            };
            account.Activities = account.Activities.OrderByDescending(x => x.OccurredAt).ToList();
            account.OutstandingBalance = account.TotalPurchases - account.PaidAtReceipt - account.LaterPayments;
            account.LastActivityAt = account.Activities.FirstOrDefault()?.OccurredAt;
            if (account.Activities.Count == 0)
            {
                continue;
            }

            report.SupplierAccounts.Add(account);
            var settled = account.LaterPayments;
            foreach (var grn in bought)
            {
                var open = grn.GrandTotal - grn.AmountPaid;
                var cleared = Math.Min(open, settled);
                settled -= cleared;
                Age(report.Payables, id, account.SupplierName, open - cleared, grn.DueDate, to);
            }
        }
    }

    /// <summary>Adds an open amount to a party's row: to its total, and to the bucket of its days past due (nothing when not yet due).</summary>
    private static void Age(List<PartyAgeingRowDto> rows, int partyId, string partyName, decimal amount, DateTime due, DateTime asOf)
    {
        if (amount <= 0)
        {
            return;
        }

        var row = rows.FirstOrDefault(r => r.PartyId == partyId);
        if (row is null)
        {
            rows.Add(row = new PartyAgeingRowDto { PartyId = partyId, PartyName = partyName });
        }

        var days = (asOf.Date - due.Date).Days;
        row.Total += amount;
        _ = days > 90 ? row.Over90Days += amount : days > 60 ? row.Days61To90 += amount : days > 30 ? row.Days31To60 += amount : days > 0 ? row.Days1To30 += amount : 0;
    }

    /// <summary>The stored expenses dated in the period, at the outlet, in the report category (or purpose) and matching the search; newest first.</summary>
    private static List<OperatingExpenseDto> FilterExpenses(DocumentStore documents, DateTime? from, DateTime? to, int? outletId, string? category, string? search)
    {
        var reportCategory = string.IsNullOrWhiteSpace(category) ? null : ExpensePurposeCatalog.FindByCode(category.Trim())?.ReportCategory ?? category.Trim();
        return (documents.Read<List<OperatingExpenseDto>>(Expenses) ?? [])
            .Where(x => (from is null || x.ExpenseDate.Date >= from.Value.Date) && (to is null || x.ExpenseDate.Date <= to.Value.Date)
                && (outletId is not > 0 || x.OutletId == outletId || x.OutletIds.Contains(outletId.Value))
                && (reportCategory is null || x.Category.Equals(reportCategory, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrWhiteSpace(search) || $"{x.Description} {x.VendorName} {x.ReferenceNumber} {x.Notes} {x.Category}".Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(x => x.ExpenseDate).ThenByDescending(x => x.Id).ToList();
    }

    /// <summary>Expense totals per report category, largest first (the summary's and the P&amp;L's rows share their names).</summary>
    private static List<T> ByCategory<T>(List<OperatingExpenseDto> expenses) =>
        JsonSerializer.SerializeToNode(expenses.GroupBy(x => x.Category).Select(g => new
        {
            Category = g.Key, Count = g.Count(), Amount = g.Sum(x => x.Amount), TaxAmount = g.Sum(x => x.TaxAmount), TotalAmount = g.Sum(x => x.TotalAmount)
        }).OrderByDescending(x => x.TotalAmount), Web).Deserialize<List<T>>(Web) ?? [];

    private static bool AtOutlet(JsonNode? id, int? outletId) => outletId is not > 0 || Api.IdMatches(id, outletId.Value.ToString(CultureInfo.InvariantCulture));

    private static decimal Percent(decimal part, decimal whole) => whole == 0 ? 0 : Math.Round(part * 100 / whole, 2);

    private static List<JsonObject> List(DocumentStore documents, string path) =>
        documents.TryGet(path, out var node) && node is JsonArray list ? list.OfType<JsonObject>().ToList() : [];

    private static DateTime InvoiceDate(JsonObject invoice) => Api.Date(invoice["invoiceDate"] ?? invoice["createdAt"]);
}
