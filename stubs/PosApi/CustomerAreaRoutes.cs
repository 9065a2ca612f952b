// Stand-in for the POS cloud API and outlet hub, not the real server: customer short links (OTP access), the customer delete rule and repair delivery rules.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;

namespace PosApi;

/// <summary>
/// Customer short links kept in the document api/customer-links/manage/1 (code, documentType, expiresAt, revoked, and the
/// stand-in's own mobile, orderToken and document). Opening one needs a one-time code sent to the link's mobile; the
/// stand-in "sends" it to the local SMS inbox api/sms/local-inbox. A verified code grants a viewing session of 15 minutes.
/// </summary>
public sealed class CustomerLinkDesk(DocumentStore store, CustomOrderBook orders)
{
    public const string LinksPath = "api/customer-links/manage/1";
    public static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan AccessLifetime = TimeSpan.FromMinutes(15);

    private readonly Lock _gate = new();
    private readonly Dictionary<Guid, (string Code, string? Otp, DateTime ExpiresAt)> _challenges = [];
    private readonly Dictionary<string, (string Code, DateTime ExpiresAt)> _grants = [];

    public JsonArray Links() => store.TryGet(LinksPath, out var links) && links is JsonArray list ? list : [];

    public JsonObject? Live(string code) => Links().OfType<JsonObject>().FirstOrDefault(x =>
        string.Equals((string?)x["code"], code, StringComparison.OrdinalIgnoreCase)
        && x["revoked"]?.GetValue<bool>() != true
        && (!DateTime.TryParse((string?)x["expiresAt"], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var expires) || expires > DateTime.UtcNow));

    public void Change(string code, Action<JsonObject> change)
    {
        lock (_gate)
        {
            var links = Links();
            if (links.OfType<JsonObject>().FirstOrDefault(x => string.Equals((string?)x["code"], code, StringComparison.OrdinalIgnoreCase)) is { } link)
            {
                change(link);
                store.Put(LinksPath, links);
            }
        }
    }

    public string ShareOrder(Guid token)
    {
        lock (_gate)
        {
            var links = Links();
            var existing = links.OfType<JsonObject>().FirstOrDefault(x => (string?)x["orderToken"] == token.ToString("D") && x["revoked"]?.GetValue<bool>() != true);
            if (existing is not null) return (string)existing["code"]!;
            var mobile = orders.Read(list => list.FirstOrDefault(x => x.Order.CustomerToken == token)?.Order.Mobile) ?? "";
            var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            links.Add(new JsonObject
            {
                ["documentType"] = "order", ["code"] = code, ["expiresAt"] = DateTime.UtcNow.AddDays(30).ToString("O"),
                ["revoked"] = false, ["mobile"] = mobile, ["orderToken"] = token.ToString("D")
            });
            store.Put(LinksPath, links);
            return code;
        }
    }

    /// <summary>A challenge is always issued; only the link's own mobile gets a code (the page cannot tell numbers apart).</summary>
    public SmsOtpChallengeDto RequestCode(JsonObject link, string mobile)
    {
        var id = Guid.NewGuid();
        var matches = Digits(mobile).Length >= 10 && Digits(mobile).EndsWith(Digits((string?)link["mobile"]), StringComparison.Ordinal);
        var otp = matches ? RandomNumberGenerator.GetInt32(100000, 1000000).ToString() : null;
        lock (_gate) { _challenges[id] = ((string)link["code"]!, otp, DateTime.UtcNow.Add(CodeLifetime)); }
        if (otp is not null)
        {
            store.Post("api/sms/local-inbox", new JsonObject { ["to"] = (string?)link["mobile"], ["message"] = $"Your GaldaNo verification code is {otp}", ["code"] = otp, ["at"] = DateTime.UtcNow.ToString("O") });
        }
        return new SmsOtpChallengeDto { ChallengeId = id, Message = "If this mobile number is registered with the shop, a code has been sent." };
    }

