// Stand-in for the POS cloud API and outlet hub, not the real server: custom (cake) orders and their workflow rules.
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;
using POS.Shared.Entities;
using POS.Shared.Enums;

namespace PosApi;

/// <summary>
/// Custom orders in memory, seeded from the document api/custom-orders (CustomOrder rows). Each staff action is applied
/// once per command id; the stage rules are the order workflow (Enquiry → Quoted → Confirmed → [ProofApproval] →
/// Production → QualityCheck → Ready → [OutForDelivery] → Completed).
/// </summary>
public sealed class CustomOrderBook
{
    public sealed class Entry
    {
        public CustomOrder Order { get; init; } = new();
        public int? ProductId { get; set; }
        public string InvoiceNumber { get; set; } = "";
        public List<CustomOrderTimelineItem> Timeline { get; } = [];
        public List<CustomOrderReceipt> Payments { get; } = [];
        public List<CustomOrderPhoto> Photos { get; } = [];
    }

    private static readonly Dictionary<string, string[]> Stages = new()
    {
        ["Confirmed"] = ["ProofApproval", "Production", "Cancelled"],
        ["ProofApproval"] = ["Production", "Cancelled"],
        ["Production"] = ["QualityCheck"],
        ["QualityCheck"] = ["Ready", "Production"],
        ["Ready"] = ["Production"],
        ["Enquiry"] = ["Cancelled"],
        ["Quoted"] = ["Cancelled"],
    };

    private readonly Lock _gate = new();
    private readonly List<Entry> _orders = [];
    private readonly HashSet<Guid> _commands = [];

    public CustomOrderBook(DocumentStore store)
    {
        if (store.TryGet("api/custom-orders", out var seed) && seed is not null)
        {
            foreach (var node in seed.AsArray())
            {
                var entry = new Entry { Order = node.Deserialize<CustomOrder>(JsonSerializerOptions.Web)!, ProductId = null };
                entry.Photos.AddRange(node?["photos"]?.Deserialize<List<CustomOrderPhoto>>(JsonSerializerOptions.Web) ?? []);
                entry.Payments.AddRange(node?["payments"]?.Deserialize<List<CustomOrderReceipt>>(JsonSerializerOptions.Web) ?? []);
                _orders.Add(entry);
            }
        }
    }

    public T Read<T>(Func<List<Entry>, T> read)
    {
        lock (_gate) { return read(_orders); }
    }

    /// <summary>Runs a command once: a repeated command id returns the order as it stands.</summary>
    public (CustomOrder? Order, string? Error, int Status) Apply(Guid commandId, Guid orderId, Func<Entry, string?> change)
    {
        lock (_gate)
        {
            var entry = _orders.FirstOrDefault(x => x.Order.Id == orderId);
            if (entry is null) return (null, "The custom order was not found.", StatusCodes.Status404NotFound);
            if (commandId != Guid.Empty && _commands.Contains(commandId)) return (entry.Order, null, 200);
            var error = change(entry);
            if (error is not null) return (null, error, StatusCodes.Status409Conflict);
            if (commandId != Guid.Empty) _commands.Add(commandId);
            entry.Order.UpdatedAtUtc = DateTime.UtcNow;
            return (entry.Order, null, 200);
        }
    }

