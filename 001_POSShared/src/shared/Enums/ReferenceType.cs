/*
 * Reference kinds are numbered 1 to 5, so default zero names none.
 */
namespace POS.Shared.Enums;

public enum ReferenceType { ManualAdjustment = 1, Invoice = 2, Purchase = 3, Return = 4, Transfer = 5 }
