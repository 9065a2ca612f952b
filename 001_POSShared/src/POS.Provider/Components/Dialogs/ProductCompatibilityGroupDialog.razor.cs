/*
 * Renders a MudBlazor dialog for creating or editing a compatibility group, a named list of
 * supported mobile models, and saves it through ProductsApiClient. The markup is built by hand in
 * BuildRenderTree, which places two render fragments, BuildDialogContent and BuildDialogActions,
 * into the MudDialog slots. The text fields write straight into Model, so Model holds the whole
 * edit state. Pressing save runs SaveAsync, which validates the name and the model list locally,
 * calls the API, and closes the dialog with the saved data only when the call succeeds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class ProductCompatibilityGroupDialog : ComponentBase
{
    /// <summary>
    /// SVG path markup passed as the Icon value of the MudIcon in the hero banner.
    /// </summary>
    private const string HeroIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 6h18V4H3c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h4v-2H3V6zm10 6H9v1.78c-.61.55-1 1.33-1 2.22s.39 1.67 1 2.22V20h4v-1.78c.61-.55 1-1.34 1-2.22s-.39-1.67-1-2.22V12zm-2 5.5c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5zM22 8h-6c-.5 0-1 .5-1 1v10c0 .5.5 1 1 1h6c.5 0 1-.5 1-1V9c0-.5-.5-1-1-1zm-1 10h-4v-8h4v8z\"/>";

    /// <summary>
    /// Scoped by class names to this dialog; it is emitted as raw markup after the dialog component
    /// on every render.
    /// </summary>
    private const string FitmentStyles =
        "<style>\n"
        + "    .fitment-editor input,.fitment-editor textarea{text-transform:uppercase}\n"
        + "    .fitment-editor{display:grid;gap:18px;min-width:min(680px,82vw)}\n"
        + "    .fitment-hero{display:flex;gap:15px;padding:18px;border-radius:18px;color:white;background:linear-gradient(135deg,#082f28,#0c6b4e 58%,#18a56f);box-shadow:0 16px 40px rgba(5,75,54,.22)}\n"
        + "    .fitment-hero>.mud-icon-root{font-size:42px}.fitment-hero span{font-size:11px;letter-spacing:.13em;font-weight:900;opacity:.78}.fitment-hero h2{margin:2px 0;font-size:24px}.fitment-hero p{margin:0;opacity:.84;font-weight:650}\n"
        + "    .fitment-grid{display:grid;grid-template-columns:1fr;gap:12px}.fitment-preview{display:flex;gap:12px;align-items:center;padding:12px 14px;border-radius:13px;background:color-mix(in srgb,var(--mud-palette-primary) 9%,var(--mud-palette-surface));border:1px solid color-mix(in srgb,var(--mud-palette-primary) 25%,var(--mud-palette-lines-default))}.fitment-preview span{color:var(--mud-palette-text-secondary)}\n"
        + "    @media(max-width:700px){.fitment-grid{grid-template-columns:1fr}.fitment-editor{min-width:0}}\n"
        + "</style>";

    /// <summary>
    /// True while the API call is in flight; it disables the save button so a second click cannot
    /// start another save.
    /// </summary>
    private bool _saving;

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private ProductsApiClient ProductsApiClient { get; set; } = null!;

    [Parameter]
    public ProductCompatibilityGroupUpsertDto Model { get; set; } = new();

    [Parameter]
    public int ProductCount { get; set; }

    /// <summary>
    /// An Id above zero means an existing group, which switches the heading, the button label and
    /// whether the usage alert may show.
    /// </summary>
    private bool IsEditing => Model.Id > 0;

    /// <summary>
    /// Uses the same separators as ValidateSupportedModels but removes case-insensitive duplicates,
    /// so "OPPO A53 / oppo a53, Realme 8i" splits into three trimmed entries and counts as 2.
    /// </summary>
    private int ModelCount => Model.SupportedModels
        .Split(['\n', '\r', ',', ';', '/'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .Count();

    private string _modelValidationMessage = string.Empty;

    /// <summary>
    /// Sequence numbers must stay constant for each source position so Blazor can diff renders. The
    /// fragments reuse one numbering range, and the styles take 68, above every number used before
    /// them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(53, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();

        builder.AddMarkupContent(68, FitmentStyles);
    }

    /// <summary>
    /// Everything sits in one fitment-editor div. Only the group-name field is inside fitment-grid,
    /// while the models field and the live count preview follow it directly in the editor.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fitment-editor");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "fitment-hero");
        builder.OpenComponent<MudIcon>(6);
        builder.AddAttribute(7, "Icon", HeroIcon);
        builder.CloseComponent();
        builder.OpenElement(9, "div");
        builder.AddMarkupContent(10, "<span>DEVICE FITMENT LIBRARY</span>");
        builder.OpenElement(11, "h2");
        builder.AddContent(12, IsEditing ? "Edit compatibility group" : "New compatibility group");
        builder.CloseElement();
        builder.OpenElement(13, "p");
        builder.AddContent(
            14,
            IsEditing
                ? "Update the shared group name and supported mobile models."
                : "Enter a supported-model list once, then reuse it across displays, glass and spare parts."
        );
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Shown only for an existing group that products already use, because saving changes the
        // compatibility of all of them.
        if (IsEditing && ProductCount > 0)
        {
            builder.OpenComponent<MudAlert>(15);
            builder.AddAttribute(16, "Severity", Severity.Info);
            builder.AddAttribute(17, "Variant", Variant.Outlined);
            builder.AddAttribute(18, "Dense", true);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(20, "This group is used by ");
                content.OpenElement(21, "strong");
                content.AddContent(22, ProductCount);
                content.AddContent(23, " product(s)");
                content.CloseElement();
                content.AddContent(24, ". Your changes will update compatibility search for all of them.");
            }));
            builder.CloseComponent();
        }

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "fitment-grid");
        builder.OpenComponent<MudTextField<string>>(27);
        builder.AddAttribute(28, "Label", "Group name");
        builder.AddAttribute(29, "Placeholder", "6.5-inch V-notch family");
        builder.AddAttribute(30, "Variant", Variant.Outlined);
        builder.AddAttribute(31, "Required", true);
        builder.AddAttribute(32, "Value", Model.Name);
        // Creating the callback with this as receiver makes the component re-render after each
        // edit, which keeps ModelCount in the preview current as the user types.
        builder.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Name = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudTextField<string>>(35);
        builder.AddAttribute(36, "Label", "Supported mobile models");
        builder.AddAttribute(37, "Placeholder", "OPPO A53 / OPPO A32 / Realme 8i");
        builder.AddAttribute(
            38,
            "HelperText",
            "Separate models with a comma (,), semicolon (;), slash (/), or a new line. Duplicates are removed automatically."
        );
        builder.AddAttribute(39, "Variant", Variant.Outlined);
        builder.AddAttribute(40, "Lines", 8);
        builder.AddAttribute(41, "Required", true);
        // The error state comes from _modelValidationMessage, which changes only when SaveAsync
        // runs, so the field shows no error until the first save attempt.
        builder.AddAttribute(42, "Error", !string.IsNullOrWhiteSpace(_modelValidationMessage));
        builder.AddAttribute(43, "ErrorText", _modelValidationMessage);
        builder.AddAttribute(44, "Value", Model.SupportedModels);
        builder.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.SupportedModels = value));
        builder.CloseComponent();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "fitment-preview");
        builder.OpenElement(49, "strong");
        builder.AddContent(50, ModelCount);
        builder.AddContent(51, " model(s)");
        builder.CloseElement();
        builder.AddMarkupContent(52, "<span>The full list stays searchable without making product names longer.</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(54);
        // Cancel closes the dialog with a cancelled result and sends nothing to the API.
        builder.AddAttribute(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        builder.AddAttribute(56, "ChildContent", (RenderFragment)(content => content.AddContent(57, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(58);
        builder.AddAttribute(59, "Disabled", _saving);
        // Because the handler is bound to this component, Blazor re-renders when SaveAsync yields
        // at its await, so the Disabled state set by _saving shows during the call.
        builder.AddAttribute(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddAttribute(65, "ChildContent", (RenderFragment)(content =>
            content.AddContent(66, IsEditing ? "Update group" : "Save group")));
        builder.CloseComponent();
    }

    private async Task SaveAsync()
    {
        // The model list is validated before the name check, so a save with a missing name still
        // marks any problem in the models field on the next render.
        _modelValidationMessage = ValidateSupportedModels(Model.SupportedModels);

        if (string.IsNullOrWhiteSpace(Model.Name))
        {
            Snackbar.Add("Enter a group name.", Severity.Warning);
            return;
        }

        if (!string.IsNullOrWhiteSpace(_modelValidationMessage))
        {
            Snackbar.Add(_modelValidationMessage, Severity.Warning);
            return;
        }

        _saving = true;

        // Model goes to the API as the user entered it; the duplicate removal shown in the preview
        // is not applied to the data sent here.
        var result = await ProductsApiClient.SaveCompatibilityGroupAsync(Model);

        _saving = false;

        // A failed call or a success without data keeps the dialog open with the user's input
        // unchanged, showing the server message or a generic one.
        if (!result.IsSuccess || result.Data is null)
        {
            Snackbar.Add(
                result.ErrorMessage ?? "Unable to save compatibility group.",
                Severity.Error
            );

            return;
        }

        // The caller receives the saved group returned by the API, not the local Model.
        MudDialog.Close(DialogResult.Ok(result.Data));
    }

    /// <summary>
    /// Returns an empty string when the input is valid, otherwise the first message that applies.
    /// The checks run in order: blank, total length, entry count, then each entry.
    /// </summary>
    private static string ValidateSupportedModels(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "Enter at least one supported mobile model.";

        if (value.Length > 8000)
            return "Supported models cannot exceed 8,000 characters.";

        var separators = new[] { '\n', '\r', ',', ';', '/' };
        var models = value.Split(separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Reached when the input holds only separators, for example ",;/", since every piece is
        // empty and removed.
        if (models.Length == 0)
            return "Enter at least one supported mobile model.";

        // Counted before duplicates are removed, so 500 entries including repeats pass but 501 do
        // not.
        if (models.Length > 500)
            return "A fitment group can contain a maximum of 500 mobile models.";

        // An entry fails if it is longer than 80 characters, has no letter or digit (such as
        // "--"), or holds a control character. A tab qualifies, while '\n' and '\r' cannot appear
        // because they are separators.
        var invalid = models.FirstOrDefault(model =>
            model.Length > 80
            || !model.Any(char.IsLetterOrDigit)
            || model.Any(char.IsControl));

        // For an overlong entry only its first 35 characters are shown, followed by an ellipsis,
        // so a 90-character entry yields a short message.
        return invalid is null
            ? string.Empty
            : invalid.Length > 80
                ? $"Model name is too long: {invalid[..Math.Min(35, invalid.Length)]}…"
                : $"Invalid mobile model entry: {invalid}";
    }
}