    public Entry Create(int outletId, CustomOrderCreateRequest request)
    {
        lock (_gate)
        {
            var existing = _orders.FirstOrDefault(x => x.Order.Id == request.CommandId);
            if (existing is not null) return existing;
            var subtotal = request.Lines.Sum(x => x.Quantity * x.UnitPrice);
            var tax = request.Lines.Sum(x => Math.Round(x.Quantity * x.UnitPrice * x.TaxRate / 100m, 2));
            var now = DateTime.UtcNow;
            var entry = new Entry
            {
                ProductId = request.Lines.FirstOrDefault()?.ProductId,
                Order = new CustomOrder
                {
                    Id = request.CommandId == Guid.Empty ? Guid.NewGuid() : request.CommandId,
                    OutletId = outletId,
                    ClientTenantId = 1,
                    OrderNumber = $"CO-{_orders.Count + 1:0000}",
                    Source = request.Source,
                    Status = "Enquiry",
                    CustomerName = request.CustomerName.Trim(),
                    Mobile = request.Mobile.Trim(),
                    Occasion = request.Occasion ?? "",
                    DesignTitle = request.DesignTitle,
                    Flavour = request.Flavour ?? "",
                    Shape = request.Shape ?? "",
                    Finish = request.Finish ?? "",
                    ColourPalette = request.ColourPalette ?? "",
                    DietaryNotes = request.DietaryNotes ?? "",
                    CakeMessage = request.CakeMessage ?? "",
                    WeightKg = request.WeightKg,
                    Servings = request.Servings,
                    PromiseAtUtc = request.PromiseAtUtc,
                    FulfilmentType = request.FulfilmentType ?? "Pickup",
                    DeliveryRecipient = request.DeliveryRecipient ?? "",
                    DeliveryMobile = request.DeliveryMobile ?? "",
                    DeliveryAddressLine1 = request.DeliveryAddressLine1 ?? "",
                    DeliveryCity = request.DeliveryCity ?? "",
                    DeliveryState = request.DeliveryState ?? "",
                    DeliveryPostalCode = request.DeliveryPostalCode ?? "",
                    DeliveryWindow = request.DeliveryWindow ?? "",
                    DeliveryInstructions = request.DeliveryInstructions ?? "",
                    DeliveryFee = request.DeliveryFee,
                    Subtotal = subtotal,
                    TaxAmount = tax,
                    TotalAmount = subtotal + tax + request.DeliveryFee,
                    AdvanceRequired = request.AdvanceRequired,
                    CreatedBy = "owner",
                    CreatedAtUtc = now,
                    UpdatedAtUtc = now
                }
            };
            entry.Timeline.Add(new("Enquiry", "Counter order recorded", "owner", now));
            entry.Photos.AddRange(request.Attachments.Select(x => new CustomOrderPhoto(Guid.NewGuid(), x.FileName, x.Kind, x.ContentType, x.ContentBase64)));
            _orders.Add(entry);
            return entry;
        }
    }

    /// <summary>The stage rule: which status may follow which.</summary>
    public static string? CheckStage(CustomOrder order, string next) =>
        Stages.TryGetValue(order.Status, out var allowed) && allowed.Contains(next)
            ? null
            : $"An order in {order.Status} cannot move to {next}.";

    public static CustomOrderSummary Summary(Entry x) => new(x.Order.Id, x.Order.OrderNumber, x.Order.Source, x.Order.Status,
        x.Order.CustomerName, x.Order.Mobile, x.Order.DesignTitle, x.Order.PromiseAtUtc, x.Order.FulfilmentType, x.Order.TotalAmount,
        x.Order.PaidAmount, x.Order.TotalAmount - x.Order.PaidAmount, x.Order.ProofStatus, x.Order.AssignedTo, x.Order.Flavour,
        x.Order.WeightKg, x.Order.Servings, x.Order.CakeMessage);

    public static CustomOrderDetail Detail(Entry x) => new(x.Order.Occasion, x.Order.Shape, x.Order.Finish, x.Order.DietaryNotes,
        x.Order.ColourPalette, x.Order.ProofStatus, string.Join(", ", new[] { x.Order.DeliveryAddressLine1, x.Order.DeliveryCity, x.Order.DeliveryState, x.Order.DeliveryPostalCode }.Where(s => s.Length > 0)),
        x.Order.DeliveryRecipient, x.Order.DeliveryMobile, x.Order.DeliveryInstructions, x.InvoiceNumber, x.Timeline.ToList(),
        x.Order.UpdatedAtUtc, x.Order.CustomerToken, x.Order.Subtotal, x.Order.AdvanceRequired, x.Order.DeliveryFee, x.ProductId,
        x.Order.AssignedTo, x.Order.DeliveryPartner, x.Order.DeliveryTrackingReference, x.Order.DeliveryWindow, x.Photos.ToList(), x.Payments.ToList());

    public static CustomOrderCustomerView CustomerView(Entry x) => new()
    {
        Status = x.Order.Status, DesignTitle = x.Order.DesignTitle, OrderNumber = x.Order.OrderNumber, PromiseAtUtc = x.Order.PromiseAtUtc,
        TotalAmount = x.Order.TotalAmount, PaidAmount = x.Order.PaidAmount, ProofStatus = x.Order.ProofStatus,
        Proofs = x.Photos.Where(p => p.Kind == "Proof").ToList()
    };

