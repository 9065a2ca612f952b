/*
 * Immutable reference and request records: a state with its cities, an order line, and an
 * attachment described by storage key, SHA-256 hash and size.
 */
namespace POS.Shared.Dtos;

/// <summary>Location reference rows and custom-order line/attachment request DTOs.</summary>
public sealed record CustomOrderLocationOption(
    string StateCode,
    string StateName,
    IReadOnlyList<string> Cities);

/// <summary>
/// The tax rate defaults to zero, and the product and variant ids are optional.
/// </summary>
public sealed record CustomOrderLineInput(
    string Description,
    decimal Quantity,
    decimal UnitPrice,
    decimal TaxRate = 0m,
    int? ProductId = null,
    int? ProductVariantId = null);

public sealed record CustomOrderAttachmentInput(
    string Kind,
    string StorageKey,
    string FileName,
    string ContentType,
    string Sha256,
    long SizeBytes,
    string ContentBase64 = "");
