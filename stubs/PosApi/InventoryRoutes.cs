// Stand-in for the POS cloud API, not the real server: the stock rules the inventory pages rest on.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

/// <summary>
/// Stock kept per outlet item in api/inventory: adjustments, transfers between outlets, outlet transfer dispatch and
/// receipt, sales and sales returns move it, each writing a ledger line and an audit entry (once per operation id, so a
/// retried request is not applied twice); tax mapping and availability edit it, item search filters it, a reorder plan
/// becomes a priced purchase-order draft. The reports and the catalogue's stock are in InventoryReportRoutes.cs.
/// </summary>
public static partial class InventoryRoutes
{
    private const string Overview = "api/inventory";
    private const string Ledger = "api/inventory/ledger";
    private const string Audit = "api/inventory/audit";
    private const string Transfers = "api/outlet-stock-transfers";
    private const string TransferRoutes = "api/outlet-stock-transfers/routes";
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);
    private static readonly Lock Gate = new();
    private static readonly HashSet<Guid> AppliedOperations = [];

    public static void MapInventoryRoutes(this WebApplication app)
    {
        app.MapInventoryReportRoutes();
        app.MapGet(Overview, (int? outletId, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var outlet = OutletOf(outletId, http, auth);
            var items = Book(documents).Products.Where(item => outlet is null || item.OutletId == outlet).ToList();
            items.ForEach(item => SetStock(item, item.StockQuantity));
            return Results.Json(new
            {
                totalTrackedProducts = items.Count(item => item.TrackStock),
                lowStockCount = items.Count(item => item.TrackStock && item.IsLowStock),
                products = items,
                recentMovements = Lines(documents).Where(line => outlet is null || line.OutletId == outlet).TakeLast(10).Reverse()
            }, Web);
        });

        app.MapPost("api/inventory/adjust", (InventoryAdjustmentDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            lock (Gate)
            {
                if (AppliedOperations.Contains(request.OperationId))
                {
                    return Results.Ok();
                }

                var book = Book(documents);
                var item = Find(book, request.OutletId, request.ProductId, request.ProductVariantId);
                if (item is null)
                {
                    return Api.NotFound("The stock item does not exist.");
                }

                if (request.Quantity <= 0 || string.IsNullOrWhiteSpace(request.Reason))
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "Quantity and reason are required.");
                }

                var before = item.StockQuantity;
                var after = request.MovementType switch
                {
                    StockMovementType.StockIn => before + request.Quantity,
                    StockMovementType.StockOut => before - request.Quantity,
                    _ => request.Quantity
                };
                if (after < 0)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", $"Only {before} in stock for {item.DisplayName}.");
                }

                Move(documents, item, after, request.MovementType, ReferenceType.ManualAdjustment, request.Reason, Actor(http, auth), "Stock adjusted: " + request.Reason);
                Save(documents, book);
                AppliedOperations.Add(request.OperationId);
                return Results.Ok();
            }
        });

        // Both outlets' items move together, the ledger lines linked by the operation id; never more than the source holds.
        app.MapPost("api/inventory/transfer", (InventoryTransferDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            lock (Gate)
            {
                if (AppliedOperations.Contains(request.OperationId))
                {
                    return Results.Ok();
                }

                var book = Book(documents);
                var source = Find(book, request.SourceOutletId, request.ProductId, request.ProductVariantId);
                var destination = Find(book, request.DestinationOutletId, request.DestinationProductId, request.DestinationProductVariantId);
                if (source is null || destination is null || source == destination)
                {
                    return Api.NotFound("The item is not stocked at both outlets.");
                }

                if (request.Quantity <= 0 || request.Quantity > source.StockQuantity)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", $"Only {source.StockQuantity} in stock for {source.DisplayName}.");
                }

                var actor = Actor(http, auth);
                Move(documents, source, source.StockQuantity - request.Quantity, StockMovementType.StockOut, ReferenceType.Transfer,
                    $"{request.Reason} to {OutletName(documents, destination.OutletId)}", actor, link: request.OperationId);
                Move(documents, destination, destination.StockQuantity + request.Quantity, StockMovementType.StockIn, ReferenceType.Transfer,
                    $"{request.Reason} from {OutletName(documents, source.OutletId)}", actor, link: request.OperationId);
                Save(documents, book);
                AppliedOperations.Add(request.OperationId);
                return Results.Ok();
            }
        });

        // The stock item (where the outlet keeps stock) and the catalogue product both take the mapping.
        app.MapPost("api/inventory/tax-map", (InventoryTaxMappingDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var productMapped = TenantRoutes.MapProductTax(http, auth, documents, request);
            var stock = EditItem(documents, request.ProductId, request.ProductVariantId, item =>
            {
                item.HsnCode = request.HsnCode;
                item.GstType = request.GstType;
                item.TaxRate = request.TaxRate;
                item.CessRate = request.CessRate;
                item.IsTaxMapped = request.HsnCode.Length > 0;
            });
            return productMapped is { } product && stock is not Microsoft.AspNetCore.Http.HttpResults.Ok ? Api.Json(product) : stock;
        });

        app.MapPost("api/inventory/availability", (InventoryAvailabilityDto request, DocumentStore documents) =>
            EditItem(documents, request.ProductId, request.ProductVariantId, item => item.IsActive = request.IsActive));

        app.MapGet("api/inventory/items/search", (int? outletId, string? search, DocumentStore documents) =>
        {
            var text = search?.Trim() ?? string.Empty;
            return Results.Json(Book(documents).Products.Where(item => (outletId is null or 0 || item.OutletId == outletId)
                && (item.DisplayName.Contains(text, StringComparison.OrdinalIgnoreCase) || item.Barcode.Contains(text, StringComparison.OrdinalIgnoreCase))).ToList(), Web);
        });

        app.MapGet("api/inventory/ledger", (int productId, int? productVariantId, int? outletId, DateTime? fromDate, DateTime? toDate, int? take, DocumentStore documents) =>
            Results.Json(Lines(documents).Where(line => line.ProductId == productId && line.ProductVariantId == productVariantId
                    && (outletId is null || line.OutletId == outletId) && (fromDate is null || line.CreatedAt >= fromDate) && (toDate is null || line.CreatedAt <= toDate))
                .OrderByDescending(line => line.CreatedAt).ThenByDescending(line => line.Id).Take(take ?? int.MaxValue).ToList(), Web));

        app.MapPost("api/purchase-orders/from-reorder", (PurchaseOrderCreateFromReorderDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            if (request.OutletId <= 0 || request.SupplierId <= 0 || request.Lines.Count == 0)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "Choose an outlet, a supplier and at least one line.");
            }

            var reorder = Reorder(documents, new(request.OutletId, null, null));
            var (categories, products) = Catalogue(http, auth, documents);
            // A line without a reorder row at the PO outlet is named and priced from its catalogue product.
            var rows = request.Lines.Select(line => (line, row: reorder.Rows.FirstOrDefault(row => row.ProductId == line.ProductId && row.ProductVariantId == line.ProductVariantId)
                ?? products.OfType<JsonObject>().Where(product => Api.IdMatches(product["id"], line.ProductId.ToString(CultureInfo.InvariantCulture))).Select(product => new InventoryReorderRowDto
                {
                    DisplayName = Api.IdText(product["name"]) ?? string.Empty, CategoryName = Api.IdText(CategoryName(categories, product)) ?? string.Empty,
                    Barcode = Api.IdText(product["barcode"]) ?? string.Empty, PurchasePrice = Api.Number(product["purchasePrice"])
                }).FirstOrDefault())).ToList();
            var lines = rows.Select(pair => new PurchaseOrderLineDto
            {
                DisplayName = pair.row?.DisplayName ?? $"Item {pair.line.ProductId}", CategoryName = pair.row?.CategoryName ?? string.Empty, Barcode = pair.row?.Barcode ?? string.Empty,
                SuggestedQuantity = pair.line.SuggestedQuantity, UnitCost = pair.row?.PurchasePrice ?? 0, LineTotal = pair.line.SuggestedQuantity * (pair.row?.PurchasePrice ?? 0)
            }).ToList();
            var count = documents.TryGet("api/purchase-orders", out var existing) && existing is JsonArray list ? list.Count : 0;
            var order = new PurchaseOrderDto
            {
                PurchaseOrderNumber = $"PO-{count + 1:0000}",
                OrderDate = request.OrderDate,
                OutletId = request.OutletId,
                OutletName = OutletName(documents, request.OutletId),
                SupplierId = request.SupplierId,
                SupplierName = rows.Select(pair => pair.row?.SupplierName).FirstOrDefault(name => !string.IsNullOrWhiteSpace(name))
                    ?? Book(documents).Products.FirstOrDefault(item => item.SupplierId == request.SupplierId)?.SupplierName ?? string.Empty,
                Status = "Draft",
                Notes = request.Notes,
                ItemCount = request.Lines.Count,
                SuggestedQuantity = request.Lines.Sum(line => line.SuggestedQuantity),
                EstimatedTotal = lines.Sum(line => line.LineTotal),
                Lines = lines
            };
            return Api.Json(documents.Post("api/purchase-orders", JsonSerializer.SerializeToNode(order, Web)));
        });

        app.MapPost("api/products/bulk-import", (ProductBulkImportRequestDto request, DocumentStore documents) =>
        {
            var categories = documents.Read<List<CategoryDto>>("api/categories") ?? [];
            var result = new ProductBulkImportResultDto { TotalRows = request.Rows.Count };
            foreach (var row in request.Rows)
            {
                var categoryName = row.CategoryPath.Split('>', StringSplitOptions.TrimEntries).LastOrDefault() ?? string.Empty;
                var category = categories.FirstOrDefault(item => string.Equals(item.Name, categoryName, StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrWhiteSpace(row.Name) || category is null || row.SellingPrice <= 0)
                {
                    result.Rows.Add(new ProductBulkImportRowResultDto { RowNumber = row.RowNumber, Message = "Name, a known category and a selling price are required." });
                    continue;
                }

                var product = new ProductDto
                {
                    ClientTenantId = request.ClientTenantId, OutletId = request.OutletId, Name = row.Name.Trim(), CategoryId = category.Id, CategoryName = category.Name,
                    Uom = row.Uom, PurchasePrice = row.PurchasePrice, SellingPrice = row.SellingPrice, HsnCode = row.HsnCode, GstType = row.GstType,
                    TaxRate = row.TaxRate, CessRate = row.CessRate, TrackStock = row.TrackStock, StockQuantity = row.StockQuantity, IsActive = row.IsActive
                };
                var saved = documents.Post("api/products", JsonSerializer.SerializeToNode(product, Web));
                StockProduct(documents, saved);
                result.Rows.Add(new ProductBulkImportRowResultDto { RowNumber = row.RowNumber, Success = true, Product = saved.Deserialize<ProductDto>(Web) });
            }

            result.CreatedCount = result.Rows.Count(row => row.Success);
            result.FailedCount = result.Rows.Count - result.CreatedCount;
            return Results.Json(result, Web);
        });

        app.MapPost("api/outlet-stock-transfers/configuration/routes", (OutletStockRouteDto route, DocumentStore documents) =>
            Api.Json(documents.Post(TransferRoutes, JsonSerializer.SerializeToNode(route with { Id = Guid.NewGuid() }, Web))));

        app.MapPost("api/outlet-stock-transfers/dispatch", (OutletStockDispatchRequest request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            lock (Gate)
            {
                var transfers = documents.Read<List<OutletStockTransferView>>(Transfers) ?? [];
                if (transfers.Any(view => view.Dispatch.Id == request.OperationId))
                {
                    return Results.Ok();
                }

                var route = (documents.Read<List<OutletStockRouteDto>>(TransferRoutes) ?? []).FirstOrDefault(item => item.Id == request.RouteId);
                if (route is null || route.SourceOutletId != request.OutletId)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "This item mapping does not start at the working outlet.");
                }

                if (request.Quantity <= 0)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "Quantity must be greater than zero.");
                }

                var book = Book(documents);
                var source = book.Products.FirstOrDefault(item => item.Key == route.SourceProduct && item.OutletId == route.SourceOutletId);
                if (source is null || source.StockQuantity < request.Quantity)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", source is null ? "The mapped item is not stocked at this outlet." : $"Only {source.StockQuantity} in stock for {source.DisplayName}.");
                }

                var actor = Actor(http, auth);
                Move(documents, source, source.StockQuantity - request.Quantity, StockMovementType.StockOut, ReferenceType.Transfer,
                    $"Dispatched to {OutletName(documents, route.DestinationOutletId)}: {request.Reason}", actor, link: request.OperationId);
                Save(documents, book);
                transfers.Insert(0, new OutletStockTransferView(
                    new OutletStockDispatchDto(request.OperationId, route, request.Quantity, request.Reason, DateTime.UtcNow, actor) { Units = request.Units },
                    null));
                Write(documents, Transfers, transfers);
                return Results.Ok();
            }
        });

        app.MapPost("api/outlet-stock-transfers/receive", (OutletStockReceiptRequest request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            lock (Gate)
            {
                var transfers = documents.Read<List<OutletStockTransferView>>(Transfers) ?? [];
                var index = transfers.FindIndex(view => view.Dispatch.Id == request.TransferId);
                if (index < 0)
                {
                    return Api.NotFound("The transfer does not exist.");
                }

                var view = transfers[index];
                if (view.Receipt is not null)
                {
                    return view.Receipt.OperationId == request.OperationId
                        ? Results.Ok()
                        : Api.Problem(StatusCodes.Status409Conflict, "Conflict", "This transfer was already received.");
                }

                if (view.Dispatch.Route.DestinationOutletId != request.OutletId)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "Only the destination outlet can confirm the receipt.");
                }

                var route = view.Dispatch.Route;
                var book = Book(documents);
                var destination = book.Products.FirstOrDefault(item => item.Key == route.DestinationProduct && item.OutletId == route.DestinationOutletId);
                if (destination is null)
                {
                    return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The mapped item is not stocked at this outlet.");
                }

                var actor = Actor(http, auth);
                Move(documents, destination, destination.StockQuantity + view.Dispatch.Quantity, StockMovementType.StockIn, ReferenceType.Transfer,
                    $"Received from {OutletName(documents, route.SourceOutletId)}: {view.Dispatch.Reason}", actor, link: request.TransferId);
                Save(documents, book);
                transfers[index] = view with
                {
                    Receipt = new OutletStockReceiptDto(request.OperationId, request.TransferId, route.ClientTenantId,
                        route.SourceOutletId, route.DestinationOutletId, string.Empty, DateTime.UtcNow, actor)
                };
                Write(documents, Transfers, transfers);
                return Results.Ok();
            }
        });
    }

    /// <summary>A sale lowers the stock of each tracked item it sells at its outlet, a sales return puts it back; answers the invoice.</summary>
    public static JsonNode? MoveSoldStock(DocumentStore documents, JsonNode? invoice)
    {
        lock (Gate)
        {
            var book = Book(documents);
            var isReturn = invoice?["isSalesReturn"]?.GetValueKind() == JsonValueKind.True;
            foreach (var line in (invoice?["items"] as JsonArray)?.OfType<JsonObject>() ?? [])
            {
                var item = Find(book, Int(invoice!["outletId"]) ?? 0, Int(line["productId"]) ?? 0, Int(line["productVariantId"]));
                var quantity = Int(line["quantity"]) ?? 0;
                if (item is { TrackStock: true } && quantity > 0)
                {
                    Move(documents, item, item.StockQuantity + (isReturn ? quantity : -quantity), isReturn ? StockMovementType.StockIn : StockMovementType.StockOut,
                        isReturn ? ReferenceType.Return : ReferenceType.Invoice, $"{(isReturn ? "Sales return" : "Sale")} {Api.IdText(invoice["invoiceNumber"])}",
                        string.Empty, referenceId: Int(invoice["id"]));
                }
            }

            Save(documents, book);
            return invoice;
        }
    }

    private static IResult EditItem(DocumentStore documents, int productId, int? variantId, Action<InventoryProductDto> edit)
    {
        lock (Gate)
        {
            var book = Book(documents);
            var items = book.Products.Where(product => product.ProductId == productId && product.ProductVariantId == variantId).ToList();
            if (items.Count == 0)
            {
                return Api.NotFound("The stock item does not exist.");
            }

            items.ForEach(edit);
            Save(documents, book);
            return Results.Ok();
        }
    }

    private static void SetStock(InventoryProductDto item, int quantity)
    {
        item.StockQuantity = quantity;
        item.StockValue = quantity * item.PurchasePrice;
        item.IsOutOfStock = quantity <= 0;
        item.IsLowStock = quantity <= item.ReorderLevel;
    }

    private static string OutletName(DocumentStore documents, int outletId) =>
        (documents.TryGet("api/owner-admin/outlets/" + outletId, out var outlet) ? Api.IdText(outlet?["name"]) : null) ?? string.Empty;

    private static void Write<T>(DocumentStore documents, string path, T value) =>
        documents.Put(path, JsonSerializer.SerializeToNode(value, Web));

    private static StockBook Book(DocumentStore documents) => documents.Read<StockBook>(Overview) ?? new();

    private static void Save(DocumentStore documents, StockBook book) => Write(documents, Overview, book);

    private static StockItem? Find(StockBook book, int outletId, int productId, int? variantId) =>
        book.Products.FirstOrDefault(item => item.OutletId == outletId && item.ProductId == productId && item.ProductVariantId == variantId);

    private static List<LedgerLine> Lines(DocumentStore documents) => documents.Read<List<LedgerLine>>(Ledger) ?? [];

    private static int? Int(JsonNode? node) =>
        decimal.TryParse(Api.IdText(node), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? (int)value : null;

    /// <summary>The outlet asked for, else the signed-in user's first outlet (the branch bound to the session); null for all.</summary>
    private static int? OutletOf(int? outletId, HttpRequest http, AuthSessions auth) =>
        outletId is > 0 ? outletId
            : AuthSessions.BearerToken(http) is { } token && auth.UserOf(token)?["outletIds"] is JsonArray { Count: > 0 } outlets ? Int(outlets[0]) : null;

    private static string Actor(HttpRequest http, AuthSessions auth) =>
        Api.IdText((AuthSessions.BearerToken(http) is { } token ? auth.UserOf(token) : null)?["displayName"]) ?? string.Empty;

    /// <summary>Sets the item's stock and writes its ledger line and audit entry.</summary>
    private static void Move(DocumentStore documents, StockItem item, int after, StockMovementType type, ReferenceType reference, string reason, string actor,
        string? action = null, int? referenceId = null, Guid? link = null)
    {
        var before = item.StockQuantity;
        SetStock(item, after);
        documents.Post(Ledger, JsonSerializer.SerializeToNode(new LedgerLine
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            OutletId = item.OutletId,
            OutletName = OutletName(documents, item.OutletId),
            CreatedAt = DateTime.UtcNow,
            MovementType = type,
            Quantity = type == StockMovementType.Adjustment ? after - before : Math.Abs(after - before),
            ReferenceType = reference,
            ReferenceId = referenceId,
            TransferId = link,
            Reason = reason,
            InQuantity = Math.Max(0, after - before),
            OutQuantity = Math.Max(0, before - after),
            BalanceAfter = after
        }, Web));
        documents.Post(Audit, JsonSerializer.SerializeToNode(new InventoryAuditLogDto
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            ProductName = item.DisplayName,
            Action = action ?? reason,
            BeforeValue = before.ToString(CultureInfo.InvariantCulture),
            AfterValue = after.ToString(CultureInfo.InvariantCulture),
            ActorName = actor,
            CreatedAt = DateTime.UtcNow
        }, Web));
    }

    /// <summary>An outlet's stock of one product (or variant); the key names it on outlet transfer routes.</summary>
    private sealed class StockItem : InventoryProductDto
    {
        public int OutletId { get; set; }
        public Guid Key { get; set; }
        public string ProductCode { get; set; } = string.Empty;
        public string BrandName { get; set; } = string.Empty;
        public string Uom { get; set; } = string.Empty;
        public int? SupplierId { get; set; }
        public string? SupplierName { get; set; }
    }

    private sealed class StockBook
    {
        public List<StockItem> Products { get; set; } = [];
    }

    private sealed class LedgerLine : StockLedgerLineDto
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public int OutletId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Guid? TransferId { get; set; }
    }
}
