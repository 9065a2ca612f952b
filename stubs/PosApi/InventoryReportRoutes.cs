// Stand-in for the POS cloud API, not the real server: inventory reports worked out from the stock, the ledger and the catalogue.
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace PosApi;

/// <summary>
/// Valuation, reorder plan and ageing of the tracked stock items (of the outlet asked for, else the user's), narrowed by
/// category and search; the transfer choices of an outlet; and the catalogue's side of stock: products show their outlet's
/// stock and category name, a saved product carries its category name and, tracked, gets its outlet's stock item, a deleted one loses it; categories carry their counts and refuse a delete while used.
/// </summary>
public static partial class InventoryRoutes
{
    private sealed record StockQuery(int? OutletId, string? Category, string? Search);

    private static void MapInventoryReportRoutes(this WebApplication app)
    {
        app.MapGet("api/inventory/valuation", (int? outletId, string? category, string? search, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
            Results.Json(Valuation(documents, new(OutletOf(outletId, http, auth), category, search)), Web));

        app.MapGet("api/inventory/reorder", (int? outletId, string? category, string? search, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
            Results.Json(Reorder(documents, new(OutletOf(outletId, http, auth), category, search)), Web));

        app.MapGet("api/inventory/ageing", (int? outletId, string? category, string? search, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
            Results.Json(Ageing(documents, new(OutletOf(outletId, http, auth), category, search)), Web));

        app.MapGet("api/outlet-stock-transfers/configuration/items", (int outletId, DocumentStore documents) =>
            Results.Json(Book(documents).Products.Where(item => item.OutletId == outletId && item.TrackStock)
                .Select(item => new OutletStockChoiceDto(item.Key, null, item.DisplayName, item.Uom, item.TrackingMode)).ToList(), Web));

        // The catalogue's stock of a product is its outlet's stock item.
        app.MapGet("api/products", (HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var (categories, products) = Catalogue(http, auth, documents);
            var book = Book(documents);
            foreach (var product in products.OfType<JsonObject>())
            {
                product["categoryName"] = CategoryName(categories, product);
                if (Find(book, Int(product["outletId"]) ?? 0, Int(product["id"]) ?? 0, null) is { } item)
                {
                    product["stockQuantity"] = item.StockQuantity;
                }
            }

            return Api.Json(products);
        });

        app.MapPost("api/products", SaveProductAsync);
        app.MapPut("api/products/{id:int}", SaveProductAsync);

        // A deleted product takes its stock items at the business's outlets with it, so the stock and its reports no longer count it.
        app.MapDelete("api/products/{id:int}", (int id, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            if (!documents.Delete(TenantRoutes.Resolve(http, auth, documents, $"api/products/{id}")))
            {
                return Api.NotFound($"Product {id} was not found.");
            }

            var outlets = (documents.Read<List<OutletDto>>(TenantRoutes.Resolve(http, auth, documents, "api/owner-admin/outlets")) ?? []).Select(outlet => outlet.Id).ToList();
            lock (Gate)
            {
                var book = Book(documents);
                book.Products.RemoveAll(item => item.ProductId == id && outlets.Contains(item.OutletId));
                Save(documents, book);
            }

            return Results.NoContent();
        });

        app.MapGet("api/categories", (HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var (categories, products) = Catalogue(http, auth, documents);
            foreach (var category in categories.OfType<JsonObject>())
            {
                var (productCount, subCategoryCount) = Uses(categories, products, Api.IdText(category["id"]));
                category["parentCategoryName"] = categories.FirstOrDefault(parent => Api.IdMatches(parent?["id"], Api.IdText(category["parentCategoryId"])))?["name"]?.DeepClone();
                category["productCount"] = productCount;
                category["subCategoryCount"] = subCategoryCount;
            }

            return Api.Json(categories);
        });

        app.MapDelete("api/categories/{id:int}", (int id, HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        {
            var (categories, products) = Catalogue(http, auth, documents);
            if (Uses(categories, products, id.ToString()) is not (0, 0))
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Conflict", "This category still has products or sub-categories.");
            }

            return documents.Delete(TenantRoutes.Resolve(http, auth, documents, $"api/categories/{id}")) ? Results.NoContent() : Api.NotFound($"Category {id} was not found.");
        });
    }

    private static InventoryValuationDto Valuation(DocumentStore documents, StockQuery query)
    {
        var rows = Tracked(documents, query).Select(item => new InventoryValuationRowDto
        {
            ProductId = item.ProductId, ProductVariantId = item.ProductVariantId, DisplayName = item.DisplayName, CategoryName = item.CategoryName,
            Barcode = item.Barcode, BrandName = item.BrandName, ProductCode = item.ProductCode, HsnCode = item.HsnCode, Uom = item.Uom,
            Quantity = item.StockQuantity, ReorderLevel = item.ReorderLevel, PurchasePrice = item.PurchasePrice, SellingPrice = item.SellingPrice,
            Cost = item.PurchasePrice, Mrp = item.SellingPrice, StockValue = item.StockQuantity * item.PurchasePrice, CostValue = item.StockQuantity * item.PurchasePrice,
            RetailStockValue = item.StockQuantity * item.SellingPrice, RetailValue = item.StockQuantity * item.SellingPrice,
            PotentialMargin = item.StockQuantity * (item.SellingPrice - item.PurchasePrice), IsLowStock = item.StockQuantity <= item.ReorderLevel
        }).ToList();
        return new InventoryValuationDto
        {
            Rows = rows,
            Categories = rows.GroupBy(row => row.CategoryName).Select(group => new InventoryValuationCategoryDto
            {
                CategoryName = group.Key, ItemCount = group.Count(), Quantity = group.Sum(row => row.Quantity), CostValue = group.Sum(row => row.CostValue),
                RetailValue = group.Sum(row => row.RetailValue), PotentialMargin = group.Sum(row => row.PotentialMargin)
            }).ToList(),
            TotalItems = rows.Count,
            TotalQuantity = rows.Sum(row => row.Quantity),
            TotalCostValue = rows.Sum(row => row.CostValue),
            TotalRetailValue = rows.Sum(row => row.RetailValue),
            TotalPotentialMargin = rows.Sum(row => row.PotentialMargin)
        };
    }

    /// <summary>Items at or below their reorder level: enough to reach twice the level or two weeks of the last 30 days' sales.</summary>
    private static InventoryReorderReportDto Reorder(DocumentStore documents, StockQuery query)
    {
        var lines = Lines(documents);
        var rows = Tracked(documents, query).Where(item => item.StockQuantity <= item.ReorderLevel).Select(item =>
        {
            var sold = Sold(lines, item, 30);
            var daily = Math.Round(sold / 30m, 2);
            var suggested = Math.Max(0, Math.Max(item.ReorderLevel * 2, (int)Math.Ceiling(daily * 14)) - item.StockQuantity);
            return new InventoryReorderRowDto
            {
                ProductId = item.ProductId, ProductVariantId = item.ProductVariantId, DisplayName = item.DisplayName, CategoryName = item.CategoryName,
                Barcode = item.Barcode, BrandName = item.BrandName, ProductCode = item.ProductCode, HsnCode = item.HsnCode, Uom = item.Uom, GstType = item.GstType,
                TaxRate = item.TaxRate, SupplierId = item.SupplierId, SupplierName = item.SupplierName, SupplierPriceSource = "Last purchase price",
                LastPurchasedAt = Last(lines, item, line => line.InQuantity > 0 && line.ReferenceType != ReferenceType.Return),
                CurrentStock = item.StockQuantity, ReorderLevel = item.ReorderLevel, Sold30Days = sold, UnitsSold30Days = sold, AverageDailySale = daily,
                SuggestedOrderQuantity = suggested, PurchasePrice = item.PurchasePrice, EstimatedPurchaseCost = suggested * item.PurchasePrice,
                Priority = item.StockQuantity <= 0 ? "Urgent" : item.StockQuantity * 2 <= item.ReorderLevel ? "High" : "Normal",
                Reason = item.StockQuantity <= 0 ? "Out of stock" : item.StockQuantity < item.ReorderLevel ? "Below reorder level" : "At reorder level"
            };
        }).ToList();
        return new InventoryReorderReportDto
        {
            Rows = rows,
            SupplierGroups = rows.GroupBy(row => (row.SupplierId, row.SupplierName)).Select(group => new InventoryReorderSupplierGroupDto
            {
                SupplierId = group.Key.SupplierId, SupplierName = group.Key.SupplierName ?? string.Empty, ItemCount = group.Count(),
                SuggestedOrderQuantity = group.Sum(row => row.SuggestedOrderQuantity), EstimatedPurchaseCost = group.Sum(row => row.EstimatedPurchaseCost),
                UrgentItems = group.Count(row => row.Priority == "Urgent")
            }).ToList(),
            TotalSuggestedItems = rows.Count,
            UrgentItems = rows.Count(row => row.Priority == "Urgent"),
            SuggestedOrderQuantity = rows.Sum(row => row.SuggestedOrderQuantity),
            EstimatedPurchaseCost = rows.Sum(row => row.EstimatedPurchaseCost)
        };
    }

    /// <summary>Items in stock by days since their last sale (or, never sold, their last receipt): Fresh to 30 days, Watch to 60, Slow to 90, then Dormant.</summary>
    private static InventoryAgeingReportDto Ageing(DocumentStore documents, StockQuery query)
    {
        var lines = Lines(documents);
        var rows = Tracked(documents, query).Where(item => item.StockQuantity > 0).Select(item =>
        {
            var lastSold = Last(lines, item, line => line.ReferenceType == ReferenceType.Invoice);
            var lastReceived = Last(lines, item, line => line.InQuantity > 0 && line.ReferenceType != ReferenceType.Return);
            var days = (lastSold ?? lastReceived) is { } since ? Math.Max(0, (int)(DateTime.UtcNow - since).TotalDays) : 365;
            var bucket = days <= 30 ? FreshBucket : days <= 60 ? "Watch" : days <= 90 ? SlowBucket : DormantBucket;
            return new InventoryAgeingRowDto
            {
                ProductId = item.ProductId, ProductVariantId = item.ProductVariantId, DisplayName = item.DisplayName, CategoryName = item.CategoryName,
                Barcode = item.Barcode, BrandName = item.BrandName, ProductCode = item.ProductCode, Uom = item.Uom, HsnCode = item.HsnCode, GstType = item.GstType,
                TaxRate = item.TaxRate, Quantity = item.StockQuantity, PurchasePrice = item.PurchasePrice, StockValue = item.StockQuantity * item.PurchasePrice,
                LastSoldAt = lastSold, LastReceivedAt = lastReceived, DaysSinceLastSale = days, QuantitySold30Days = Sold(lines, item, 30),
                QuantitySold90Days = Sold(lines, item, 90), Bucket = bucket, SupplierName = item.SupplierName,
                Recommendation = bucket switch { FreshBucket => "Keep stocking", "Watch" => "Watch before reordering", SlowBucket => "Order less next time", _ => "Run a promotion or return to supplier" }
            };
        }).ToList();
        return new InventoryAgeingReportDto
        {
            Rows = rows,
            Buckets = rows.GroupBy(row => row.Bucket).Select(group => new InventoryAgeingBucketDto
            {
                Bucket = group.Key, ItemCount = group.Count(), Quantity = group.Sum(row => row.Quantity), StockValue = group.Sum(row => row.StockValue)
            }).ToList(),
            TotalItems = rows.Count,
            DormantItems = rows.Count(row => row.Bucket == DormantBucket),
            SlowMovingItems = rows.Count(row => row.Bucket == SlowBucket),
            DormantStockValue = rows.Where(row => row.Bucket == DormantBucket).Sum(row => row.StockValue),
            SlowMovingStockValue = rows.Where(row => row.Bucket == SlowBucket).Sum(row => row.StockValue)
        };
    }

    private const string FreshBucket = "Fresh";
    private const string SlowBucket = "Slow";
    private const string DormantBucket = "Dormant";

    private static IEnumerable<StockItem> Tracked(DocumentStore documents, StockQuery query) =>
        Book(documents).Products.Where(item => item.TrackStock && (query.OutletId is null || item.OutletId == query.OutletId)
            && (string.IsNullOrWhiteSpace(query.Category) || item.CategoryName.Equals(query.Category.Trim(), StringComparison.OrdinalIgnoreCase))
            && (string.IsNullOrWhiteSpace(query.Search) || new[] { item.DisplayName, item.Barcode, item.ProductCode, item.CategoryName }
                .Any(text => text.Contains(query.Search.Trim(), StringComparison.OrdinalIgnoreCase))));

    private static IEnumerable<LedgerLine> LinesOf(List<LedgerLine> lines, StockItem item) =>
        lines.Where(line => line.OutletId == item.OutletId && line.ProductId == item.ProductId && line.ProductVariantId == item.ProductVariantId);

    /// <summary>Units sold in the last <paramref name="days"/> days less those returned.</summary>
    private static int Sold(List<LedgerLine> lines, StockItem item, int days) =>
        LinesOf(lines, item).Where(line => line.CreatedAt >= DateTime.UtcNow.AddDays(-days))
            .Sum(line => line.ReferenceType == ReferenceType.Invoice ? line.OutQuantity : line.ReferenceType == ReferenceType.Return ? -line.InQuantity : 0);

    private static DateTime? Last(List<LedgerLine> lines, StockItem item, Func<LedgerLine, bool> kind) =>
        LinesOf(lines, item).Where(kind).Select(line => (DateTime?)line.CreatedAt).Max();

    private static async Task<IResult> SaveProductAsync(HttpRequest http, AuthSessions auth, DocumentStore documents)
    {
        if ((await Api.ReadBodyAsync(http)).Body is not JsonObject product)
        {
            return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The product must be a JSON object.");
        }

        var (categories, _) = Catalogue(http, auth, documents);
        product["categoryName"] = CategoryName(categories, product);
        var path = TenantRoutes.Resolve(http, auth, documents, DocumentStore.Normalize(http.Path.Value ?? string.Empty));
        var saved = HttpMethods.IsPost(http.Method) ? documents.Post(path, product) : documents.Put(path, product);
        StockProduct(documents, saved);
        return Api.Json(saved);
    }

    /// <summary>A product saved with Track stock at an outlet gets that outlet's stock item, holding its opening stock, or has it brought up to date.</summary>
    private static void StockProduct(DocumentStore documents, JsonNode? saved)
    {
        if (saved.Deserialize<ProductDto>(Web) is not { TrackStock: true, OutletId: > 0 } product)
        {
            return;
        }

        lock (Gate)
        {
            var book = Book(documents);
            var item = Find(book, product.OutletId.Value, product.Id, null);
            var opening = item is null;
            if (item is null)
            {
                book.Products.Add(item = new StockItem { OutletId = product.OutletId.Value, ProductId = product.Id, Key = Guid.NewGuid(), TrackStock = true });
            }

            (item.DisplayName, item.CategoryName, item.Barcode, item.HsnCode, item.GstType, item.TaxRate, item.CessRate) =
                (product.Name, product.CategoryName, product.Barcode, product.HsnCode, product.GstType, product.TaxRate, product.CessRate);
            (item.PurchasePrice, item.SellingPrice, item.ReorderLevel, item.Uom, item.ProductCode, item.BrandName, item.TrackingMode, item.IsActive, item.IsTaxMapped) =
                (product.PurchasePrice, product.SellingPrice, product.ReorderLevel, product.Uom, product.ProductCode, product.BrandName, product.TrackingMode, product.IsActive, product.HsnCode.Length > 0);
            if (opening && product.StockQuantity > 0)
            {
                Move(documents, item, product.StockQuantity, StockMovementType.StockIn, ReferenceType.Purchase, "Opening stock", string.Empty);
            }

            SetStock(item, item.StockQuantity);
            Save(documents, book);
        }
    }

    private static (JsonArray Categories, JsonArray Products) Catalogue(HttpRequest http, AuthSessions auth, DocumentStore documents) =>
        (documents.TryGet(TenantRoutes.Resolve(http, auth, documents, "api/categories"), out var categories) && categories is JsonArray categoryList ? categoryList : [],
            documents.TryGet(TenantRoutes.Resolve(http, auth, documents, "api/products"), out var products) && products is JsonArray productList ? productList : []);

    private static JsonNode CategoryName(JsonArray categories, JsonObject product) =>
        categories.FirstOrDefault(category => Api.IdMatches(category?["id"], Api.IdText(product["categoryId"])))?["name"]?.DeepClone() ?? string.Empty;

    private static (int Products, int SubCategories) Uses(JsonArray categories, JsonArray products, string? id) =>
        (products.Count(product => Api.IdMatches(product?["categoryId"], id)), categories.Count(child => Api.IdMatches(child?["parentCategoryId"], id)));
}