    public CustomerLinkGrantDto? Verify(string code, CustomerLinkVerifyDto value)
    {
        lock (_gate)
        {
            if (!_challenges.TryGetValue(value.ChallengeId, out var challenge) || !challenge.Code.Equals(code, StringComparison.OrdinalIgnoreCase)
                || challenge.Otp is null || challenge.ExpiresAt <= DateTime.UtcNow || challenge.Otp != value.Otp?.Trim())
            {
                return null;
            }

            _challenges.Remove(value.ChallengeId);
            var grant = new CustomerLinkGrantDto { AccessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)), ExpiresAt = DateTime.UtcNow.Add(AccessLifetime) };
            _grants[grant.AccessToken] = (code, grant.ExpiresAt);
            return grant;
        }
    }

    public bool HasAccess(string code, HttpRequest request)
    {
        var token = request.Headers["X-Customer-Access"].ToString();
        lock (_gate)
        {
            return token.Length > 0 && _grants.TryGetValue(token, out var grant) && grant.Code.Equals(code, StringComparison.OrdinalIgnoreCase) && grant.ExpiresAt > DateTime.UtcNow;
        }
    }

    public Guid? OrderToken(JsonObject link) => Guid.TryParse((string?)link["orderToken"], out var token) ? token : null;

    public CustomerDocumentDto? Document(JsonObject link)
    {
        if (OrderToken(link) is not { } token) return link["document"]?.Deserialize<CustomerDocumentDto>(JsonSerializerOptions.Web);
        return orders.Read(list => list.FirstOrDefault(x => x.Order.CustomerToken == token) is { } x ? new CustomerDocumentDto
        {
            Title = "Custom cake order", Number = x.Order.OrderNumber, ShopName = ShopName(), Status = x.Order.Status, Date = x.Order.CreatedAtUtc,
            ExpectedDeliveryAt = x.Order.PromiseAtUtc, Subtotal = x.Order.Subtotal, Tax = x.Order.TaxAmount, Total = x.Order.TotalAmount,
            Paid = x.Order.PaidAmount, Balance = x.Order.TotalAmount - x.Order.PaidAmount, IsFinal = x.Order.Status == "Completed",
            CustomOrder = new CustomerOrderDetailsDto
            {
                DesignTitle = x.Order.DesignTitle, Flavour = x.Order.Flavour, CakeMessage = x.Order.CakeMessage, FulfilmentType = x.Order.FulfilmentType,
                ApprovalStatus = x.Order.Status == "Quoted" ? "AwaitingCustomer" : "", ProofStatus = x.Order.ProofStatus, InvoiceNumber = x.InvoiceNumber,
                WeightKg = x.Order.WeightKg, UpdatedAtUtc = x.Order.UpdatedAtUtc, DeliveryFee = x.Order.DeliveryFee,
                Proofs = x.Photos.Where(p => p.Kind == "Proof").ToList(), Payments = x.Payments.ToList(),
                Lines = [new CustomerDocumentOrderLineDto(x.Order.DesignTitle, 1, x.Order.Subtotal, x.Order.Subtotal)]
            }
        } : null);
    }

    public string ShopName() => store.TryGet("api/owner-admin/outlets", out var outlets) && outlets is JsonArray list && list.FirstOrDefault() is JsonObject first
        ? (string?)first["name"] ?? "Shop" : "Shop";

    public CustomerPortalSettingsDto Portal() =>
        store.TryGet("api/sms/portal/1/0", out var portal) ? portal.Deserialize<CustomerPortalSettingsDto>(JsonSerializerOptions.Web) ?? new() : new();

    private static string Digits(string? value) => new((value ?? "").Where(char.IsAsciiDigit).ToArray());
}