    /// <summary>The customer's own decisions: accept a quote, approve a proof or ask for changes.</summary>
    public static string? CustomerDecision(Entry x, string action)
    {
        var now = DateTime.UtcNow;
        switch (action)
        {
            case "ApproveQuote" when x.Order.Status == "Quoted":
                x.Order.Status = "Confirmed";
                x.Order.ConfirmedAtUtc = now;
                x.Timeline.Add(new("Confirmed", "Quote accepted by the customer", "Customer", now));
                return null;
            case "ApproveProof" when x.Order.Status == "ProofApproval" && x.Order.ProofStatus == "Pending":
                x.Order.ProofStatus = "Approved";
                x.Timeline.Add(new("ProofApproval", "Design proof approved by the customer", "Customer", now));
                return null;
            case "RequestProofChanges" when x.Order.Status == "ProofApproval" && x.Order.ProofStatus == "Pending":
                x.Order.ProofStatus = "ChangesRequested";
                x.Timeline.Add(new("ProofApproval", "Customer asked for proof changes", "Customer", now));
                return null;
            default:
                return $"This order ({x.Order.Status}) is not waiting for that response.";
        }
    }
}

public static class CustomOrderRoutes
{
    public static void MapCustomOrderRoutes(this WebApplication app)
    {
        var group = app.MapGroup("api/custom-orders");

        group.MapGet("", (int? outletId, string? search, CustomOrderBook book) => Results.Json(book.Read(list => list
            .Where(x => outletId is null || x.Order.OutletId == outletId)
            .Where(x => string.IsNullOrWhiteSpace(search) || $"{x.Order.OrderNumber} {x.Order.CustomerName} {x.Order.Mobile} {x.Order.DesignTitle}".Contains(search, StringComparison.OrdinalIgnoreCase))
            .Select(CustomOrderBook.Summary).ToList())));

        group.MapPost("", (int? outletId, CustomOrderCreateRequest request, CustomOrderBook book) =>
        {
            var digits = new string(request.Mobile?.Where(char.IsAsciiDigit).ToArray());
            if (string.IsNullOrWhiteSpace(request.CustomerName) || digits.Length is < 10 or > 12)
                return Api.Problem(StatusCodes.Status400BadRequest, "Invalid order", "Customer name and a valid mobile number are required.");
            if (request.PromiseAtUtc <= DateTime.UtcNow)
                return Api.Problem(StatusCodes.Status400BadRequest, "Invalid order", "The promise date must be in the future.");
            return Results.Json(book.Create(outletId ?? 1, request).Order);
        });

        group.MapGet("{id:guid}", (Guid id, CustomOrderBook book) =>
            book.Read(list => list.FirstOrDefault(x => x.Order.Id == id)) is { } entry
                ? Results.Json(CustomOrderBook.Detail(entry))
                : Api.NotFound("The custom order was not found."));

        group.MapGet("report", (int? outletId, DateTime? fromUtc, DateTime? toUtc, CustomOrderBook book) => Results.Json(book.Read(list =>
        {
            var orders = list.Select(x => x.Order)
                .Where(x => (outletId is null || x.OutletId == outletId) && x.Status != "Cancelled"
                    && (fromUtc is null || x.CreatedAtUtc >= fromUtc) && (toUtc is null || x.CreatedAtUtc <= toUtc)).ToList();
            var quoted = orders.Sum(x => x.TotalAmount);
            var paid = orders.Sum(x => x.PaidAmount);
            var cost = orders.Sum(x => x.EstimatedCost);
            return new CustomOrderReport(orders.Count, quoted, paid, quoted - paid, orders.Sum(x => x.DeliveryFee), cost, quoted - cost,
                orders.Count(x => x.FulfilmentType != "HomeDelivery"), orders.Count(x => x.FulfilmentType == "HomeDelivery"),
                orders.GroupBy(x => x.Status).ToDictionary(g => g.Key, g => g.Sum(x => x.TotalAmount)));
        })));

        // The order settings are kept per outlet (api/custom-orders/settings/{outletId}); the intake catalogue is the outlet's saved settings.
        IResult Settings(int outletId, DocumentStore store) =>
            store.TryGet($"api/custom-orders/settings/{outletId}", out var settings) ? Api.Json(settings) : Api.NotFound("No custom-order settings.");
        group.MapGet("settings", (int outletId, DocumentStore store) => Settings(outletId, store));
        group.MapGet("intake-catalogue", (int outletId, DocumentStore store) => Settings(outletId, store));
        group.MapPut("settings", (int outletId, JsonObject settings, DocumentStore store) =>
        {
            settings["outletId"] = outletId;
            return Api.Json(store.Put($"api/custom-orders/settings/{outletId}", settings));
        });

        group.MapGet("image-storage", (int? outletId, DateTime cutoffUtc, CustomOrderBook book) => Results.Json(book.Read(list =>
        {
            var photos = list.Where(x => outletId is null || x.Order.OutletId == outletId)
                .SelectMany(x => x.Photos.Select(p => (x.Order.UpdatedAtUtc, x.Order.Status, Bytes: (long)(p.ContentBase64.Length * 3 / 4)))).ToList();
            var old = photos.Where(p => p.UpdatedAtUtc < cutoffUtc && p.Status is "Completed" or "Cancelled").ToList();
            return new CustomOrderStorageSummary { CutoffUtc = cutoffUtc, ImageCount = photos.Count, StoredBytes = photos.Sum(p => p.Bytes), EligibleImages = old.Count, EligibleBytes = old.Sum(p => p.Bytes) };
        })));

        group.MapPost("image-storage/cleanup", (int? outletId, CustomOrderImageCleanupRequest request, CustomOrderBook book) => Results.Json(book.Read(list =>
        {
            var result = new CustomOrderImageCleanupResult();
            foreach (var entry in list.Where(x => (outletId is null || x.Order.OutletId == outletId) && x.Order.UpdatedAtUtc < request.CutoffUtc && x.Order.Status is "Completed" or "Cancelled"))
            {
                result.RemovedImages += entry.Photos.Count;
                result.ReleasedBytes += entry.Photos.Sum(p => (long)(p.ContentBase64.Length * 3 / 4));
                entry.Photos.Clear();
            }
            return result;
        })));

        group.MapPost("quote", (CustomOrderQuoteRequest r, HttpRequest request, AuthSessions auth, DocumentStore store, CustomOrderBook book) => Reply(book.Apply(r.CommandId, r.OrderId, x =>
        {
            if (x.Order.Status is not ("Draft" or "Enquiry" or "Quoted")) return $"An order in {x.Order.Status} can no longer be quoted.";
            if (x.Order.UpdatedAtUtc != r.ExpectedUpdatedAtUtc) return "The order changed since it was opened. Reload it and quote again.";
            if (r.Price <= 0 || r.AdvanceRequired < 0 || r.AdvanceRequired > r.Price + r.DeliveryFee) return "Enter a price above zero and an advance no larger than the total.";
            x.ProductId = r.ProductId > 0 ? r.ProductId : x.ProductId;
            x.Order.Subtotal = r.Price;
            x.Order.DeliveryFee = r.DeliveryFee;
            x.Order.TaxAmount = Math.Round(r.Price * TaxRate(request, auth, store, x.ProductId) / 100m, 2);
            x.Order.TotalAmount = r.Price + x.Order.TaxAmount + r.DeliveryFee;
            x.Order.AdvanceRequired = r.AdvanceRequired;
            x.Order.AssignedTo = r.AssignedTo ?? "";
            x.Order.Status = "Quoted";
            x.Timeline.Add(new("Quoted", string.IsNullOrWhiteSpace(r.Note) ? "Quote prepared" : r.Note, "owner", DateTime.UtcNow));
            return null;
        })));

        group.MapPost("accept", (CustomOrderTransitionRequest r, CustomOrderBook book) => Reply(book.Apply(r.CommandId, r.OrderId, x =>
        {
            if (x.Order.Status != "Quoted") return "Only a quoted order can be accepted.";
            x.Order.Status = "Confirmed";
            x.Order.ConfirmedAtUtc = DateTime.UtcNow;
            x.Timeline.Add(new("Confirmed", r.Note, "owner", DateTime.UtcNow));
            return null;
        })));

        group.MapPost("transition", (CustomOrderTransitionRequest r, CustomOrderBook book) => Reply(book.Apply(r.CommandId, r.OrderId, x =>
        {
            if (CustomOrderBook.CheckStage(x.Order, r.Status) is { } error) return error;
            if (r.Status == "Production" && x.Order.Status == "ProofApproval" && x.Order.ProofStatus != "Approved")
                return "The design proof must be approved before production.";
            x.Order.Status = r.Status;
            x.Timeline.Add(new(r.Status, r.Note, "owner", DateTime.UtcNow));
            return null;
        })));

        group.MapPost("payment", (CustomOrderPaymentRequest r, CustomOrderBook book) => Reply(book.Apply(r.CommandId, r.OrderId, x =>
        {
            var balance = x.Order.TotalAmount - x.Order.PaidAmount;
            if (r.Amount <= 0 || r.Amount > balance) return "The payment must be above zero and no more than the balance.";
            x.Order.PaidAmount += r.Amount;
            x.Payments.Add(new CustomOrderReceipt { Amount = r.Amount, Method = r.Method, Reference = r.Reference, AtUtc = DateTime.UtcNow });
            x.Timeline.Add(new(x.Order.Status, $"{r.Kind} payment {r.Amount:0.00} by {r.Method}", "owner", DateTime.UtcNow));
            return null;
        })));

        group.MapPost("proof", (CustomOrderProofRequest r, CustomOrderBook book) => Reply(book.Apply(r.CommandId, r.OrderId, x =>
        {
            if (x.Order.Status is not ("Confirmed" or "ProofApproval")) return "Proofs are shared after confirmation and before production.";
            if (r.Action == "Approve")
            {
                if (x.Order.ProofStatus != "Pending") return "There is no submitted proof to approve.";
                x.Order.ProofStatus = "Approved";
            }
            else
            {
                if (r.Attachments.Count == 0) return "Add at least one proof photo.";
                x.Photos.AddRange(r.Attachments.Select(a => new CustomOrderPhoto(Guid.NewGuid(), a.FileName, "Proof", a.ContentType, a.ContentBase64)));
                x.Order.ProofStatus = "Pending";
                x.Order.Status = "ProofApproval";
            }
            x.Timeline.Add(new("ProofApproval", string.IsNullOrWhiteSpace(r.Note) ? "Proof " + r.Action.ToLowerInvariant() : r.Note, "owner", DateTime.UtcNow));
            return null;
        })));

        group.MapPost("delivery", (CustomOrderDeliveryUpdateRequest r, CustomOrderBook book) => Reply(book.Apply(r.CommandId, r.OrderId, x =>
        {
            if (x.Order.FulfilmentType != "HomeDelivery") return "Only home-delivery orders are dispatched.";
            if (r.Status == "OutForDelivery" && x.Order.Status != "Ready") return "Only a ready order can be dispatched.";
            if (r.Status == "DeliveryException" && x.Order.Status != "OutForDelivery") return "Only an order out for delivery can report an exception.";
            x.Order.DeliveryPartner = r.DeliveryPartner;
            x.Order.DeliveryTrackingReference = r.TrackingReference;
            x.Order.DeliveryWindow = r.DeliveryWindow;
            x.Order.DeliveryInstructions = r.Instructions;
            x.Order.Status = r.Status == "OutForDelivery" ? "OutForDelivery" : "Ready";
            x.Timeline.Add(new(r.Status, $"{r.DeliveryPartner} · {r.TrackingReference}", "owner", DateTime.UtcNow));
            return null;
        })));

        group.MapPost("complete", (CustomOrderCompleteRequest r, HttpRequest request, AuthSessions auth, DocumentStore store, CustomOrderBook book) => Reply(book.Apply(r.CommandId, r.OrderId, x =>
        {
            if (x.Order.Status is not ("Ready" or "OutForDelivery")) return "Only a ready or dispatched order can be completed.";
            if (x.Order.TotalAmount - x.Order.PaidAmount > 0) return "Collect the balance before the final invoice.";
            x.Order.Status = "Completed";
            x.Order.CompletedAtUtc = DateTime.UtcNow;
            x.InvoiceNumber = x.Order.InvoiceNumber = StoreInvoice(request, auth, store, x);
            x.Timeline.Add(new("Completed", "Final invoice " + x.InvoiceNumber, "owner", DateTime.UtcNow));
            return null;
        })));

        // The customer's page, reached by the order's customer token without a sign-in.
        group.MapGet("customer/{token:guid}", (Guid token, CustomOrderBook book) =>
            book.Read(list => list.FirstOrDefault(x => x.Order.CustomerToken == token)) is { } entry
                ? Results.Json(CustomOrderBook.CustomerView(entry))
                : Api.NotFound("This order link is not valid."));

        group.MapPost("customer/{token:guid}/action", (Guid token, CustomOrderCustomerAction action, CustomOrderBook book) =>
        {
            var id = book.Read(list => list.FirstOrDefault(x => x.Order.CustomerToken == token)?.Order.Id);
            if (id is null) return Api.NotFound("This order link is not valid.");
            var (order, error, status) = book.Apply(action.ActionId, id.Value, x => CustomOrderBook.CustomerDecision(x, action.Action));
            return order is null ? Api.Problem(status, "Not accepted", error!) : Results.Json(new { actionId = action.ActionId });
        });
    }

