/*
 * Stock movement kinds start at 1, so a zero value has no member.
 */
namespace POS.Shared.Enums;

public enum StockMovementType { StockIn = 1, StockOut = 2, Adjustment = 3 }
