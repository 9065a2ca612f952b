/*
 * Edits a CategoryUpsertDto in place and returns that same instance on save. Sub-category names
 * are edited as one newline-separated text, loaded from the model at initialisation and split back
 * into a list when saving.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Models;

namespace POS.Shared.Components.Dialogs;

public partial class CategoryEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public CategoryUpsertDto Model { get; set; } = new();
    [Parameter] public List<CategoryDto> ParentOptions { get; set; } = new();
    [Parameter] public List<ClientTenantDto> ClientOptions { get; set; } = new();
    [Parameter] public List<OutletDto> OutletOptions { get; set; } = new();
    [Parameter] public bool IsSuperAdmin { get; set; }
    [Parameter] public string BusinessProfileCode { get; set; } = string.Empty;

    private string _subCategoryText = string.Empty;

    private ProductCategoryProfileGuide Guide => ProductCategoryProfileGuide.For(BusinessProfileCode);

    /// <summary>
    /// Splits on newlines, trims each entry and drops empty ones. The lines "Tops", " Skirts " and
    /// a blank line give ["Tops", "Skirts"], and the trim also strips a trailing carriage return.
    /// </summary>
    private List<string> SubCategoryNames => _subCategoryText
        .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .ToList();

    // A new entry under a parent may carry only sub-category names; the page then saves those alone.
    private bool CanSave => !string.IsNullOrWhiteSpace(Model.Name)
        || (Model.Id == 0 && Model.ParentCategoryId is > 0 && SubCategoryNames.Count > 0);

    protected override void OnInitialized() => _subCategoryText = string.Join('\n', Model.SubCategoryNames);

    private void Save()
    {
        if (!CanSave)
        {
            return;
        }

        Model.Name = Model.Name.Trim();
        // Sub-category names go out only with a new category; any non-zero Id sends an empty list.
        // Model is the caller's object, so the caller sees the trimmed name.
        Model.SubCategoryNames = Model.Id == 0 ? SubCategoryNames : new List<string>();
        MudDialog.Close(DialogResult.Ok(Model));
    }

    private void Cancel() => MudDialog.Cancel();
}
