/*
 * Checks two hub upload rules: reading the catalog identity manifest out of a retained catalog
 * operation, and choosing how many queued operations fit one upload batch. Catalog nests the
 * snapshot as a JSON string inside an envelope, and that envelope is itself the operation's
 * payload; these are the two layers the manifest reader unpacks. The batch test measures one
 * serialized operation and builds its byte budgets from that size.
 */
using System.Text.Json;
using POS.Shared.Dtos;
using POS.Shared.Entities;
using POS.Shared.Services;

namespace POS.Tests.Protocol;

/// <summary>The hub's upload rules: the catalog identity manifest of a retained operation and the size of an upload batch.</summary>
public sealed class OutletSyncTests
{
    /// <summary>
    /// Each operation built here is a Catalog Snapshot for tenant 1 and outlet 2 with a fresh
    /// OperationId, and the references go into the envelope as passed, duplicates included.
    /// </summary>
    private static OutletSyncOperationDto Catalog(OutletCatalogSnapshotDto snapshot, params OutletCatalogReference[] references) => new()
    {
        OperationId = Guid.NewGuid(), EntityType = "Catalog", Action = "Snapshot",
        PayloadJson = JsonSerializer.Serialize(new OutletOfflineOperationEnvelopeDto { ClientTenantId = 1, OutletId = 2, CatalogReferences = [.. references], PayloadJson = JsonSerializer.Serialize(snapshot) })
    };

    [Fact]
    public void Manifest_lists_the_saved_product_its_variants_and_references_in_order()
    {
        var product = new Product { Id = 8 };
        var category = new OutletCatalogReference("Category", 3, Guid.NewGuid());
        var snapshot = new OutletCatalogSnapshotDto { Kind = "Product", ProductAfter = product, VariantsAfter = [new ProductVariant { Id = 21, ProductId = 8 }] };

        // Category is passed twice and a Customer reference once, yet the expected manifest holds
        // the category once and has no Customer entry.
        var manifest = OutletSyncIdentityManifest.Read(Catalog(snapshot, category, category, new OutletCatalogReference("Customer", 4, Guid.NewGuid())), out var envelope);

        Assert.Equal(2, envelope!.OutletId);
        // References come first, then the saved product, then each saved variant, each with the
        // SyncId of its entity.
        Assert.Equal([category, new("Product", 8, product.SyncId), new("Variant", 21, snapshot.VariantsAfter[0].SyncId)], manifest);
        // A non-catalog operation with no payload reads as an empty manifest and a null envelope
        // rather than an error.
        Assert.Empty(OutletSyncIdentityManifest.Read(new OutletSyncOperationDto { EntityType = "Invoice", Action = "Create" }, out var none));
        Assert.Null(none);
    }

    [Fact]
    public void Manifest_refuses_unknown_actions_and_kinds_and_invalid_or_contradictory_identities()
    {
        var category = new Category { Id = 3 };
        var snapshot = new OutletCatalogSnapshotDto { Kind = "Category", CategoryAfter = category };
        string Refusal(OutletSyncOperationDto operation) => Assert.Throws<InvalidOperationException>(() => OutletSyncIdentityManifest.Read(operation, out _)).Message;

        var delete = Catalog(snapshot);
        delete.Action = "Delete";
        Assert.Equal("A completed catalog upload has an unsupported action.", Refusal(delete));
        Assert.StartsWith("The retained catalog kind 'Outlet'", Refusal(Catalog(new OutletCatalogSnapshotDto { Kind = "Outlet" })));
        Assert.Equal("The retained catalog identity manifest contains an invalid identity.", Refusal(Catalog(snapshot, new OutletCatalogReference("Category", 0, Guid.NewGuid()))));
        // This has the same type and id as the saved category but a different SyncId, so the two
        // identities conflict.
        Assert.Equal("The retained catalog identity manifest is contradictory.", Refusal(Catalog(snapshot, new OutletCatalogReference("Category", 3, Guid.NewGuid()))));
    }

    [Fact]
    public void Upload_batch_stops_at_the_byte_budget_and_250_operations_but_takes_at_least_one()
    {
        var operations = Enumerable.Range(1, 300).Select(i => new OutletSyncOperationDto { OperationId = Guid.NewGuid(), LocalSequence = i, EntityType = "Invoice", Action = "Create", PayloadJson = new string('x', 1000) }).ToList();
        // Each operation counts as its JSON size plus one byte. Operations 1 to 3 share a
        // one-digit LocalSequence and so have this size, and a budget of 4096 + 3 × size yields
        // exactly those three.
        var size = JsonSerializer.SerializeToUtf8Bytes(operations[0]).Length + 1;

        Assert.Equal(250, OutletSyncUploadBatch.Select(operations).Count);
        Assert.Equal(operations.Take(3), OutletSyncUploadBatch.Select(operations, 4096 + 3 * size));
        // A one-byte budget is smaller than any operation, yet one is still taken; a zero budget
        // is refused instead.
        Assert.Single(OutletSyncUploadBatch.Select(operations, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutletSyncUploadBatch.Select(operations, 0));
    }
}
