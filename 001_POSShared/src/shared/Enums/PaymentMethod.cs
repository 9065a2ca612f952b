/*
 * Payment methods start at 1, so a default zero matches no member.
 */
namespace POS.Shared.Enums;

public enum PaymentMethod { Cash = 1, Card = 2, Upi = 3, Credit = 4, Split = 5 }
