// Stand-in for the POS cloud API, not the real server: the stock rules the inventory pages rest on.
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

/// <summary>
/// Stock changes kept in the seeded documents: adjustments move the overview's stock and write a ledger line and an
/// audit entry (once per operation id, so a retried request is not applied twice), tax mapping and availability edit
/// the overview, item search filters it, the write-off approval checks the rule's PIN, a reorder plan becomes a
/// purchase-order draft, and outlet transfers are dispatched and received.
/// </summary>
public static class InventoryRoutes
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
        app.MapPost("api/inventory/adjust", (InventoryAdjustmentDto request, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            lock (Gate)
            {
                if (AppliedOperations.Contains(request.OperationId))
                {
                    return Results.Ok();
                }

                var overview = documents.Read<InventoryOverviewDto>(Overview) ?? new();
                var item = overview.Products.FirstOrDefault(product => product.ProductId == request.ProductId && product.ProductVariantId == request.ProductVariantId);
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

                SetStock(item, after);
                Write(documents, Overview, overview);
                var user = AuthSessions.BearerToken(http) is { } token ? auth.UserOf(token) : null;
                var line = JsonSerializer.SerializeToNode(new StockLedgerLineDto
                {
                    CreatedAt = DateTime.UtcNow,
                    OutletName = OutletName(documents, request.OutletId),
                    MovementType = request.MovementType,
                    Quantity = request.MovementType == StockMovementType.Adjustment ? after - before : request.Quantity,
                    ReferenceType = ReferenceType.ManualAdjustment,
                    Reason = request.Reason,
                    InQuantity = Math.Max(0, after - before),
                    OutQuantity = Math.Max(0, before - after),
                    BalanceAfter = after
                }, Web)!;
                line["productId"] = item.ProductId;
                line["productVariantId"] = item.ProductVariantId;
                documents.Post(Ledger, line);
                documents.Post(Audit, JsonSerializer.SerializeToNode(new InventoryAuditLogDto
                {
                    ProductId = item.ProductId,
                    ProductVariantId = item.ProductVariantId,
                    ProductName = item.DisplayName,
                    Action = "Stock adjusted: " + request.Reason,
                    BeforeValue = before.ToString(),
                    AfterValue = after.ToString(),
                    ActorName = Api.IdText(user?["displayName"]) ?? string.Empty,
                    CreatedAt = DateTime.UtcNow
                }, Web));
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

        app.MapGet("api/inventory/items/search", (string? search, DocumentStore documents) =>
        {
            var overview = documents.Read<InventoryOverviewDto>(Overview) ?? new();
            var text = search?.Trim() ?? string.Empty;
            return Results.Json(overview.Products.Where(item => item.DisplayName.Contains(text, StringComparison.OrdinalIgnoreCase)
                || item.Barcode.Contains(text, StringComparison.OrdinalIgnoreCase)).ToList(), Web);
        });

        app.MapGet("api/inventory/ledger", (int productId, int? productVariantId, DocumentStore documents) =>
            Results.Json((documents.TryGet(Ledger, out var lines) ? lines as JsonArray : null)?.OfType<JsonObject>()
                .Where(line => Api.IdMatches(line["productId"], productId.ToString()) && Api.IdText(line["productVariantId"]) == productVariantId?.ToString())
                .Reverse().ToList() ?? []));

        app.MapPost("api/purchase-orders/from-reorder", (PurchaseOrderCreateFromReorderDto request, DocumentStore documents) =>
        {
            if (request.OutletId <= 0 || request.SupplierId <= 0 || request.Lines.Count == 0)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "Choose an outlet, a supplier and at least one line.");
            }

            var reorder = documents.Read<InventoryReorderReportDto>("api/inventory/reorder") ?? new();
            var rows = request.Lines.Select(line => (line, row: reorder.Rows.FirstOrDefault(row => row.ProductId == line.ProductId && row.ProductVariantId == line.ProductVariantId))).ToList();
            var count = documents.TryGet("api/purchase-orders", out var existing) && existing is JsonArray list ? list.Count : 0;
            var order = new PurchaseOrderDto
            {
                PurchaseOrderNumber = $"PO-{count + 1:0000}",
                OrderDate = request.OrderDate,
                OutletId = request.OutletId,
                OutletName = OutletName(documents, request.OutletId),
                SupplierId = request.SupplierId,
                SupplierName = rows.Select(pair => pair.row?.SupplierName).FirstOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? string.Empty,
                Status = "Draft",
                Notes = request.Notes,
                ItemCount = request.Lines.Count,
                SuggestedQuantity = request.Lines.Sum(line => line.SuggestedQuantity)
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

                var user = AuthSessions.BearerToken(http) is { } token ? auth.UserOf(token) : null;
                transfers.Insert(0, new OutletStockTransferView(
                    new OutletStockDispatchDto(request.OperationId, route, request.Quantity, request.Reason, DateTime.UtcNow, Api.IdText(user?["displayName"]) ?? string.Empty) { Units = request.Units },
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

                var user = AuthSessions.BearerToken(http) is { } token ? auth.UserOf(token) : null;
                transfers[index] = view with
                {
                    Receipt = new OutletStockReceiptDto(request.OperationId, request.TransferId, view.Dispatch.Route.ClientTenantId,
                        view.Dispatch.Route.SourceOutletId, view.Dispatch.Route.DestinationOutletId, string.Empty, DateTime.UtcNow, Api.IdText(user?["displayName"]) ?? string.Empty)
                };
                Write(documents, Transfers, transfers);
                return Results.Ok();
            }
        });
    }

    private static IResult EditItem(DocumentStore documents, int productId, int? variantId, Action<InventoryProductDto> edit)
    {
        lock (Gate)
        {
            var overview = documents.Read<InventoryOverviewDto>(Overview) ?? new();
            var item = overview.Products.FirstOrDefault(product => product.ProductId == productId && product.ProductVariantId == variantId);
            if (item is null)
            {
                return Api.NotFound("The stock item does not exist.");
            }

            edit(item);
            Write(documents, Overview, overview);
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
}
