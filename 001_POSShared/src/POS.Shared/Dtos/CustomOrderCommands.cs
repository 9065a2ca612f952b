/*
 * Immutable records that carry custom-order commands, each keyed by a CommandId and an OrderId,
 * plus photo data for JSON transport.
 */
using System.Text.Json.Serialization;

namespace POS.Shared.Dtos;
/// <summary>
/// A null ExpectedUpdatedAtUtc is dropped from serialized JSON, not written as null.
/// </summary>
public sealed record CustomOrderTransitionRequest(
    Guid CommandId,
    Guid OrderId,
    string Status,
    string Note,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    DateTime? ExpectedUpdatedAtUtc = null);

/// <summary>
/// Here ExpectedUpdatedAtUtc is non-nullable, so it is always serialized.
/// </summary>
public sealed record CustomOrderQuoteRequest(
    Guid CommandId, Guid OrderId, DateTime ExpectedUpdatedAtUtc, decimal Price,
    decimal AdvanceRequired, decimal DeliveryFee, int ProductId, string AssignedTo, string Note);

/// <summary>
/// Action defaults to "Submit" when omitted.
/// </summary>
public sealed record CustomOrderProofRequest(
    Guid CommandId, Guid OrderId, string Note, IReadOnlyList<CustomOrderAttachmentInput> Attachments,
    string Action = "Submit",
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    DateTime? ExpectedUpdatedAtUtc = null);

/// <summary>
/// File content travels inline as a Base64 string.
/// </summary>
public sealed record CustomOrderPhoto(Guid Id, string FileName, string Kind, string ContentType, string ContentBase64);
