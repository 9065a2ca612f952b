// Stand-in for the POS cloud API and outlet hub, not the real server: the finance rules (new accounts, balanced journals, money-desk history
// and reversal, planning controls, audit snapshots, operating expenses, shared expense corrections, invoice collections against receivables).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Cryptography;
using System.Text;
using POS.Shared.Constants;
using POS.Shared.Dtos;
using POS.Shared.Entities;

namespace PosApi;

public static class FinanceRoutes
{
    private const string Accounts = "api/financial-accounts";
    private const string Expenses = "api/operating-expenses";
    private static readonly JsonSerializerOptions Web = JsonSerializerOptions.Web;
    private static readonly string[] ControlLists = ["recurring-expenses", "budgets", "receivable-allocations", "accountant-integrations", "approval-thresholds"];

    public static void MapFinanceRoutes(this WebApplication app)
    {
        // A new account joins the accounts of the summary that GET api/financial-accounts returns.
        app.MapPost(Accounts, async (HttpRequest http, DocumentStore documents) =>
        {
            var (valid, body) = await Api.ReadBodyAsync(http);
            if (!valid || body is not JsonObject account)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The body is not a JSON object.");
            }

            documents.TryGet(Accounts, out var stored);
            var summary = stored as JsonObject ?? [];
            var accounts = summary["accounts"] as JsonArray ?? [];
            account["id"] = accounts.OfType<JsonObject>().Select(x => x["id"]?.GetValue<int>() ?? 0).DefaultIfEmpty(0).Max() + 1;
            accounts.Add(account.DeepClone());
            summary["accounts"] = accounts.DeepClone();
            documents.Put(Accounts, summary);
            return Api.Json(account);
        });

        // A manual journal posts only when its debits equal its credits.
        app.MapPost($"{Accounts}/journals", (ManualJournalRequestDto request, DocumentStore documents) =>
        {
            var debit = request.Lines.Sum(line => line.DebitAmount);
            var credit = request.Lines.Sum(line => line.CreditAmount);
            if (debit <= 0 || debit != credit || request.Lines.Any(line => line.FinancialAccountId <= 0 && line.DebitAmount + line.CreditAmount > 0))
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Unbalanced journal",
                    $"Debits ({debit:0.00}) must equal credits ({credit:0.00}) and every amount needs an account.");
            }

