/*
 * Prices a custom order by flavour and weight. An override whose weight is equal and whose flavour
 * matches case-insensitively wins. Otherwise the price is the flavour's rate times the weight,
 * rounded. Null means neither applies.
 */
namespace POS.Shared.Dtos;

/// <summary>Exact weight+flavour price wins over the rate card multiplier.</summary>
public sealed record CustomOrderWeightPrice(string Flavour, decimal WeightKg, decimal Price);

public static class CustomOrderPricing
{
    public static decimal? Resolve(
        string flavour,
        decimal weight,
        IReadOnlyList<CustomOrderWeightPrice>? overrides,
        IReadOnlyDictionary<string, decimal>? rates)
    {
        var exact = overrides?.FirstOrDefault(x =>
            x.WeightKg == weight &&
            x.Flavour.Equals(flavour, StringComparison.OrdinalIgnoreCase));
        if (exact is not null) return exact.Price;

        var rate = rates?.FirstOrDefault(x => x.Key.Equals(flavour, StringComparison.OrdinalIgnoreCase));
        // When no key matches, FirstOrDefault returns a default pair whose Key is null. Example: a
        // rate of 10.01 times 0.5 gives 5.005, which rounds to 5.01.
        return rate is null || rate.Value.Key is null
            ? null
            : Math.Round(rate.Value.Value * weight, 2, MidpointRounding.AwayFromZero);
    }
}
