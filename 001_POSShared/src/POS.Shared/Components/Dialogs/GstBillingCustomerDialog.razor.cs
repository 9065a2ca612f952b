/*
 * Collects customer details in a MudForm and saves them through CustomersApiClient. It closes with
 * the customer the API returns, not the edited model. A failure keeps the dialog open and shows
 * the API's message or a default one.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public partial class GstBillingCustomerDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private CustomersApiClient CustomersApiClient { get; set; } = null!;

    [Parameter] public CustomerUpsertDto Model { get; set; } = new();

    private MudForm? _form;
    private bool _saving;
    private string? _errorMessage;

    private async Task SaveAsync()
    {
        // Validation is skipped while the form reference is not yet captured.
        if (_form is not null)
        {
            await _form.ValidateAsync();
            if (!_form.IsValid) return;
        }

        _saving = true;
        _errorMessage = null;
        try
        {
            var result = await CustomersApiClient.SaveAndReturnAsync(Model);
            if (!result.IsSuccess || result.Data is null)
            {
                _errorMessage = result.ErrorMessage ?? "Unable to save customer.";
                return;
            }

            MudDialog.Close(DialogResult.Ok(result.Data));
        }
        finally
        {
            // Reset in finally, so an exception from the API call does not leave the dialog stuck
            // in the saving state.
            _saving = false;
        }
    }

    private void Cancel() => MudDialog.Cancel();
}
