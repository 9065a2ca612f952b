/*
 * Defines three billing cycle names and exposes them as Commercial in Monthly, Quarterly, Annual
 * order.
 */
namespace POS.Shared.Dtos;

public static class SubscriptionBillingCycles
{
    public const string Monthly = "Monthly";
    public const string Quarterly = "Quarterly";
    public const string Annual = "Annual";

    public static IEnumerable<string> Commercial { get; } = [Monthly, Quarterly, Annual];
}