public static class CustomerLinkRoutes
{
    public static void MapCustomerLinkRoutes(this WebApplication app)
    {
        var links = app.MapGroup("api/customer-links/public/{code}");

        links.MapGet("", (string code, CustomerLinkDesk desk) =>
        {
            if (desk.Live(code) is not { } link || desk.Document(link) is not { } document) return Api.NotFound("This link has expired or was replaced.");
            return Results.Json(new CustomerLinkLandingDto
            {
                Title = document.Title, Status = document.Status, ShopName = desk.ShopName(), Portal = desk.Portal(),
                LocalTesting = true, VerificationAvailable = true
            });
        });

        links.MapPost("otp", (string code, CustomerLinkOtpRequestDto request, CustomerLinkDesk desk) =>
            desk.Live(code) is { } link ? Results.Json(desk.RequestCode(link, request.Mobile)) : Api.NotFound("This link has expired or was replaced."));

        links.MapPost("verify", (string code, CustomerLinkVerifyDto request, CustomerLinkDesk desk) =>
            desk.Live(code) is not null && desk.Verify(code, request) is { } grant
                ? Results.Json(grant)
                : Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "The code is invalid or expired."));

        links.MapGet("details", (string code, HttpRequest request, CustomerLinkDesk desk) =>
            desk.Live(code) is { } link && desk.HasAccess(code, request) && desk.Document(link) is { } document
                ? Results.Json(document)
                : Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "Verify your mobile first."));

        links.MapPost("estimate-decision", (string code, CustomerEstimateDecisionDto decision, HttpRequest request, CustomerLinkDesk desk) =>
        {
            if (desk.Live(code) is null || !desk.HasAccess(code, request)) return Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "Verify your mobile first.");
            string? error = "There is no estimate waiting for your response.";
            desk.Change(code, link =>
            {
                if (link["document"]?["estimate"] is JsonObject estimate && (string?)estimate["id"] == decision.EstimateId.ToString("D") && (string?)estimate["decision"] == "Pending")
                {
                    estimate["decision"] = decision.Approve ? "Approved" : "Declined";
                    estimate["decidedAt"] = DateTime.UtcNow.ToString("O");
                    error = null;
                }
            });
            return error is null ? Results.NoContent() : Api.Problem(StatusCodes.Status409Conflict, "Not accepted", error);
        });

        links.MapPost("order-decision", (string code, CustomOrderCustomerAction action, HttpRequest request, CustomerLinkDesk desk, CustomOrderBook orders) =>
        {
            if (desk.Live(code) is not { } link || !desk.HasAccess(code, request)) return Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "Verify your mobile first.");
            var id = desk.OrderToken(link) is { } token ? orders.Read(list => list.FirstOrDefault(x => x.Order.CustomerToken == token)?.Order.Id) : null;
            if (id is null) return Api.NotFound("This link is not for a custom order.");
            var (order, error, status) = orders.Apply(action.ActionId, id.Value, x => CustomOrderBook.CustomerDecision(x, action.Action));
            return order is null ? Api.Problem(status, "Not accepted", error!) : Results.NoContent();
        });

        app.MapPost("api/customer-links/manage/{code}/revoke", (string code, CustomerLinkDesk desk) =>
        {
            desk.Change(code, link => link["revoked"] = true);
            return Results.NoContent();
        });

        app.MapPost("api/customer-links/manage/{code}/renew", (string code, CustomerLinkDesk desk) =>
        {
            desk.Change(code, link => { link["revoked"] = false; link["expiresAt"] = DateTime.UtcNow.AddDays(30).ToString("O"); });
            return Results.NoContent();
        });

        app.MapGet("api/customer-documents/share/order/{token:guid}", (Guid token, CustomerLinkDesk desk) =>
            Results.Json(new { url = "/s/" + desk.ShareOrder(token) }));

        // The published repair estimate (stored by the PUT of the generic store); none yet is 204.
        app.MapGet("api/customer-links/estimate/{id:int}", (int id, DocumentStore store) =>
            store.TryGet($"api/customer-links/estimate/{id}", out var estimate) ? Api.Json(estimate) : Results.NoContent());

        // A customer with invoices keeps its history: the delete is refused.
        app.MapDelete("api/customers/{id:int}", (int id, DocumentStore store) =>
        {
            if (!store.TryGet($"api/customers/{id}", out var customer) || customer is null) return Api.NotFound("The customer was not found.");
            if ((int?)customer["invoiceCount"] > 0) return Api.Problem(StatusCodes.Status409Conflict, "Customer has history", "This customer has invoices and cannot be deleted.");
            store.Delete($"api/customers/{id}");
            return Results.NoContent();
        });

        MapJobsheetDelivery(app);
    }

    /// <summary>Repair search, delivery settlement and outstanding collection over the documents api/jobsheets and api/jobsheets/{id}/workflow.</summary>
    private static void MapJobsheetDelivery(WebApplication app)
    {
        var gate = new Lock();
        var done = new HashSet<Guid>();
        var options = new JsonSerializerOptions(JsonSerializerOptions.Web);

        app.MapGet("api/jobsheets", (string? search, DocumentStore store) =>
        {
            var list = store.TryGet("api/jobsheets", out var node) ? node.Deserialize<List<JobsheetDto>>(options) ?? [] : [];
            return Results.Json(list.Where(x => string.IsNullOrWhiteSpace(search)
                || $"{x.JobsheetNumber} {x.CustomerName} {x.Mobile} {x.Brand} {x.ModelName} {x.SerialOrImei}".Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)).ToList());
        });

        // The customer's repair status page: the jobsheet with that public token and its workflow.
        app.MapGet("api/customer-documents/repair/{token:guid}", (Guid token, DocumentStore store) =>
        {
            var job = (store.Read<List<JobsheetDto>>("api/jobsheets") ?? []).FirstOrDefault(x => x.PublicToken == token);
            if (job is null) return Api.NotFound("Document not found.");
            var flow = store.Read<JobsheetWorkflowDto>($"api/jobsheets/{job.Id}/workflow") ?? new() { Jobsheet = job };
            var delivery = flow.Delivery;
            var total = flow.PartsTotal - (delivery?.BargainAmount ?? 0);
            var paid = job.AdvanceAmount + flow.VerifiedGatewayPayments + flow.OutstandingPaymentsCollected
                + (delivery is null ? 0 : delivery.CashAmount + delivery.OnlineAmount - delivery.ReturnAmount);
            return Results.Json(new CustomerDocumentDto
            {
                Title = "Repair jobsheet", Number = job.JobsheetNumber, ShopName = job.OutletName, Status = job.Status, Device = $"{job.Brand} {job.ModelName}",
                Advance = job.AdvanceAmount, ReportedIssue = job.ReportedFault, Date = job.ReceivedAt, ExpectedDeliveryAt = job.ExpectedDeliveryAt,
                RepairEvents = flow.History.Select(h => new CustomerRepairEventDto { Status = h.ToStatus, Date = h.CreatedAt }).ToList(),
                Lines = flow.RepairItems.Select(i => new CustomerDocumentLineDto { Description = $"{i.ProductName} {i.VariantName}".Trim(), Quantity = i.Quantity, UnitPrice = i.UnitPrice, Total = i.LineTotal }).ToList(),
                IsFinal = job.Status is "Ready for Delivery" or "Delivered", Subtotal = flow.PartsTotal, Discount = delivery?.BargainAmount ?? 0,
                Total = total, Paid = paid, Balance = total - paid
            });
        });

        IResult Change(DocumentStore store, int id, Guid operationId, Func<JobsheetWorkflowDto, string?> change)
        {
            lock (gate)
            {
                var path = $"api/jobsheets/{id}/workflow";
                if (!store.TryGet(path, out var node) || node.Deserialize<JobsheetWorkflowDto>(options) is not { } flow) return Api.NotFound("The jobsheet was not found.");
                if (done.Contains(operationId)) return Results.Json(flow);
                if (change(flow) is { } error) return Api.Problem(StatusCodes.Status400BadRequest, "Not accepted", error);
                done.Add(operationId);
                flow.Jobsheet.OutstandingBalance = flow.OutstandingBalance;
                flow.Jobsheet.IsPaymentSettled = flow.IsPaymentSettled;
                flow.Jobsheet.UpdatedAt = DateTime.UtcNow;
                store.Put(path, JsonSerializer.SerializeToNode(flow, options));
                store.Put($"api/jobsheets/{id}", JsonSerializer.SerializeToNode(flow.Jobsheet, options));
                return Results.Json(flow);
            }
        }

        app.MapPost("api/jobsheets/deliver", (JobsheetDeliveryRequestDto r, DocumentStore store) => Change(store, r.JobsheetId, r.OperationId, flow =>
        {
            var cancelled = flow.Jobsheet.Status == "Cancelled";
            if (flow.Delivery is not null) return "This jobsheet is already delivered.";
            if (!cancelled && flow.Jobsheet.Status != "Ready for Delivery") return "Only a repair that is Ready for Delivery can be delivered.";
            if (!cancelled && (flow.RepairItems.Count == 0 || flow.RepairItems.Any(x => x.Quantity <= 0 || x.UnitPrice <= 0 || x.LineTotal <= 0)))
                return "Add valid repaired items before delivery.";
            if (r.CashAmount < 0 || r.OnlineAmount < 0 || r.ReturnAmount < 0) return "Amounts cannot be negative.";
            var due = cancelled ? -(flow.Jobsheet.AdvanceAmount + flow.VerifiedGatewayPayments) : flow.TotalDue;
            var remaining = due - r.CashAmount - r.OnlineAmount + r.ReturnAmount;
            if (r.IsOutstanding && (cancelled || remaining <= 0.01m)) return "Only an unpaid balance can be moved to outstanding.";
            if (r.IsBargain && (cancelled || remaining < 0)) return "A bargain can only reduce an unpaid balance.";
            if (!r.IsOutstanding && !r.IsBargain && Math.Abs(remaining) > 0.01m) return "The settlement must balance the amount due.";
            flow.Delivery = new JobsheetDeliveryDto
            {
                Id = flow.Jobsheet.Id, JobsheetId = flow.Jobsheet.Id, RepairAmount = flow.PartsTotal, PartsAmount = flow.PartsTotal,
                AdvanceAdjusted = flow.Jobsheet.AdvanceAmount, CashAmount = r.CashAmount, OnlineAmount = r.OnlineAmount, ReturnAmount = r.ReturnAmount,
                BargainAmount = r.IsBargain ? remaining : 0, BalanceAmount = r.IsOutstanding ? remaining : 0, IsOutstanding = r.IsOutstanding,
                Comment = r.Comment, DeliveredAt = DateTime.UtcNow, DeliveredBy = "owner"
            };
            if (!cancelled) flow.Jobsheet.Status = "Delivered";
            flow.History.Add(new JobsheetStatusHistoryDto { ToStatus = cancelled ? "Cancelled" : "Delivered", UpdatedBy = "owner", Comment = cancelled ? "Advance refunded" : "Device delivered", CreatedAt = DateTime.UtcNow });
            return null;
        }));

        app.MapPost("api/jobsheets/collect-outstanding", (JobsheetReceivablePaymentDto r, DocumentStore store) => Change(store, r.JobsheetId, r.OperationId, flow =>
        {
            if (!flow.IsPaymentDue) return "This repair has no outstanding balance.";
            if (r.Amount <= 0 || r.Amount > flow.OutstandingBalance + 0.01m) return "The amount must be above zero and no more than the outstanding balance.";
            flow.OutstandingPaymentsCollected += r.Amount;
            var collections = store.Read<JsonArray>($"api/jobsheets/{r.JobsheetId}/collections") ?? []; // the ledger posts each one on its day
            collections.Add(new JsonObject { ["amount"] = r.Amount, ["method"] = r.Method, ["referenceNumber"] = r.ReferenceNumber, ["paidAt"] = DateTime.UtcNow.ToString("O") });
            store.Put($"api/jobsheets/{r.JobsheetId}/collections", collections);
            flow.History.Add(new JobsheetStatusHistoryDto { ToStatus = flow.Jobsheet.Status, UpdatedBy = "owner", Comment = $"Outstanding {r.Amount:0.00} collected by {r.Method}", CreatedAt = DateTime.UtcNow });
            return null;
        }));
    }
}