            return Api.Json(documents.Post($"{Accounts}/journals", Node(request)));
        });

        // Money desk: a posted operation joins the history page; a reversal needs a reason and a posted entry.
        app.MapPost($"{Accounts}/operations", (FinancialOperationCreateDto request, DocumentStore documents) =>
        {
            if (request.GrossAmount <= 0 || request.PaymentAccountId <= 0)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Invalid operation", "An amount and a payment account are required.");
            }

            var page = documents.Read<FinancialOperationPageDto>($"{Accounts}/operations") ?? new();
            var outlets = documents.Read<List<OutletDto>>("api/owner-admin/outlets") ?? [];
            page.Items.Insert(0, new FinancialOperationDto
            {
                Id = page.Items.Select(item => item.Id).DefaultIfEmpty(0).Max() + 1,
                OperationType = request.OperationType,
                Category = request.Category,
                Status = "Posted",
                OccurredAt = request.OccurredAt,
                OutletName = outlets.FirstOrDefault(outlet => outlet.Id == request.OutletId)?.Name ?? string.Empty,
                PartyName = request.PartyName,
                ReferenceNumber = request.ReferenceNumber,
                NetAmount = request.GrossAmount - request.DeductionAmount - request.TdsAmount - request.ProfessionalTaxAmount - request.EmployeeContributionAmount
            });
            page.TotalCount = page.Items.Count;
            documents.Put($"{Accounts}/operations", Node(page));
            return Results.Json(true);
        });

        app.MapPost($"{Accounts}/operations/{{id:long}}/reverse", async (long id, HttpRequest http, DocumentStore documents) =>
        {
            var (_, body) = await Api.ReadBodyAsync(http);
            var reason = body is JsonValue value && value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : null;
            if (string.IsNullOrWhiteSpace(reason))
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Reason required", "Give a reason for the reversal.");
            }

            var page = documents.Read<FinancialOperationPageDto>($"{Accounts}/operations") ?? new();
            var operation = page.Items.FirstOrDefault(item => item.Id == id);
            if (operation is null)
            {
                return Api.NotFound($"Operation {id} does not exist.");
            }

            if (operation.Status != "Posted")
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Not reversible", "Only a posted entry can be reversed.");
            }

            operation.Status = "Reversed";
            documents.Put($"{Accounts}/operations", Node(page));
            return Results.Json(true);
        });

        // Audit snapshot: the period's reports as JSON with its SHA-256; the governance count follows.
        app.MapPost($"{Accounts}/audit-package", (DateTime? fromDate, DateTime? toDate, DocumentStore documents) =>
        {
            documents.TryGet($"{Accounts}/reports", out var reports);
            var content = new JsonObject { ["fromDate"] = fromDate, ["toDate"] = toDate, ["reports"] = reports }.ToJsonString();
            var governance = documents.Read<FinancialGovernanceDto>($"{Accounts}/governance") ?? new();
            governance.AuditSnapshotCount++;
            governance.LastAuditSnapshotAt = DateTime.UtcNow;
            documents.Put($"{Accounts}/governance", Node(governance));
            return Results.Json(new FinancialAuditPackageDto
            {
                FileName = $"audit-snapshot-{fromDate:yyyyMMdd}-{toDate:yyyyMMdd}.json",
                Content = content,
                Sha256 = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(content)))
            }, Web);
        });

        // Planning: each saved control joins (or replaces by id) its list in the controls workspace.
        foreach (var list in ControlLists)
        {
            app.MapPost($"{Accounts}/{list}", async (HttpRequest http, DocumentStore documents) =>
            {
                var (valid, body) = await Api.ReadBodyAsync(http);
                if (!valid || body is not JsonObject item)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The body is not a JSON object.");
                }

                documents.TryGet($"{Accounts}/controls", out var stored);
                var controls = stored as JsonObject ?? [];
                var key = JsonNamingPolicy.CamelCase.ConvertName(string.Concat(list.Split('-').Select(part => char.ToUpperInvariant(part[0]) + part[1..])));
                var items = controls[key] as JsonArray ?? [];
                var id = Api.IdText(item["id"]);
                var existing = items.OfType<JsonObject>().FirstOrDefault(element => id is not (null or "0") && Api.IdMatches(element["id"], id));
                if (existing is null)
                {
                    item["id"] = items.OfType<JsonObject>().Select(element => (long?)element["id"]?.GetValue<long>() ?? 0).DefaultIfEmpty(0).Max() + 1;
                    items.Add(item);
                }
                else
                {
                    items[items.IndexOf(existing)] = item;
                }

                controls[key] = items.DeepClone();
                documents.Put($"{Accounts}/controls", controls);
                return Results.Json(true);
            });
        }

        // Operating expenses: outlet names kept by the server; account-managed and shared expenses are not edited here.
        app.MapPost(Expenses, (OperatingExpenseUpsertDto request, DocumentStore documents) =>
            Api.Json(documents.Post(Expenses, Node(ToExpense(request, documents)))));

        app.MapPut($"{Expenses}/{{id:int}}", (int id, OperatingExpenseUpsertDto request, DocumentStore documents) =>
            Locked(documents, id) ?? Api.Json(documents.Put($"{Expenses}/{id}", Node(ToExpense(request, documents, id)))));

        app.MapDelete($"{Expenses}/{{id:int}}", (int id, DocumentStore documents) =>
            Locked(documents, id) ?? (documents.Delete($"{Expenses}/{id}") ? Results.NoContent() : Api.NotFound($"Expense {id} does not exist.")));

        // Shared expense correction: a reason is required; each original outlet gets an equal part, the remainder on the last.
        app.MapPost("api/shared-expenses/corrections", (SharedExpenseCorrectionRequest request, DocumentStore documents) =>
        {
            if (string.IsNullOrWhiteSpace(request.Reason))
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Reason required", "Give a reason for the correction.");
            }

            documents.TryGet("api/shared-expenses", out var stored);
            var list = stored as JsonArray ?? [];
            var element = list.OfType<JsonObject>().FirstOrDefault(x => Api.IdMatches(x["syncId"], request.ExpenseId.ToString()));
            if (element is null)
            {
                return Api.NotFound("The shared expense does not exist.");
            }

            var before = element.Deserialize<OperatingExpense>(Web)!;
            if (before.UpdatedAt != request.ExpectedUpdatedAt)
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Changed", "The expense changed since it was opened. Refresh and try again.");
            }

            var outletIds = element["outletIds"]?.Deserialize<List<int>>(Web) ?? [];
            var after = new OperatingExpense
            {
                Id = before.Id, SyncId = before.SyncId, UpdatedAt = DateTime.UtcNow,
                ExpenseDate = request.CancelExpense ? before.ExpenseDate : request.ExpenseDate,
                Description = request.CancelExpense ? before.Description : request.Description,
                Amount = request.CancelExpense ? 0 : request.Amount,
                TaxAmount = request.CancelExpense ? 0 : request.TaxAmount
            };
            var correction = new SharedExpenseCorrection
            {
                OperationId = request.OperationId, Before = before, After = after, Reason = request.Reason.Trim(), RequestedBy = "owner",
                Parts = outletIds.Select((outletId, index) => new SharedExpensePart(outletId,
                    Share(before.Amount, outletIds.Count, index), Share(before.TaxAmount, outletIds.Count, index),
                    Share(after.Amount, outletIds.Count, index), Share(after.TaxAmount, outletIds.Count, index), null, [])).ToList()
            };
            if (request.CancelExpense)
            {
                list.Remove(element);
            }
            else
            {
                var updated = Node(after)!.AsObject();
                updated["outletIds"] = element["outletIds"]?.DeepClone();
                list[list.IndexOf(element)] = updated;
            }

            documents.Put("api/shared-expenses", list.DeepClone());
            documents.TryGet("api/shared-expenses/corrections", out var history);
            var views = history as JsonArray ?? [];
            views.Insert(0, Node(new SharedExpenseCorrectionView(correction, [], "Pending", null)));
            documents.Put("api/shared-expenses/corrections", views.DeepClone());
            return Results.Json(true);
        });

        // Collecting an invoice settles its receivable: never more than the balance due.
        app.MapPost("api/invoices/{invoiceId:int}/payments", (int invoiceId, CollectInvoicePaymentDto payment, DocumentStore documents) =>
        {
            var reports = documents.Read<FinancialReportDto>($"{Accounts}/reports") ?? new();
            var invoice = reports.OutstandingInvoices.FirstOrDefault(x => x.InvoiceId == invoiceId);
            if (invoice is null)
            {
                return Api.NotFound($"Invoice {invoiceId} has no balance due.");
            }

            if (payment.Amount <= 0 || payment.Amount > invoice.BalanceDue)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Invalid amount", $"Collect between 0.01 and {invoice.BalanceDue:0.00}.");
            }

            invoice.PaidAmount += payment.Amount;
            invoice.BalanceDue -= payment.Amount;
            if (reports.Receivables.FirstOrDefault(x => x.PartyId == invoice.PartyId) is { } party)
            {
                party.Total -= payment.Amount;
                if (party.Total <= 0) reports.Receivables.Remove(party);
            }

            if (invoice.BalanceDue <= 0) reports.OutstandingInvoices.Remove(invoice);
            documents.Put($"{Accounts}/reports", Node(reports));
            return Results.Json(new InvoiceDetailDto { Id = invoiceId, InvoiceNumber = invoice.InvoiceNumber }, Web);
        });
    }

    private static decimal Share(decimal total, int parts, int index)
    {
        var each = Math.Round(total / Math.Max(parts, 1), 2, MidpointRounding.ToZero);
        return index == parts - 1 ? total - each * (parts - 1) : each;
    }

    private static IResult? Locked(DocumentStore documents, int id) =>
        documents.Read<OperatingExpenseDto>($"{Expenses}/{id}") is { } stored && (stored.IsAccountManaged || stored.IsShared)
            ? Api.Problem(StatusCodes.Status409Conflict, "Managed expense", "This expense is managed by Accounts or shared across outlets; correct it there.")
            : null;

    private static OperatingExpenseDto ToExpense(OperatingExpenseUpsertDto request, DocumentStore documents, int id = 0)
    {
        var outlets = documents.Read<List<OutletDto>>("api/owner-admin/outlets") ?? [];
        return new OperatingExpenseDto
        {
            Id = id, OutletId = request.OutletId, OutletIds = request.OutletIds,
            OutletName = string.Join(", ", outlets.Where(o => request.OutletIds.Contains(o.Id)).Select(o => o.Name)),
            ExpenseDate = request.ExpenseDate, Category = ExpensePurposeCatalog.FindByCode(request.Category)?.ReportCategory ?? request.Category, Description = request.Description, VendorName = request.VendorName,
            PaymentMethod = request.PaymentMethod, Amount = request.Amount, TaxAmount = request.TaxAmount, TotalAmount = request.Amount + request.TaxAmount,
            ReferenceNumber = request.ReferenceNumber, Notes = request.Notes, IsRecurring = request.IsRecurring
        };
    }

    private static JsonNode? Node<T>(T value) => JsonSerializer.SerializeToNode(value, Web);
}
