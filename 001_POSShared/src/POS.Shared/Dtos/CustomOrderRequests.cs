/*
 * Defines an immutable request that carries a command identifier and an order identifier.
 */
namespace POS.Shared.Dtos;

/// <summary>
/// As a positional record, two instances are equal when both Guids match.
/// </summary>
public sealed record CustomOrderCompleteRequest(Guid CommandId, Guid OrderId);
