/*
 * Minimal layout that renders the MudBlazor theme, dialog, snackbar and popover providers and then
 * the page body below them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace POS.Shared.Components.Layout
{
    public class EmptyLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // No Theme parameter is passed here, so MudThemeProvider keeps its default theme,
            // unlike the custom palette in AuthLayout.
            builder.OpenComponent<MudThemeProvider>(0);
            builder.CloseComponent();
            builder.AddMarkupContent(1, "\n");
            builder.OpenComponent<MudDialogProvider>(2);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");
            builder.OpenComponent<MudSnackbarProvider>(4);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\n");
            builder.OpenComponent<MudPopoverProvider>(6);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n\n");
            builder.AddContent(8, Body);
        }
    }
}
