/*
 * Picks the category-page wording for a business profile code. The code is mapped to one of five
 * known profiles, and any other code gets generic product wording.
 */
namespace POS.Shared.Models;

/// <summary>
/// Vocabulary shown on the category page for the tenant's business profile.
/// </summary>
public sealed record ProductCategoryProfileGuide(
    string PageTitle,
    string Description,
    string Singular)
{
    /// <summary>
    /// The code is upper-cased with the invariant culture before matching, so "bakery" and "Bakery"
    /// both pick the bakery text. A null code skips the upper-casing and lands on the default arm,
    /// as does any unknown code.
    /// </summary>
    public static ProductCategoryProfileGuide For(string? profileCode) => profileCode?.ToUpperInvariant() switch
    {
        "RESTAURANT_CAFE" => new(
            "Menu categories",
            "Group dishes and drinks into the sections guests and kitchen staff see.",
            "Menu Category"),

        "BAKERY" => new(
            "Bakery categories",
            "Group cakes, breads, pastries and snacks for counter billing and stock.",
            "Bakery Category"),

        "MOBILE_ELECTRONICS" => new(
            "Device categories",
            "Group phones, accessories, spares and services for billing and stock.",
            "Device Category"),

        "GARMENTS" => new(
            "Apparel categories",
            "Group garments by department, style or collection for billing and stock.",
            "Apparel Category"),

        "STATIONERY" => new(
            "Stationery categories",
            "Group books, paper, writing and office supplies for billing and stock.",
            "Stationery Category"),

        _ => new(
            "Product categories",
            "Group products into categories and sub-categories for billing, menus and stock.",
            "Category")
    };
}
