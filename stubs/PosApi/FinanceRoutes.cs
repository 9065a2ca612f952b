// Stand-in for the POS cloud API and outlet hub, not the real server: the finance rules (accounts and their balances, cashbook, transfers, balanced
// journals, opening balances, supplier payments, money desk and reversal, payment routing, periods, reconciliations, governance, planning controls,
// audit snapshots, operating expenses, shared expense corrections, invoice collections, accounting readiness), every figure read from the Ledger.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Cryptography;
using System.Text;
using POS.Shared.Constants;
using POS.Shared.Dtos;
using POS.Shared.Entities;

namespace PosApi;

/// <summary>
/// Registers the finance HTTP routes on the web application and keeps all their state as JSON
/// documents in the DocumentStore. Balances, cashbook rows, summaries, budget actuals and
/// governance checks are not stored; they are worked out on every request from ledger postings that
/// Books.Read loads, resolving tenant paths and keeping only the asked outlet's postings and
/// accounts. Routes that move money write through Ledger.Post with a reference such as
/// "Transfer:id", "Operation:id" or "Opening:accountId", and reversals and opening-balance changes
/// later find earlier postings by that reference. New periods, operations, reconciliations and
/// control items get the highest stored id plus one. Books.Balances writes the Balance property
/// onto the account objects it holds before returning them.
/// </summary>
public static class FinanceRoutes
{
    private const string Accounts = "api/financial-accounts";
    private const string Expenses = "api/operating-expenses";
    private static readonly JsonSerializerOptions Web = JsonSerializerOptions.Web;
    private const string Periods = "api/financial-accounts/periods";
    private const string Reconciliations = "api/financial-accounts/reconciliations";
    private const string Operations = "api/financial-accounts/operations";
    private const string Closes = "api/financial-accounts/period-closes";
    private static readonly string[] ControlLists = ["recurring-expenses", "budgets", "accountant-integrations", "approval-thresholds"];

