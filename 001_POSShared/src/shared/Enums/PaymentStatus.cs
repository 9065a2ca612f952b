/*
 * Payment states start at 1, so an uninitialised zero is none of them.
 */
namespace POS.Shared.Enums;

public enum PaymentStatus { Pending = 1, PartiallyPaid = 2, Paid = 3, Cancelled = 4 }
