/*
 * Lists customers and lets the user add, edit and delete them. On start it loads the currency
 * display settings and then the full customer list into _customers, which FilteredCustomers
 * narrows in memory by the _search text. Adding and editing go through a modal dialog, and
 * deleting calls the customers API. After each successful change the list is fetched again, and
 * problems are shown as snackbar messages or through _errorMessage.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(PosMainLayout))]
public partial class CustomersPage
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;
    [Inject] private CustomersApiClient CustomersApiClient { get; set; } = null!;

    private List<CustomerDto> _customers = [];
    private string? _search;
    private string? _errorMessage;

    /// <summary>
    /// A blank or whitespace-only search matches every customer; otherwise it is a case-insensitive
    /// substring test on name, phone or email, with a null phone or email counting as no match. For
    /// example, "98" matches a phone of "9876543210".
    /// </summary>
    private IEnumerable<CustomerDto> FilteredCustomers => _customers.Where(customer =>
        string.IsNullOrWhiteSpace(_search) ||
        customer.Name.Contains(_search, StringComparison.OrdinalIgnoreCase) ||
        (customer.PhoneNumber?.Contains(_search, StringComparison.OrdinalIgnoreCase) ?? false) ||
        (customer.Email?.Contains(_search, StringComparison.OrdinalIgnoreCase) ?? false));

    protected override async Task OnInitializedAsync()
    {
        // The two loads run one after the other, so currency settings are ready before any
        // customer data arrives.
        await CurrencyDisplay.LoadAsync();
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var result = await CustomersApiClient.GetAllAsync();
        // The error is overwritten on every load, so a later load replaces any earlier message.
        _errorMessage = result.ErrorMessage;
        // A null Data becomes an empty list, so FilteredCustomers never has to handle a null
        // collection.
        _customers = result.Data ?? [];
    }

    private async Task OpenEditorAsync(CustomerUpsertDto model)
    {
        var parameters = new DialogParameters<GstBillingCustomerDialog>
        {
            { dialog => dialog.Model, model }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true,
            CloseButton = true,
            BackdropClick = false
        };

        // An empty title is passed, and clicking the backdrop cannot close the dialog, so it
        // closes only through its own buttons or the close button.
        var dialog = await DialogService.ShowAsync<GstBillingCustomerDialog>(string.Empty, parameters, options);
        var result = await dialog.Result;
        // A null result also returns here, because null != false is true; a closed dialog that
        // returns no CustomerDto counts as nothing saved.
        if (result?.Canceled != false || result.Data is not CustomerDto)
        {
            return;
        }

        // The message choice depends on Id: 0 means a new customer, and any other value is an edit
        // of an existing record.
        Snackbar.Add(model.Id == 0 ? "Customer added successfully." : "Customer updated successfully.", Severity.Success);
        await LoadAsync();
    }

    private async Task DeleteAsync(int id)
    {
        try
        {
            await CustomersApiClient.DeleteAsync(id);
            Snackbar.Add("Customer deleted.", Severity.Warning);
            // The list is reloaded only when the delete succeeds; exceptions other than the two
            // caught below are not handled here.
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to delete customer because the POS API is not reachable.", Severity.Warning);
        }
        catch (POS.Shared.Exceptions.BusinessRuleException ex)
        {
            Snackbar.Add(ex.Message, Severity.Warning);
        }
    }

    /// <summary>
    /// Copies each listed property one by one to seed the editor; any property not listed here
    /// reaches the dialog with its default value.
    /// </summary>
    private static CustomerUpsertDto ToUpsertModel(CustomerDto customer)
    {
        return new CustomerUpsertDto
        {
            Id = customer.Id,
            Name = customer.Name,
            PhoneNumber = customer.PhoneNumber,
            Email = customer.Email,
            Address = customer.Address,
            Gstin = customer.Gstin,
            LegalName = customer.LegalName,
            PlaceOfSupply = customer.PlaceOfSupply,
            CustomerCode = customer.CustomerCode,
            CustomerType = customer.CustomerType,
            ContactPerson = customer.ContactPerson,
            AlternatePhoneNumber = customer.AlternatePhoneNumber,
            VehicleNumber = customer.VehicleNumber,
            Pan = customer.Pan,
            GstRegistrationType = customer.GstRegistrationType,
            BillingAddressLine2 = customer.BillingAddressLine2,
            BillingCity = customer.BillingCity,
            BillingState = customer.BillingState,
            BillingPostalCode = customer.BillingPostalCode,
            BillingCountry = customer.BillingCountry,
            ShippingAddress = customer.ShippingAddress,
            ShippingCity = customer.ShippingCity,
            ShippingState = customer.ShippingState,
            ShippingPostalCode = customer.ShippingPostalCode,
            ShippingCountry = customer.ShippingCountry,
            CreditDays = customer.CreditDays,
            CreditLimit = customer.CreditLimit,
            BankAccountHolderName = customer.BankAccountHolderName,
            BankName = customer.BankName,
            BankBranch = customer.BankBranch,
            BankAccountNumber = customer.BankAccountNumber,
            BankAccountType = customer.BankAccountType,
            BankIfscCode = customer.BankIfscCode,
            UpiId = customer.UpiId,
            Notes = customer.Notes,
            DateOfBirth = customer.DateOfBirth,
            AnniversaryDate = customer.AnniversaryDate,
            IsActive = customer.IsActive,
        };
    }
}