    public static void MapFinanceRoutes(this WebApplication app)
    {
        // A new account joins the accounts that GET api/financial-accounts returns, with its balance worked out from the ledger.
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
            account["isActive"] ??= true;
            accounts.Add(account.DeepClone());
            summary["accounts"] = accounts.DeepClone();
            documents.Put(Accounts, summary);
            return Api.Json(account);
        });

        // Balances as of toDate, the period's revenue and expenses between fromDate and toDate, for one outlet or all.
        app.MapGet(Accounts, (HttpRequest http, AuthSessions auth, DocumentStore documents, int? outletId, DateTime? fromDate, DateTime? toDate) =>
        {
            var books = Books.Read(http, auth, documents, outletId);
            var summary = Node(Summary(books, fromDate, toDate))!;
            summary["accounts"] = Node(books.Balances(toDate)); // as stored (with the business they were added for), balances worked out
            return Api.Json(summary);
        });

        app.MapGet($"{Accounts}/workspace", (HttpRequest http, AuthSessions auth, DocumentStore documents, int? outletId) => Results.Json(new AccountingWorkspaceDto
        {
            Summary = Summary(Books.Read(http, auth, documents, outletId), null, null),
            PaymentMappings = (documents.Read<List<PaymentAccountMappingDto>>(Ledger.MappingsPath) ?? []).Where(m => outletId is not > 0 || m.OutletId == outletId).ToList(),
            Periods = documents.Read<List<AccountingPeriodDto>>(Periods) ?? [],
            Reconciliations = documents.Read<List<BankReconciliationDto>>(Reconciliations) ?? []
        }, Web));

        // Cashbook: the money accounts' movements (or one account's), newest first, with running balances and each account's totals.
        app.MapGet($"{Accounts}/transactions", (HttpRequest http, AuthSessions auth, DocumentStore documents, int? outletId, int? financialAccountId,
            string? paymentMethod, DateTime? fromDate, DateTime? toDate, int? pageNumber, int? pageSize) =>
        {
            var books = Books.Read(http, auth, documents, outletId);
            var rows = books.Journal().Where(row => financialAccountId is > 0 ? row.FinancialAccountId == financialAccountId : IsMoneyAccount(books.Find(row.FinancialAccountId)))
                .Where(row => string.IsNullOrWhiteSpace(paymentMethod) || books.AccountFor(paymentMethod, row.OutletId ?? 0) == row.FinancialAccountId).ToList();
            var shown = rows.Where(row => InRange(row.OccurredAt, fromDate, toDate)).Reverse().ToList();
            var (page, size) = (Math.Max(pageNumber ?? 1, 1), Math.Max(pageSize ?? 25, 1));
            return Results.Json(new FinancialJournalPageDto
            {
                Items = shown.Skip((page - 1) * size).Take(size).ToList(),
                AccountSummaries = shown.GroupBy(row => row.FinancialAccountId).Select(g => new FinancialCashbookAccountSummaryDto
                {
                    FinancialAccountId = g.Key, AccountName = g.First().AccountName, OutletName = g.First().OutletName,
                    MoneyIn = g.Sum(row => row.MoneyInAmount), MoneyOut = g.Sum(row => row.MoneyOutAmount),
                    ClosingBalance = rows.Last(row => row.FinancialAccountId == g.Key && InRange(row.OccurredAt, null, toDate)).RunningBalance
                }).ToList(),
                TotalCount = shown.Count, PageNumber = page, PageSize = size
            }, Web);
        });

        // A transfer moves money between two accounts: both given, not the same, and an amount above zero.
        app.MapPost($"{Accounts}/transfers", (FinancialTransferRequestDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var books = Books.Read(http, auth, documents, null);
            if (books.Find(request.FromAccountId) is not { } from || books.Find(request.ToAccountId) is null)
            {
                return Refused("Choose the account to move money from and the account to move it to.");
            }

            if (request.FromAccountId == request.ToAccountId || request.Amount <= 0)
            {
                return Refused(request.Amount <= 0 ? "The amount to transfer must be more than zero." : "Money cannot be transferred to the same account.");
            }

            var id = Api.IdText(documents.Post($"{Accounts}/transfers", Node(request))?["id"]);
            var narration = string.IsNullOrWhiteSpace(request.Note) ? $"Transfer {request.ReferenceNumber}".Trim() : request.Note;
            Ledger.Post(documents, [
                Ledger.Side(request.ToAccountId, request.Amount, request.OccurredAt, from.OutletId ?? 0, $"Transfer:{id}", narration),
                Ledger.Side(request.FromAccountId, -request.Amount, request.OccurredAt, from.OutletId ?? 0, $"Transfer:{id}", narration)]);
            return Results.Json(true);
        });

        // A manual journal posts only when its debits equal its credits.
        app.MapPost($"{Accounts}/journals", (ManualJournalRequestDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var debit = request.Lines.Sum(line => line.DebitAmount);
            var credit = request.Lines.Sum(line => line.CreditAmount);
            if (debit <= 0 || debit != credit || request.Lines.Any(line => line.FinancialAccountId <= 0 && line.DebitAmount + line.CreditAmount > 0))
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Unbalanced journal",
                    $"Debits ({debit:0.00}) must equal credits ({credit:0.00}) and every amount needs an account.");
            }

            var books = Books.Read(http, auth, documents, null);
            var journal = documents.Post($"{Accounts}/journals", Node(request));
            Ledger.Post(documents, request.Lines.Where(line => line.DebitAmount + line.CreditAmount > 0).Select(line => new LedgerPosting(line.FinancialAccountId,
                line.DebitAmount, line.CreditAmount, request.OccurredAt, books.Find(line.FinancialAccountId)?.OutletId ?? 0,
                $"Journal:{Api.IdText(journal?["id"])}", string.IsNullOrWhiteSpace(line.Memo) ? request.Description : line.Memo)));
            return Api.Json(journal);
        });

        // Opening balance: the account's opening is set to the amount, the difference against owner capital.
        app.MapPost($"{Accounts}/opening-balances", (OpeningBalanceRequestDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var books = Books.Read(http, auth, documents, null);
            if (books.Find(request.FinancialAccountId) is not { } account)
            {
                return Refused("Choose the account whose opening balance is set.");
            }

            var nature = Ledger.DebitNature(account.AccountType) ? 1 : -1;
            var change = nature * request.Amount - books.Postings.Where(p => p.AccountId == account.Id && p.Reference == $"Opening:{account.Id}").Sum(p => p.Debit - p.Credit);
            var outlet = account.OutletId ?? 0;
            Ledger.Post(documents, [
                Ledger.Side(account.Id, change, request.AsOfDate, outlet, $"Opening:{account.Id}", "Opening balance"),
                Ledger.Side(books.ByCode("CAPITAL", outlet), -change, request.AsOfDate, outlet, $"Opening:{account.Id}", $"Opening balance of {account.Name}")]);
            return Results.Json(true);
        });

        // Supplier payment: lowers what is owed to suppliers, out of the chosen account.
        app.MapPost($"{Accounts}/supplier-payments", (SupplierPaymentRequestDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var books = Books.Read(http, auth, documents, null);
            if (request.SupplierId <= 0 || request.Amount <= 0 || books.Find(request.FinancialAccountId) is null)
            {
                return Refused("Choose a supplier, the account paid from and an amount above zero.");
            }

            var id = Api.IdText(documents.Post($"{Accounts}/supplier-payments", Node(request))?["id"]);
            var narration = $"Supplier payment {request.ReferenceNumber}".Trim();
            Ledger.Post(documents, [
                Ledger.Side(books.ByCode("SUPPLIER_PAYABLE", request.OutletId), request.Amount, request.PaymentDate, request.OutletId, $"SupplierPayment:{id}", narration),
                Ledger.Side(request.FinancialAccountId, -request.Amount, request.PaymentDate, request.OutletId, $"SupplierPayment:{id}", narration)]);
            return Results.Json(true);
        });

        // Payment routing: one account per outlet and payment method, replaced when saved again.
        app.MapPost(Ledger.MappingsPath, (PaymentAccountMappingDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var books = Books.Read(http, auth, documents, null);
            if (books.Find(request.FinancialAccountId) is not { } account || string.IsNullOrWhiteSpace(request.PaymentMethod))
            {
                return Refused("Choose a payment method and the account it settles into.");
            }

            var mappings = documents.Read<List<PaymentAccountMappingDto>>(Ledger.MappingsPath) ?? [];
            mappings.RemoveAll(m => m.OutletId == request.OutletId && m.PaymentMethod.Equals(request.PaymentMethod, StringComparison.OrdinalIgnoreCase));
            request.AccountName = account.Name;
            request.OutletName = books.OutletName(request.OutletId);
            mappings.Add(request);
            documents.Put(Ledger.MappingsPath, Node(mappings));
            return Results.Json(true);
        });

        // Periods: a new one joins the list; saving with ClosePeriod closes it, without reopens it.
        app.MapPost(Periods, (AccountingPeriodUpsertDto request, DocumentStore documents) =>
        {
            if (string.IsNullOrWhiteSpace(request.Name) || request.EndDate < request.StartDate)
            {
                return Refused("A period needs a name and an end date on or after its start date.");
            }

            var periods = documents.Read<List<AccountingPeriodDto>>(Periods) ?? [];
            var period = periods.FirstOrDefault(p => p.Id == request.Id && request.Id > 0);
            if (period is null)
            {
                periods.Add(period = new AccountingPeriodDto { Id = periods.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1 });
            }

            (period.Name, period.StartDate, period.EndDate, period.Status) = (request.Name.Trim(), request.StartDate, request.EndDate, request.ClosePeriod ? "Closed" : "Open");
            documents.Put(Periods, Node(periods));
            return Results.Json(true);
        });

        // Reconciliation: the account's ledger balance on the statement date against the statement's.
        app.MapPost(Reconciliations, (BankReconciliationSaveDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
            Reconcile(Books.Read(http, auth, documents, null), documents, request.FinancialAccountId, request.StatementDate, _ => request.StatementBalance,
                request.Complete ? "Completed" : "Draft", request.Note));

        // Bank statement: its rows matched against the account's postings; the statement balance is the ledger's before its first row plus the rows.
        app.MapPost($"{Accounts}/bank-statements", (BankStatementImportDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var books = Books.Read(http, auth, documents, null);
            if (request.Lines.Count == 0)
            {
                return Refused("A statement needs at least one row.");
            }

            var matched = request.Lines.Count(line => books.Postings.Any(p => p.AccountId == request.FinancialAccountId && p.Date.Date == line.TransactionDate.Date
                && p.Debit == line.CreditAmount && p.Credit == line.DebitAmount));
            var first = request.Lines.Min(line => line.TransactionDate).Date;
            var result = Reconcile(books, documents, request.FinancialAccountId, request.StatementDate,
                account => books.Balance(account, first.AddDays(-1)) + request.Lines.Sum(line => line.CreditAmount - line.DebitAmount),
                "Draft", $"Statement import: {matched} of {request.Lines.Count} row(s) matched");
            documents.Post($"{Accounts}/bank-statements", Node(request));
            return result;
        });

        // Money desk: a posted operation joins the history and posts its balanced entry; a reversal posts the opposite.
        app.MapPost($"{Accounts}/operations", (FinancialOperationCreateDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var books = Books.Read(http, auth, documents, null);
            if (request.GrossAmount <= 0 || books.Find(request.PaymentAccountId) is null)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Invalid operation", "An amount and a payment account are required.");
            }

            var operations = documents.Read<List<MoneyOperation>>(Operations) ?? [];
            var deductions = Math.Max(request.DeductionAmount, request.TdsAmount + request.ProfessionalTaxAmount + request.EmployeeContributionAmount);
            var operation = new MoneyOperation
            {
                Id = operations.Select(item => item.Id).DefaultIfEmpty(0).Max() + 1, OutletId = request.OutletId,
                OperationType = request.OperationType, Category = request.Category, Status = "Posted", OccurredAt = request.OccurredAt,
                OutletName = books.OutletName(request.OutletId), PartyName = request.PartyName, ReferenceNumber = request.ReferenceNumber,
                StaffName = documents.Read<List<FinancialStaffDto>>($"{Accounts}/staff")?.FirstOrDefault(s => s.Id == request.StaffUserId)?.FullName ?? string.Empty,
                NetAmount = request.GrossAmount - deductions
            };
            var moneyIn = request.OperationType == "MoneyIn" ? 1 : -1;
            var counter = books.Find(request.CounterAccountId)?.Id ?? books.ByCode(moneyIn > 0 ? "OTHER_INCOME" : "OPERATING_EXPENSE", request.OutletId);
            var reference = $"Operation:{operation.Id}";
            var narration = string.IsNullOrWhiteSpace(request.Note) ? $"{request.OperationType} {request.Category}" : request.Note;
            var withheld = request.OperationType == "Payroll" ? deductions : 0;
            Ledger.Post(documents, [
                Ledger.Side(request.PaymentAccountId, moneyIn * (request.GrossAmount - withheld), request.OccurredAt, request.OutletId, reference, narration),
                Ledger.Side(counter, -moneyIn * request.GrossAmount, request.OccurredAt, request.OutletId, reference, narration),
                Ledger.Side(books.ByCode("STATUTORY_PAYABLE", request.OutletId), -withheld, request.OccurredAt, request.OutletId, reference, $"Deductions: {narration}")]);
            operations.Insert(0, operation);
            documents.Put(Operations, Node(operations));
            return Results.Json(true);
        });

        app.MapGet($"{Accounts}/operations", (DocumentStore documents, int? outletId, string? operationType, DateTime? fromDate, DateTime? toDate, int? pageNumber, int? pageSize) =>
        {
            var items = (documents.Read<List<MoneyOperation>>(Operations) ?? []).Where(item => (outletId is not > 0 || item.OutletId == outletId)
                && (string.IsNullOrWhiteSpace(operationType) || item.OperationType == operationType) && InRange(item.OccurredAt, fromDate, toDate)).ToList();
            var (page, size) = (Math.Max(pageNumber ?? 1, 1), Math.Max(pageSize ?? 10, 1));
            return Results.Json(new FinancialOperationPageDto
            {
                Items = items.Skip((page - 1) * size).Take(size).Cast<FinancialOperationDto>().ToList(), TotalCount = items.Count, PageNumber = page, PageSize = size
            }, Web);
        });

        app.MapPost($"{Accounts}/operations/{{id:long}}/reverse", async (long id, HttpRequest http, DocumentStore documents) =>
        {
            var (_, body) = await Api.ReadBodyAsync(http);
            var reason = body is JsonValue value && value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : null;
            if (string.IsNullOrWhiteSpace(reason))
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Reason required", "Give a reason for the reversal.");
            }

            var operations = documents.Read<List<MoneyOperation>>(Operations) ?? [];
            var operation = operations.FirstOrDefault(item => item.Id == id);
            if (operation is null)
            {
                return Api.NotFound($"Operation {id} does not exist.");
            }

            if (operation.Status != "Posted")
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Not reversible", "Only a posted entry can be reversed.");
            }

            Ledger.Post(documents, Ledger.All(documents).Where(p => p.Reference == $"Operation:{id}")
                .Select(p => p with { Debit = p.Credit, Credit = p.Debit, Date = DateTime.UtcNow, Narration = $"Reversal: {reason.Trim()}" }).ToList());
            operation.Status = "Reversed";
            documents.Put(Operations, Node(operations));
            return Results.Json(true);
        });

        // Governance: checks worked out from the period's postings, the shifts and the reconciliations; closings from the stored closes.
        app.MapGet($"{Accounts}/governance", (HttpRequest http, AuthSessions auth, DocumentStore documents, int? outletId, DateTime? fromDate, DateTime? toDate) =>
            Results.Json(Governance(Books.Read(http, auth, documents, outletId), documents, outletId, fromDate, toDate), Web));

        app.MapPost($"{Accounts}/governance/close", (GovernedPeriodCloseDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var governance = Governance(Books.Read(http, auth, documents, null), documents, null, request.StartDate, request.EndDate);
            if (!governance.IsReadyToClose)
            {
                return Refused("The period cannot close: " + string.Join(" ", governance.Checks.Where(c => !c.IsReady).Select(c => c.Detail)));
            }

            var outlets = documents.Read<List<OutletDto>>("api/owner-admin/outlets")?.Count ?? 1;
            documents.Post(Closes, Node(new PeriodCloseProgressDto { Name = request.Name, StartDate = request.StartDate, EndDate = request.EndDate, RequiredHubs = outlets, AcknowledgedHubs = outlets }));
            var periods = documents.Read<List<AccountingPeriodDto>>(Periods) ?? [];
            periods.Add(new AccountingPeriodDto { Id = periods.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1, Name = request.Name, StartDate = request.StartDate, EndDate = request.EndDate, Status = "Closed" });
            documents.Put(Periods, Node(periods));
            return Results.Json(true);
        });

        // Audit snapshot: the period's postings as JSON with its SHA-256; the governance count follows.
        app.MapPost($"{Accounts}/audit-package", (HttpRequest http, AuthSessions auth, DateTime? fromDate, DateTime? toDate, int? outletId, DocumentStore documents) =>
        {
            var postings = Books.Read(http, auth, documents, outletId).Postings.Where(p => InRange(p.Date, fromDate, toDate));
            var content = new JsonObject { ["fromDate"] = fromDate, ["toDate"] = toDate, ["postings"] = Node(postings) }.ToJsonString();
            documents.Post($"{Accounts}/audit-snapshots", new JsonObject { ["createdAt"] = DateTime.UtcNow });
            return Results.Json(new FinancialAuditPackageDto
            {
                FileName = $"audit-snapshot-{fromDate:yyyyMMdd}-{toDate:yyyyMMdd}.json",
                Content = content,
                Sha256 = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(content)))
            }, Web);
        });

        // Planning: a budget line carries its account's name and its actual from the postings of its period.
        app.MapGet($"{Accounts}/controls", (HttpRequest http, AuthSessions auth, DocumentStore documents, int? outletId) =>
        {
            var controls = documents.Read<FinancialControlWorkspaceDto>($"{Accounts}/controls") ?? new();
            foreach (var budget in controls.Budgets)
            {
                var books = Books.Read(http, auth, documents, budget.OutletId > 0 ? budget.OutletId : null);
                budget.AccountName = books.Find(budget.FinancialAccountId)?.Name ?? string.Empty;
                budget.ActualAmount = books.Balance(budget.FinancialAccountId, budget.PeriodEnd) - books.Balance(budget.FinancialAccountId, budget.PeriodStart.AddDays(-1));
            }

            return Results.Json(controls, Web);
        });

        // GST billing asks before an invoice: not ready when its date falls in a closed period.
        app.MapGet("api/invoices/accounting-readiness", (DocumentStore documents, DateTime? invoiceDate) =>
        {
            var date = (invoiceDate ?? DateTime.Today).Date;
            var closed = (documents.Read<List<AccountingPeriodDto>>(Periods) ?? []).Where(p => p.Status != "Open" && p.StartDate.Date <= date && date <= p.EndDate.Date);
            return Results.Json(new InvoiceAccountingReadinessDto
            {
                IsReady = !closed.Any(),
                Errors = closed.Select(p => $"The invoice date {date:dd MMM yyyy} falls in the closed accounting period {p.Name}.").ToList()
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

                if (list == "recurring-expenses" && (string.IsNullOrWhiteSpace(Api.IdText(item["name"])) || !(decimal.TryParse(Api.IdText(item["amount"]), out var amount) && amount > 0)))
                {
                    return Refused("A recurring schedule needs a name and an amount above zero.");
                }

                Keep(documents, list, item);
                return Results.Json(true);
            });
        }

        // Invoice allocation: a direct collection on that outlet's invoice, received into the chosen account, kept in the planning list with its invoice number.
        app.MapPost($"{Accounts}/receivable-allocations", (ReceivableAllocationDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var path = TenantRoutes.Resolve(http, auth, documents, $"api/invoices/{request.InvoiceId}");
            if (!documents.TryGet(path, out var stored) || stored is not JsonObject invoice || !Api.IdMatches(invoice["outletId"], request.OutletId.ToString()))
            {
                return Refused($"Invoice {request.InvoiceId} does not exist at this outlet.");
            }

            var into = Books.Read(http, auth, documents, null).Find(request.PaymentAccountId);
            if (into is null)
            {
                return Refused("Choose the account the collection is received into.");
            }

            if (into.Code.Equals("ACCOUNTS_RECEIVABLE", StringComparison.OrdinalIgnoreCase))
            {
                return Refused("A collection is received into cash or bank, not into customer receivables.");
            }

            if (Collect(documents, path, invoice, request.Amount, new JsonObject { ["accountId"] = request.PaymentAccountId, ["referenceNumber"] = request.ReferenceNumber }) is { } refused)
            {
                return refused;
            }

            request.InvoiceNumber = Api.IdText(invoice["invoiceNumber"]) ?? string.Empty;
            Keep(documents, "receivable-allocations", Node(request)!.AsObject());
            return Results.Json(true);
        });

        // Operating expenses: outlet names kept by the server; account-managed and shared expenses are not edited here.
        app.MapPost(Expenses, (OperatingExpenseUpsertDto request, DocumentStore documents) =>
            Api.Json(documents.Post(Expenses, Expense(request, documents))));

        app.MapPut($"{Expenses}/{{id:int}}", (int id, OperatingExpenseUpsertDto request, DocumentStore documents) =>
            Locked(documents, id) ?? Api.Json(documents.Put($"{Expenses}/{id}", Expense(request, documents, id))));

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

        // Collecting an invoice settles its receivable: never more than the balance due; the ledger moves it from receivables to the payment's account.
        app.MapPost("api/invoices/{invoiceId:int}/payments", (int invoiceId, CollectInvoicePaymentDto payment, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var path = TenantRoutes.Resolve(http, auth, documents, $"api/invoices/{invoiceId}");
            if (!documents.TryGet(path, out var stored) || stored is not JsonObject invoice)
            {
                return Api.NotFound($"Invoice {invoiceId} does not exist.");
            }

            return Collect(documents, path, invoice, payment.Amount, new JsonObject { ["method"] = payment.Method.ToString(), ["referenceNumber"] = payment.ReferenceNumber })
                ?? Results.Json(new InvoiceDetailDto { Id = invoiceId, InvoiceNumber = Api.IdText(invoice["invoiceNumber"]) ?? string.Empty }, Web);
        });
    }

    /// <summary>A collection of <paramref name="amount"/> on the invoice (never more than its balance due), kept on it for the ledger; null when taken.</summary>
    private static IResult? Collect(DocumentStore documents, string path, JsonObject invoice, decimal amount, JsonObject collection)
    {
        var (total, paid) = (Api.Number(invoice["grandTotal"]), Api.Number(invoice["paidAmount"]));
        if (amount <= 0 || amount > total - paid)
        {
            return total <= paid ? Api.NotFound($"Invoice {Api.IdText(invoice["id"])} has no balance due.")
                : Api.Problem(StatusCodes.Status400BadRequest, "Invalid amount", $"Collect between 0.01 and {total - paid:0.00}.");
        }

        var collections = invoice["collections"] as JsonArray ?? [];
        collection["amount"] = amount;
        collection["paidAt"] = DateTime.UtcNow.ToString("O");
        collections.Add(collection);
        invoice["collections"] = collections.DeepClone();
        invoice["paidAmount"] = paid + amount;
        invoice["paymentStatus"] = paid + amount >= total ? 3 : 2;
        documents.Put(path, invoice);
        return null;
    }

    /// <summary>A saved planning control joins (or replaces by id) its list in the controls workspace.</summary>
    private static void Keep(DocumentStore documents, string list, JsonObject item)
    {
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

    /// <summary>The expense as stored, with the account it was paid from (the ledger credits it).</summary>
    private static JsonNode Expense(OperatingExpenseUpsertDto request, DocumentStore documents, int id = 0)
    {
        var expense = Node(ToExpense(request, documents, id))!;
        expense["paymentAccountId"] = request.PaymentAccountId;
        return expense;
    }

    private static IResult Refused(string detail) => Api.Problem(StatusCodes.Status400BadRequest, "Refused", detail);

    private static bool InRange(DateTime date, DateTime? from, DateTime? to) =>
        (from is null || date >= from.Value.Date) && (to is null || date < to.Value.Date.AddDays(1));

    /// <summary>The accounts money is kept in: cash, bank and the owner's own asset accounts (as the money desk offers them).</summary>
    private static bool IsMoneyAccount(LedgerAccount? account) =>
        account is { AccountType: "Asset" } && (account.Code is "CASH" or "BANK" || !account.IsSystem);

    private static FinancialAccountSummaryDto Summary(Books books, DateTime? from, DateTime? to)
    {
        var accounts = books.Balances(to);
        var period = books.Postings.Where(p => InRange(p.Date, from, to)).ToList();
        decimal Balance(Func<LedgerAccount, bool> which) => accounts.Where(which).Sum(a => a.Balance);
        decimal Earned(Func<LedgerAccount, bool> which) => period.Where(p => books.Find(p.AccountId) is { } a && which(a)).Sum(p => p.Credit - p.Debit);
        var income = Earned(a => a.AccountType == "Income");
        var expenses = -Earned(a => a.AccountType == "Expense");
        return new FinancialAccountSummaryDto
        {
            CashBalance = Balance(a => a.AccountType == "Asset" && a.Code.Contains("CASH", StringComparison.OrdinalIgnoreCase)),
            BankBalance = Balance(a => a.AccountType == "Asset" && a.Code.Contains("BANK", StringComparison.OrdinalIgnoreCase)),
            OutstandingReceivableBalance = Balance(a => a.Code == "ACCOUNTS_RECEIVABLE"),
            CustomerAdvanceBalance = Balance(a => a.Code == "CUSTOMER_ADVANCE"),
            SalesRevenue = Earned(a => a.Code == "SALES"),
            RepairRevenue = Earned(a => a.Code == "REPAIR_REVENUE"),
            OperatingExpenses = expenses,
            NetOperatingResult = income - expenses,
            Accounts = accounts.Cast<FinancialAccountDto>().ToList(),
            RecentTransactions = books.Journal().Where(row => IsMoneyAccount(books.Find(row.FinancialAccountId)) && InRange(row.OccurredAt, null, to)).Reverse().Take(10).ToList()
        };
    }

    private static IResult Reconcile(Books books, DocumentStore documents, int accountId, DateTime date, Func<int, decimal> statementBalance, string status, string note)
    {
        if (books.Find(accountId) is not { } account)
        {
            return Refused("Choose the bank account to reconcile.");
        }

        var reconciliations = documents.Read<List<BankReconciliationDto>>(Reconciliations) ?? [];
        var ledger = books.Balance(accountId, date);
        var statement = statementBalance(accountId);
        reconciliations.Insert(0, new BankReconciliationDto
        {
            Id = reconciliations.Select(r => r.Id).DefaultIfEmpty(0).Max() + 1, FinancialAccountId = accountId, AccountName = account.Name, StatementDate = date,
            LedgerBalance = ledger, StatementBalance = statement, Difference = statement - ledger, Status = status, Note = note
        });
        documents.Put(Reconciliations, Node(reconciliations));
        return Results.Json(true);
    }

    private static FinancialGovernanceDto Governance(Books books, DocumentStore documents, int? outletId, DateTime? from, DateTime? to)
    {
        var period = books.Postings.Where(p => InRange(p.Date, from, to)).ToList();
        var (debit, credit) = (period.Sum(p => p.Debit), period.Sum(p => p.Credit));
        var open = (documents.Read<List<JsonObject>>("api/shifts") ?? []).Count(s => Api.IdText(s["status"]) == "Open" && (outletId is not > 0 || Api.IdMatches(s["outletId"], outletId.ToString())));
        var unreconciled = (documents.Read<List<BankReconciliationDto>>(Reconciliations) ?? []).GroupBy(r => r.FinancialAccountId).Select(g => g.First()).Count(r => r.Difference != 0);
        var snapshots = documents.Read<List<JsonObject>>($"{Accounts}/audit-snapshots") ?? [];
        return new FinancialGovernanceDto
        {
            AuditSnapshotCount = snapshots.Count,
            LastAuditSnapshotAt = snapshots.Select(s => (DateTime?)s["createdAt"]!.GetValue<DateTime>()).LastOrDefault(),
            PeriodClosings = documents.Read<List<PeriodCloseProgressDto>>(Closes) ?? [],
            Checks =
            [
                new() { IsReady = debit == credit, Title = "Trial balance balanced", Detail = debit == credit ? "Debits equal credits." : $"Debits ({debit:0.00}) differ from credits ({credit:0.00})." },
                new() { IsReady = unreconciled == 0, Title = "Bank reconciled", Detail = unreconciled == 0 ? "Every latest statement matches the ledger." : $"{unreconciled} account(s) differ from their latest statement." },
                new() { IsReady = open == 0, Title = "No open shifts", Detail = open == 0 ? "Every drawer is closed." : $"{open} shift(s) are still open." }
            ],
            OutletPerformance = period.GroupBy(p => p.OutletId).Select(g =>
            {
                var revenue = g.Where(p => books.Find(p.AccountId)?.AccountType == "Income").Sum(p => p.Credit - p.Debit);
                var expenses = g.Where(p => books.Find(p.AccountId)?.AccountType == "Expense").Sum(p => p.Debit - p.Credit);
                return new OutletFinancialKpiDto { OutletName = books.OutletName(g.Key), Revenue = revenue, Expenses = expenses, NetResult = revenue - expenses };
            }).ToList()
        };
    }

    private static JsonNode? Node<T>(T value) => JsonSerializer.SerializeToNode(value, Web);

    /// <summary>A money-desk entry as stored, with its outlet for the history's filter.</summary>
    private sealed class MoneyOperation : FinancialOperationDto
    {
        public int OutletId { get; set; }
    }

    /// <summary>The business's accounts, outlets and postings (of one outlet when asked) for one request.</summary>
    private sealed class Books
    {
        private List<LedgerAccount> _accounts = [];
        private List<OutletDto> _outlets = [];
        private List<PaymentAccountMappingDto> _mappings = [];

        public List<LedgerPosting> Postings { get; private init; } = [];

        public static Books Read(HttpRequest http, AuthSessions auth, DocumentStore documents, int? outletId)
        {
            string At(string path) => TenantRoutes.Resolve(http, auth, documents, path);
            return new Books
            {
                Postings = Ledger.All(documents, At).Where(p => outletId is not > 0 || p.OutletId == outletId).ToList(),
                _accounts = Ledger.Accounts(documents, At).Where(a => outletId is not > 0 || a.OutletId is null || a.OutletId == outletId).ToList(),
                _outlets = documents.Read<List<OutletDto>>(At("api/owner-admin/outlets")) ?? [],
                _mappings = documents.Read<List<PaymentAccountMappingDto>>(At(Ledger.MappingsPath)) ?? []
            };
        }

        public LedgerAccount? Find(int id) => _accounts.FirstOrDefault(a => a.Id == id && id > 0);

        public int ByCode(string code, int outletId) => Ledger.ByCode(_accounts, code, outletId);

        public int AccountFor(string method, int outletId) => Ledger.AccountFor(method, outletId, _accounts, _mappings);

        public string OutletName(int? id) => _outlets.FirstOrDefault(o => o.Id == id)?.Name ?? string.Empty;

        /// <summary>The account's balance, in its own nature, at the end of <paramref name="date"/>.</summary>
        public decimal Balance(int accountId, DateTime date) =>
            (Ledger.DebitNature(Find(accountId)?.AccountType) ? 1 : -1) * Postings.Where(p => p.AccountId == accountId && InRange(p.Date, null, date)).Sum(p => p.Debit - p.Credit);

        public List<LedgerAccount> Balances(DateTime? to)
        {
            var sums = Postings.Where(p => InRange(p.Date, null, to)).GroupBy(p => p.AccountId).ToDictionary(g => g.Key, g => g.Sum(p => p.Debit - p.Credit));
            _accounts.ForEach(a => a.Balance = (Ledger.DebitNature(a.AccountType) ? 1 : -1) * sums.GetValueOrDefault(a.Id));
            return _accounts;
        }

        /// <summary>Every posting to a known account as a cashbook row, oldest first, with the account's running balance.</summary>
        public List<FinancialJournalDto> Journal()
        {
            var running = new Dictionary<int, decimal>();
            return Postings.Select((posting, index) => (posting, index)).Where(x => Find(x.posting.AccountId) is not null).OrderBy(x => x.posting.Date).ThenBy(x => x.index)
                .Select(x =>
                {
                    var (p, account) = (x.posting, Find(x.posting.AccountId)!);
                    running[account.Id] = running.GetValueOrDefault(account.Id) + (Ledger.DebitNature(account.AccountType) ? 1 : -1) * (p.Debit - p.Credit);
                    var reference = p.Reference.Split(':');
                    var money = IsMoneyAccount(account);
                    return new FinancialJournalDto
                    {
                        Id = x.index + 1, OutletId = p.OutletId, OutletName = OutletName(p.OutletId), ReferenceType = reference[0],
                        ReferenceId = reference.Length > 1 && int.TryParse(reference[1], out var id) ? id : 0, OccurredAt = p.Date, Description = p.Narration,
                        FinancialAccountId = account.Id, AccountCode = account.Code, AccountName = account.Name,
                        PaymentMethod = _mappings.FirstOrDefault(m => m.FinancialAccountId == account.Id)?.PaymentMethod ?? (account.Code == "CASH" ? "Cash" : string.Empty),
                        DebitAmount = p.Debit, CreditAmount = p.Credit, MoneyInAmount = money ? p.Debit : 0, MoneyOutAmount = money ? p.Credit : 0,
                        RunningBalance = running[account.Id]
                    };
                }).ToList();
        }
    }
}
