/*
 * Collects the catalog identities (kind, local id, sync id) recorded in an uploaded catalog
 * operation. Operations that are not catalog operations yield an empty list and a null envelope. A
 * catalog operation must be a snapshot. Its payload is read as an envelope, and the envelope's own
 * payload is read as the snapshot. The supported-kind references carried on the envelope are
 * merged with the identities of the snapshot's after-state rows. The merged list is then validated
 * and returned without duplicates, in sorted order, with the envelope handed back through the out
 * parameter.
 */
using System.Text.Json;

using POS.Shared.Dtos;
using POS.Shared.Entities;

namespace POS.Shared.Services
{
    public static class OutletSyncIdentityManifest
    {
        /// <summary>
        /// The comparer is ordinal and case-sensitive, so a reference kind of "category" is
        /// dropped, even though EntityType and Action are matched ignoring case.
        /// </summary>
        private static readonly HashSet<string> SupportedKinds = new(StringComparer.Ordinal)
        {
            "Category",
            "Product",
            "Variant",
            "Table",
            "Menu"
        };

        public static IReadOnlyList<OutletCatalogReference> Read(OutletSyncOperationDto operation, out OutletOfflineOperationEnvelopeDto? envelope)
        {
            envelope = null;
            if (!operation.EntityType.Equals("Catalog", StringComparison.OrdinalIgnoreCase))
            {
                return [];
            }

            if (!operation.Action.Equals("Snapshot", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("A completed catalog upload has an unsupported action.");
            }

            // Deserialization happens in two steps: the operation payload holds the envelope, and
            // the envelope's PayloadJson holds the snapshot. If either JSON document is the
            // literal null, the method throws.
            envelope = JsonSerializer.Deserialize<OutletOfflineOperationEnvelopeDto>(operation.PayloadJson)
                ?? throw new InvalidOperationException("The retained catalog operation envelope is invalid.");
            var snapshot = JsonSerializer.Deserialize<OutletCatalogSnapshotDto>(envelope.PayloadJson)
                ?? throw new InvalidOperationException("The retained catalog snapshot is invalid.");
            var result = new List<OutletCatalogReference>();
            // Envelope references with an unsupported kind are filtered out here instead of
            // failing the whole manifest.
            result.AddRange(envelope.CatalogReferences.Where(reference => SupportedKinds.Contains(reference.Kind)));

            switch (snapshot.Kind)
            {
                case "Category":
                    AddAfter(result, "Category", snapshot.CategoryAfter, row => row.Id, row => row.SyncId);
                    break;
                case "Product":
                    AddAfter(result, "Product", snapshot.ProductAfter, row => row.Id, row => row.SyncId);
                    // A product snapshot also contributes every one of its after-state variant
                    // rows, each under the kind "Variant".
                    foreach (var row in snapshot.VariantsAfter)
                    {
                        result.Add(new OutletCatalogReference("Variant", row.Id, row.SyncId));
                    }
                    break;
                case "Table":
                    AddAfter(result, "Table", snapshot.TableAfter, row => row.Id, row => row.SyncId);
                    break;
                case "Menu":
                    AddAfter(result, "Menu", snapshot.MenuAfter, row => row.Id, row => row.SyncId);
                    break;
                default:
                    // Any other snapshot kind throws, including "Variant" on its own.
                    throw new InvalidOperationException($"The retained catalog kind '{snapshot.Kind}' is not supported by synchronization protocol 3.");
            }

            // Every identity needs a positive local id and a non-empty sync id. For example, a
            // single reference with LocalId 0 rejects the whole manifest.
            if (result.Any(reference => reference.LocalId <= 0 || reference.SyncId == Guid.Empty || !SupportedKinds.Contains(reference.Kind)))
            {
                throw new InvalidOperationException("The retained catalog identity manifest contains an invalid identity.");
            }

            // Local ids and sync ids must map one-to-one within each kind. For example, Product 5
            // paired with two different Guids, or one Guid paired with Products 5 and 6, counts as
            // contradictory.
            if (result.GroupBy(reference => (reference.Kind, reference.LocalId)).Any(group => group.Select(reference => reference.SyncId).Distinct().Count() != 1)
                || result.GroupBy(reference => (reference.Kind, reference.SyncId)).Any(group => group.Select(reference => reference.LocalId).Distinct().Count() != 1))
            {
                throw new InvalidOperationException("The retained catalog identity manifest is contradictory.");
            }

            // Exact duplicates collapse into one entry. The result is sorted by kind (ordinal) and
            // then by local id, so Category comes before Menu, Product, Table and Variant.
            return result
                .DistinctBy(reference => (reference.Kind, reference.LocalId, reference.SyncId))
                .OrderBy(reference => reference.Kind, StringComparer.Ordinal)
                .ThenBy(reference => reference.LocalId)
                .ToArray();
        }

        /// <summary>
        /// Adds nothing when the snapshot has no after-state row for the kind.
        /// </summary>
        private static void AddAfter<T>(ICollection<OutletCatalogReference> result, string kind, T? after, Func<T, int> readId, Func<T, Guid> readSyncId)
            where T : class
        {
            if (after is not null)
            {
                result.Add(new OutletCatalogReference(kind, readId(after), readSyncId(after)));
            }
        }
    }
}
