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
    }

    /// <summary>What a report reads: the business's invoices, products, customers and outlets, the jobsheets and the expenses.</summary>
    private sealed class Books(HttpRequest request, AuthSessions auth, DocumentStore documents)
    {
        public DocumentStore Documents { get; } = documents;
        public List<JsonObject> Invoices { get; } = List(documents, TenantRoutes.Resolve(request, auth, documents, "api/invoices"));
        public List<JsonObject> Products { get; } = List(documents, TenantRoutes.Resolve(request, auth, documents, "api/products"));
        public List<JsonObject> Categories { get; } = List(documents, TenantRoutes.Resolve(request, auth, documents, "api/categories"));
        public List<JsonObject> Customers { get; } = List(documents, TenantRoutes.Resolve(request, auth, documents, "api/customers"));
        public List<OutletDto> Outlets { get; } = documents.Read<List<OutletDto>>(TenantRoutes.Resolve(request, auth, documents, "api/owner-admin/outlets")) ?? [];

        public string Outlet(JsonNode? id) => Outlets.FirstOrDefault(x => Api.IdMatches(id, x.Id.ToString(CultureInfo.InvariantCulture)))?.Name ?? string.Empty;

        public JsonObject? Find(List<JsonObject> list, JsonNode? id) => list.FirstOrDefault(x => Api.IdMatches(x["id"], Api.IdText(id)));

        /// <summary>The sale lines of the invoices dated in the period at the outlet asked.</summary>
        public IEnumerable<JsonObject> InvoicesIn(DateTime from, DateTime to, int? outletId) =>
            Invoices.Where(x => Date(x["invoiceDate"]).Date >= from && Date(x["invoiceDate"]).Date <= to && AtOutlet(x["outletId"], outletId));

        /// <summary>Every stored jobsheet's workflow (items, delivery and collections).</summary>
        public IEnumerable<JobsheetWorkflowDto> Jobsheets(int? outletId) =>
            List(Documents, "api/jobsheets").Select(x => Documents.Read<JobsheetWorkflowDto>($"api/jobsheets/{Api.IdText(x["id"])}/workflow"))
                .OfType<JobsheetWorkflowDto>().Where(x => outletId is not > 0 || x.Jobsheet.OutletId == outletId);

        public decimal PurchasePrice(JsonNode? productId, JsonNode? variantId)
        {
            var product = Find(Products, productId);
            var variant = (product?["variants"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(x => Api.IdMatches(x["id"], Api.IdText(variantId)));
            return Number(variant?["purchasePrice"] ?? product?["purchasePrice"]);
        }
    }

    private static ProfitLossReportDto ProfitLoss(Books books, string period, DateTime from, DateTime to, int? outletId)
    {
        var invoices = books.InvoicesIn(from, to, outletId).ToList();
        var lines = invoices.SelectMany(invoice => (invoice["items"] as JsonArray ?? []).OfType<JsonObject>().Select(item =>
        {
            var sign = invoice["isSalesReturn"]?.GetValue<bool>() == true ? -1 : 1;
            var quantity = Number(item["quantity"]);
            var product = books.Find(books.Products, item["productId"]);
            var category = Api.IdText(product?["categoryName"]) ?? Api.IdText(books.Find(books.Categories, product?["categoryId"])?["name"]) ?? "Uncategorised";
            return (Item: item, Sign: sign, Quantity: quantity, Gross: quantity * Number(item["unitPrice"]), Discount: Number(item["discount"]),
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
            Discounts = lines.Where(x => x.Sign > 0).Sum(x => x.Discount) + sales.Sum(x => Number(x["discount"]) + Number(x["bargainDiscount"])),
            RepairRevenue = repairs.Sum(x => x.PartsTotal),
            TaxCollected = sales.Sum(x => Number(x["tax"])) - returns.Sum(x => Number(x["tax"])),
            CostOfGoodsSold = lines.Sum(x => x.Sign * x.Cost),
            OperatingExpenses = expenses.Sum(x => x.Amount),
            OperatingExpenseTax = expenses.Sum(x => x.TaxAmount),
            RefundedAmount = returns.Sum(x => Number(x["refundAmount"])),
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

    private static decimal Number(JsonNode? node) =>
        decimal.TryParse(Api.IdText(node), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0m;

    private static DateTime Date(JsonNode? node) =>
        DateTime.TryParse(Api.IdText(node), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : DateTime.MinValue;
}