    /// <summary>The tax rate of the order's billing product in the business's catalogue (0 without one).</summary>
    private static decimal TaxRate(HttpRequest request, AuthSessions auth, DocumentStore store, int? productId) =>
        store.TryGet(TenantRoutes.Resolve(request, auth, store, $"api/products/{productId}"), out var product) ? (decimal?)product?["taxRate"] ?? 0 : 0;

    /// <summary>The final invoice of a completed order, stored with the business's invoices (api/invoices) so it counts in sales; returns its number.</summary>
    private static string StoreInvoice(HttpRequest request, AuthSessions auth, DocumentStore store, CustomOrderBook.Entry x)
    {
        var path = TenantRoutes.Resolve(request, auth, store, "api/invoices");
        var o = x.Order;
        var items = new List<InvoiceItemDto> { new() { ProductId = x.ProductId ?? 0, ProductName = o.DesignTitle, Quantity = 1, UnitPrice = o.Subtotal, TaxableAmount = o.Subtotal,
            TaxRate = TaxRate(request, auth, store, x.ProductId), TaxAmount = o.TaxAmount, LineTotal = o.Subtotal } };
        if (o.DeliveryFee > 0) items.Add(new() { ProductName = "Delivery fee", Quantity = 1, UnitPrice = o.DeliveryFee, TaxableAmount = o.DeliveryFee, LineTotal = o.DeliveryFee });
        var invoice = JsonSerializer.SerializeToNode(new InvoiceDetailDto
        {
            OutletId = o.OutletId, InvoiceDate = DateTime.UtcNow, CustomerName = o.CustomerName, CustomerPhoneNumber = o.Mobile, ServiceMode = "Custom Order",
            InvoiceNumber = $"INV-{(store.TryGet(path, out var stored) && stored is JsonArray list ? list.Count : 0) + 1:000000}",
            SubTotal = o.Subtotal + o.DeliveryFee, Tax = o.TaxAmount, GrandTotal = o.TotalAmount, PaidAmount = o.PaidAmount, PaymentStatus = PaymentStatus.Paid, ItemCount = items.Count, Items = items,
            Payments = x.Payments.Select(p => new PaymentDto { PaymentDate = p.AtUtc, Amount = p.Amount, Method = Enum.TryParse<PaymentMethod>(p.Method, true, out var m) ? m : PaymentMethod.Cash, ReferenceNumber = p.Reference }).ToList()
        }, JsonSerializerOptions.Web)!.AsObject();
        TenantRoutes.NumberFromSeriesAndSplitTax(request, auth, store, invoice);
        return (string)InventoryRoutes.MoveSoldStock(store, store.Post(path, invoice))!["invoiceNumber"]!;
    }

    private static IResult Reply((CustomOrder? Order, string? Error, int Status) result) =>
        result.Order is not null ? Results.Json(result.Order) : Api.Problem(result.Status, "Not accepted", result.Error!);
}
