/*
 * Edits a ProductUpsertDto in place. Lookups map the model's category, UOM and tax fields onto the
 * supplied option lists, and AddVariant seeds new variants from the product's prices. Save tidies
 * the model, validates it with data annotations and closes with the same instance. Model is the
 * caller's object, so every change made here stays visible to the caller, including Save's
 * clean-up before a failed validation.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Models;

namespace POS.Shared.Components.Dialogs;

public partial class ProductEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public ProductUpsertDto Model { get; set; } = new();
    [Parameter] public List<CategoryDto> Categories { get; set; } = new();
    [Parameter] public List<ClientTenantDto> ClientOptions { get; set; } = new();
    [Parameter] public List<OutletDto> OutletOptions { get; set; } = new();
    [Parameter] public int SelectedOutletId { get; set; }
    [Parameter] public bool IsSuperAdmin { get; set; }
    [Parameter] public List<string> VariantNames { get; set; } = new();
    [Parameter] public List<ProductUomDto> Uoms { get; set; } = new();
    [Parameter] public List<TaxRuleDto> TaxRules { get; set; } = new();
    [Parameter] public List<ProductCompatibilityGroupDto> CompatibilityGroups { get; set; } = new();
    [Parameter] public bool CanManageSharedConfiguration { get; set; } = true;
    [Parameter] public string BusinessProfileCode { get; set; } = string.Empty;

    private string? _errorMessage;

    private ProductVariantProfileGuide VariantGuide => ProductVariantProfileGuide.For(BusinessProfileCode);

    /// <summary>
    /// Falls back to a generic label when SelectedOutletId matches no outlet, for example 0.
    /// </summary>
    private string OutletLabel => OutletOptions.FirstOrDefault(outlet => outlet.Id == SelectedOutletId)?.Name ?? "Selected outlet";

    // The product's own UOM stays selectable even when the master list no longer holds it.
    private IEnumerable<ProductUomDto> UomOptions => Uoms.Any(uom => string.Equals(uom.Code, Model.Uom, StringComparison.OrdinalIgnoreCase)) || string.IsNullOrWhiteSpace(Model.Uom)
        ? Uoms.Where(uom => uom.IsActive || uom.Code == Model.Uom)
        : Uoms.Where(uom => uom.IsActive).Prepend(new ProductUomDto { Code = Model.Uom, Name = Model.Uom });

    /// <summary>
    /// Returns the first active rule whose GST percent, cess percent and GST type all match the
    /// model, with the type compared ignoring case. A model at 18 and 0 with no such rule gives 0.
    /// </summary>
    private int MatchingTaxRuleId => TaxRules.FirstOrDefault(rule => rule.IsActive
        && rule.GstPercent == Model.TaxRate
        && rule.CessPercent == Model.CessRate
        && string.Equals(rule.GstType, Model.GstType, StringComparison.OrdinalIgnoreCase))?.Id ?? 0;

    /// <summary>
    /// Child categories show as "Parent / Child"; top-level ones show by name alone.
    /// </summary>
    private string CategoryLabel(CategoryDto category) =>
        string.IsNullOrWhiteSpace(category.ParentCategoryName) ? category.Name : $"{category.ParentCategoryName} / {category.Name}";

    private string CategoryText(int categoryId) =>
        Categories.FirstOrDefault(category => category.Id == categoryId) is { } category ? CategoryLabel(category) : string.Empty;

    private void ApplyTaxRule(int ruleId)
    {
        var rule = TaxRules.FirstOrDefault(item => item.Id == ruleId);
        // An id with no rule, such as 0, leaves the tax fields unchanged.
        if (rule is null)
        {
            return;
        }

        Model.GstType = rule.GstType;
        Model.TaxRate = rule.GstPercent;
        Model.CessRate = rule.CessPercent;
    }

    private Task<IEnumerable<string>> SearchVariantNames(string? value, CancellationToken cancellationToken)
    {
        // Known names come before guide suggestions, and the case-insensitive Distinct keeps the
        // first spelling. So "Red" from VariantNames wins over "red" from the guide. At most 20
        // are returned after filtering by the trimmed text.
        var names = VariantNames.Concat(VariantGuide.Suggestions).Distinct(StringComparer.OrdinalIgnoreCase);
        if (!string.IsNullOrWhiteSpace(value))
        {
            names = names.Where(name => name.Contains(value.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        return Task.FromResult(names.Take(20));
    }

    /// <summary>
    /// New variants copy the product's prices and stock flag. Only the first variant added to an
    /// empty list is marked default.
    /// </summary>
    private void AddVariant() => Model.Variants.Add(new ProductVariantUpsertDto
    {
        PurchasePrice = Model.PurchasePrice,
        SellingPrice = Model.SellingPrice,
        TrackStock = Model.TrackStock,
        IsDefault = Model.Variants.Count == 0,
        IsActive = true
    });

    private void Save()
    {
        Model.Name = Model.Name.Trim();
        // Variants with no name are dropped before validation, so a blank row added by AddVariant
        // disappears on save.
        Model.Variants = Model.Variants.Where(variant => !string.IsNullOrWhiteSpace(variant.Name)).ToList();
        if (!Model.TrackStock)
        {
            // Without stock tracking, the tracking mode is forced to "None" whatever was chosen.
            Model.TrackingMode = "None";
        }

        var results = new List<ValidationResult>();
        // TryValidateObject checks attributes on Model's own properties only; it does not descend
        // into the variant objects.
        if (!Validator.TryValidateObject(Model, new ValidationContext(Model), results, validateAllProperties: true))
        {
            _errorMessage = string.Join(" ", results.Select(result => result.ErrorMessage));
            return;
        }

        _errorMessage = null;
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel() => MudDialog.Cancel();
}
