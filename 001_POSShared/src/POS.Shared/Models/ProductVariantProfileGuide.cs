/*
 * Supplies the display text for the product-variant setup screen, chosen by business profile code:
 * a title and description, labels and placeholders for two variant axes, a placeholder for a
 * combined variant name, quick-pick suggestions, and a sentence saying what readiness requires.
 * The record holds only strings and a list, and For builds a fresh instance on each call, with no
 * shared state.
 */
namespace POS.Shared.Models;

/// <summary>
/// Localized vocabulary shown when a tenant defines product-level sell variants.
/// </summary>
public sealed record ProductVariantProfileGuide(
    string Title,
    string Description,
    string FirstAxisLabel,
    string FirstAxisPlaceholder,
    string SecondAxisLabel,
    string SecondAxisPlaceholder,
    string VariantPlaceholder,
    IReadOnlyList<string> Suggestions,
    string ReadinessDescription)
{
    /// <summary>
    /// Upper-cases the code with the invariant culture, so "bakery" and "Bakery" both select the
    /// bakery text, but surrounding spaces are not trimmed and " BAKERY" falls to the default. Five
    /// codes have their own text: RESTAURANT_CAFE, BAKERY, MOBILE_ELECTRONICS, GARMENTS and
    /// STATIONERY; null or any other code returns the generic guide. Arguments are positional in
    /// record order: title, description, first-axis label and placeholder, second-axis label and
    /// placeholder, combined-variant placeholder, suggestions, then readiness description.
    /// Reordering them would silently swap what the screen shows.
    /// </summary>
    public static ProductVariantProfileGuide For(string? profileCode) => profileCode?.ToUpperInvariant() switch
    {
        "RESTAURANT_CAFE" => new(
            "Portions and serving options",
            "Create portions, serving sizes, preparation choices, or meal options used by Food POS.",
            "Portions / sizes", "Half, Full, Regular, Large",
            "Preparation / options", "Regular, Jain, Extra cheese",
            "Half / Full / Large",
            [
                "Half", "Full", "Regular", "Large", "Single", "Double", "Family Pack", "Combo"
            ],
            "Configure at least one food product with a portion, serving-size, or preparation variant."),

        "BAKERY" => new(
            "Weights, flavours and cake options",
            "Create weight, flavour, shape, slice, or pack variants used by bakery billing.",
            "Weights / sizes", "250g, 500g, 1kg, 2kg",
            "Flavours / shapes", "Chocolate, Vanilla, Round",
            "500g / Chocolate / Whole cake",
            [
                "250g", "500g", "1kg", "2kg", "Slice", "Whole Cake", "Chocolate", "Vanilla"
            ],
            "Configure at least one bakery product with a weight, flavour, shape, slice, or pack variant."),

        "MOBILE_ELECTRONICS" => new(
            "Models, storage and colours",
            "Create model, RAM/storage, colour, connectivity, or condition variants for device billing.",
            "Models / storage", "128GB, 256GB, 8GB+256GB",
            "Colours / options", "Black, Blue, 5G, New",
            "128GB / Black / 5G",
            [
                "64GB", "128GB", "256GB", "512GB", "4GB+64GB", "8GB+128GB", "Black", "Blue", "5G"
            ],
            "Configure at least one device or accessory with a model, storage, colour, or connectivity variant."),

        "GARMENTS" => new(
            "Sizes, colours and fits",
            "Create size, colour, fit, fabric, or style variants for fashion inventory and billing.",
            "Sizes / fits", "XS, S, M, L, XL",
            "Colours / styles", "Black, Blue, Slim Fit",
            "M / Black / Slim Fit",
            [
                "XS", "S", "M", "L", "XL", "XXL", "Black", "Blue", "Regular Fit", "Slim Fit"
            ],
            "Configure at least one garment with a size, colour, fit, fabric, or style variant."),

        "STATIONERY" => new(
            "Packs, sizes and specifications",
            "Create pack quantity, paper size, colour, ruling, or specification variants.",
            "Packs / sizes", "Single, Pack of 10, A4, A3",
            "Colours / specifications", "Blue, Black, Ruled, Plain",
            "Pack of 10 / Blue / A4",
            [
                "Single", "Pack of 5", "Pack of 10", "A4", "A3", "Blue", "Black", "Ruled", "Plain"
            ],
            "Configure at least one stationery product with a pack, size, colour, ruling, or specification variant."),

        _ => new(
            "Product variants",
            "Create size, pack, model, colour, material, or other sellable product options.",
            "Sizes / packs / models", "Small, Box of 10, Model A",
            "Colours / options", "Black, Blue, Premium",
            "Small / Black / Box of 10",
            [
                "Small", "Medium", "Large", "Single", "Pack of 5", "Pack of 10", "Black", "Blue", "Premium"
            ],
            "Configure at least one product with the size, pack, model, colour, or option variants this business sells.")
    };
}
