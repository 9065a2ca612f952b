/*
 * Pairs an optional earlier account state with the account's current state.
 */
using POS.Shared.Entities;
namespace POS.Shared.Dtos;
public sealed record OutletAccountSnapshotDto(FinancialAccount? Before, FinancialAccount After);
