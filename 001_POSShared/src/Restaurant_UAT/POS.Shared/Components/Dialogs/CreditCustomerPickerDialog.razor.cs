/*
 * Lets the user pick the customer account for a credit sale in a MudBlazor dialog, or create or
 * edit one, and closes with the chosen CustomerDto. The dialog is drawn by hand-written
 * render-tree methods: BuildRenderTree places the content and action fragments, and
 * RenderDialogContent calls the header, search, status, selection and create sections in order.
 * The autocomplete's SearchAsync filters the Customers list and sets the search fields that
 * RenderSearchStatus reads. The selection in _selected is shared by the autocomplete, the editor
 * dialog and the Continue button, which is enabled only while CanContinue holds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public class CreditCustomerPickerDialog : ComponentBase
{
    private const string WalletIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 18v1c0 1.1-.9 2-2 2H5c-1.11 0-2-.9-2-2V5c0-1.1.89-2 2-2h14c1.1 0 2 .9 2 2v1h-9c-1.11 0-2 .9-2 2v8c0 1.1.89 2 2 2h9zm-9-2h10V8H12v8zm4-2.5c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5z\"/>";
    private static readonly string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.990 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>".Replace("11.990", "11.99");
    private const string PersonSearchIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M10,12c2.21,0,4-1.79,4-4c0-2.21-1.79-4-4-4S6,5.79,6,8C6,10.21,7.79,12,10,12z M10,6c1.1,0,2,0.9,2,2c0,1.1-0.9,2-2,2 S8,9.1,8,8C8,6.9,8.9,6,10,6z\"/><path d=\"M4,18c0.22-0.72,3.31-2,6-2c0-0.7,0.13-1.37,0.35-1.99C7.62,13.91,2,15.27,2,18v2h9.54c-0.52-0.58-0.93-1.25-1.19-2H4z\"/><path d=\"M19.43,18.02C19.79,17.43,20,16.74,20,16c0-2.21-1.79-4-4-4s-4,1.79-4,4c0,2.21,1.790,4,4,4c0.74,0,1.43-0.22,2.02-0.57 c0.93,0.93,1.62,1.62,2.57,2.57L22,20.59C20.5,19.09,21.21,19.79,19.43,18.02z M16,18c-1.1,0-2-0.9-2-2c0-1.1,0.9-2,2-2s2,0.9,2,2 C18,17.1,17.1,18,16,18z\"/></g></g>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string PersonAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string ArrowForwardIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4l-1.41 1.41L16.17 11H4v2h12.17l-5.58 5.59L12 20l8-8z\"/>";
    private const string CheckCircleIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";

    /// <summary>
    /// Emitted as raw markup after the dialog in BuildRenderTree; its selectors target the class
    /// names set by the render methods below and the "credit-customer-picker" class passed to
    /// MudDialog.
    /// </summary>
    private const string PickerStyles = "<style>\r\n    .credit-customer-picker .mud-dialog-content{display:grid;gap:15px;padding:22px 24px 10px}.picker-head{display:flex;gap:13px}.picker-head>span{display:grid;place-items:center;width:48px;height:48px;border-radius:15px;background:linear-gradient(145deg,#203f32,#08754f);color:#fff;box-shadow:0 10px 24px #145b3d30}.picker-head small,.customer-main small,.credit-profile small{color:#6e7f96;font-size:10px;font-weight:900;letter-spacing:.08em}.picker-head h2{margin:1px 0;font-size:22px;color:#172238}.picker-head p{margin:0;color:#738097;font-size:12px}.customer-search-loader{display:grid;gap:5px;margin-top:-10px;color:#64776d;font-size:10px}.customer-search-empty{display:flex;align-items:center;gap:7px;margin-top:-8px;padding:8px 10px;border-radius:10px;background:#fff8ed;color:#805b18;font-size:11px}.selected-customer{display:grid;grid-template-columns:auto minmax(0,1fr) auto auto;align-items:center;gap:12px;padding:14px;border:1px solid #bfe2d3;border-radius:17px;background:linear-gradient(135deg,#f8fdfa,#edf9f4)}.customer-avatar{display:grid;place-items:center;width:46px;height:46px;border-radius:14px;background:#126541;color:#fff;font-weight:900}.customer-main,.credit-profile{display:grid;gap:2px;min-width:0}.customer-main strong{overflow:hidden;color:#173528;font-size:15px;text-overflow:ellipsis;white-space:nowrap}.customer-main span,.credit-profile span{color:#6d7e75;font-size:11px}.credit-profile{padding-left:13px;border-left:1px solid #c9ddd3}.credit-profile strong{color:#0c6948}.no-customer{display:grid;place-items:center;padding:22px;border:1px dashed #ccd6df;border-radius:15px;color:#768397;text-align:center}.no-customer strong{margin-top:6px;color:#344054}.no-customer span{font-size:11px}.create-customer{display:flex;align-items:center;justify-content:space-between;width:100%;padding:13px 14px;border:1px solid #ddd5ef;border-radius:15px;background:linear-gradient(135deg,#fcfaff,#f7f3fc);color:#4c2a70;text-align:left}.create-customer>span{display:flex;align-items:center;gap:10px}.create-customer strong,.create-customer small{display:block}.create-customer small{margin-top:2px;color:#7c708c}.credit-customer-picker .mud-dialog-actions{padding:12px 24px 20px}@media(max-width:650px){.selected-customer{grid-template-columns:auto 1fr}.credit-profile{grid-column:2;border-left:0;padding-left:0}.selected-customer .mud-button-root{grid-column:1/-1}}\r\n</style>";

    [CascadingParameter]
    IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject]
    IDialogService DialogService { get; set; } = default!;

    [Parameter]
    public CustomerDto? SelectedCustomer { get; set; }

    [Parameter]
    public List<CustomerDto> Customers { get; set; } = new();

    [Parameter]
    public bool RequireMobile { get; set; }

    /// <summary>
    /// The working selection, seeded once from SelectedCustomer in OnInitialized; a null value
    /// shows the empty panel and disables Continue.
    /// </summary>
    private CustomerDto? _selected;
    /// <summary>
    /// True only while a SearchAsync call is running, so RenderSearchStatus shows the progress bar
    /// instead of the no-match note.
    /// </summary>
    private bool _searching;
    /// <summary>
    /// Count from the last search that finished; a cancelled search leaves the earlier count in
    /// place.
    /// </summary>
    private int _lastMatchCount;
    private string _searchTerm = "";

    /// <summary>
    /// Needs a selection, plus exactly ten digits after stripping other characters when
    /// RequireMobile is set: "98765-43210" gives 10 digits and passes, while "+91 98765 43210"
    /// gives 12 and fails.
    /// </summary>
    private bool CanContinue => _selected != null && (!RequireMobile || DigitsOnly(_selected.PhoneNumber).Length == 10);

    /// <summary>
    /// Runs only on first initialisation, so a later change to SelectedCustomer from the parent
    /// does not replace the user's current choice.
    /// </summary>
    protected override void OnInitialized() => _selected = SelectedCustomer;

    /// <summary>
    /// Sequence numbers are fixed per call site and unique across all the helper methods (content
    /// uses 3–91, actions 93–105), so the renderer's diff can match frames between renders; new
    /// elements need numbers that do not collide.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "credit-customer-picker");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(92, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
        builder.AddMarkupContent(106, "\r\n\r\n");
        builder.AddMarkupContent(107, PickerStyles);
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        RenderHeader(builder);
        builder.AddMarkupContent(9, "\r\n        ");
        RenderSearchBox(builder);
        RenderSearchStatus(builder);

        // Exactly one of the selected-customer card or the "find the customer" placeholder is
        // drawn, depending on whether a customer is selected.
        if (_selected != null)
        {
            RenderSelectedCustomer(builder, _selected);
        }
        else
        {
            RenderNoCustomer(builder);
        }

        RenderCreateButton(builder);
    }

    private static void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "picker-head");
        builder.OpenElement(5, "span");
        builder.OpenComponent<MudIcon>(6);
        builder.AddComponentParameter(7, "Icon", WalletIcon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(8, "<div><small>CREDIT CUSTOMER</small><h2>Select customer account</h2><p>Search an existing customer first. Create a new account only when no match is available.</p></div>");
        builder.CloseElement();
    }

    private void RenderSearchBox(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<CustomerDto>>(10);
        builder.AddComponentParameter(11, "Value", _selected);
        // Clearing the field passes null here, which empties the selection and disables the
        // continue button.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<CustomerDto>(this, SelectCustomer));
        builder.AddComponentParameter(13, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<CustomerDto>>>(SearchAsync));
        builder.AddComponentParameter(14, "ToStringFunc", new Func<CustomerDto, string>(Label));
        builder.AddComponentParameter(15, "Label", "Search customer");
        builder.AddComponentParameter(16, "Placeholder", "Type any character from name, mobile, GSTIN, code or vehicle");
        builder.AddComponentParameter(17, "Adornment", Adornment.Start);
        builder.AddComponentParameter(18, "AdornmentIcon", SearchIcon);
        builder.AddComponentParameter(19, "Clearable", true);
        // With MinCharacters 0 and OpenOnFocus, focusing the empty box runs a search with a blank
        // term, which lists the first 30 customers.
        builder.AddComponentParameter(20, "MinCharacters", 0);
        builder.AddComponentParameter(21, "DebounceInterval", 0);
        builder.AddComponentParameter(22, "OpenOnFocus", true);
        // Matches the Take(30) in SearchAsync, so the list never holds more rows than the control
        // will show.
        builder.AddComponentParameter(23, "MaxItems", (int?)30);
        builder.AddComponentParameter(24, "CoerceText", false);
        builder.AddComponentParameter(25, "Variant", Variant.Outlined);
        builder.CloseComponent();
    }

    private void RenderSearchStatus(RenderTreeBuilder builder)
    {
        if (_searching)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "customer-search-loader");
            builder.OpenComponent<MudProgressLinear>(28);
            builder.AddComponentParameter(29, "Indeterminate", true);
            builder.AddComponentParameter(30, "Color", Color.Primary);
            builder.CloseComponent();
            builder.AddMarkupContent(31, "<span>Searching customer accounts…</span>");
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(_searchTerm) && _lastMatchCount == 0)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "customer-search-empty");
            builder.OpenComponent<MudIcon>(34);
            builder.AddComponentParameter(35, "Icon", PersonSearchIcon);
            builder.CloseComponent();
            builder.AddMarkupContent(36, " No customer matched “");
            builder.AddContent(37, _searchTerm);
            builder.AddMarkupContent(38, "”. You can create a new account below.");
            builder.CloseElement();
        }
    }

    private void RenderSelectedCustomer(RenderTreeBuilder builder, CustomerDto customer)
    {
        builder.OpenElement(39, "section");
        builder.AddAttribute(40, "class", "selected-customer");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "customer-avatar");
        builder.AddContent(43, Initials(customer.Name));
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n                ");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "customer-main");
        builder.AddMarkupContent(47, "<small>SELECTED CREDIT ACCOUNT</small>");
        builder.OpenElement(48, "strong");
        builder.AddContent(49, customer.Name);
        builder.CloseElement();
        builder.OpenElement(50, "span");
        // Blank values get readable fallbacks so the card layout keeps the same rows for partially
        // filled customers.
        builder.AddContent(51, string.IsNullOrWhiteSpace(customer.PhoneNumber) ? "Mobile not configured" : customer.PhoneNumber);
        builder.AddMarkupContent(52, " · ");
        builder.AddContent(53, string.IsNullOrWhiteSpace(customer.Gstin) ? "Non-GST" : customer.Gstin);
        builder.CloseElement();
        builder.OpenElement(54, "span");
        builder.AddContent(55, string.IsNullOrWhiteSpace(customer.VehicleNumber) ? "No vehicle mapped" : customer.VehicleNumber);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n                ");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "credit-profile");
        builder.AddMarkupContent(59, "<small>Credit terms</small>");
        builder.OpenElement(60, "strong");
        // A limit of zero or below reads as no limit; 50000 is shown with two decimals and culture
        // group separators, for example "₹50,000.00".
        builder.AddContent(61, customer.CreditLimit > 0m ? $"₹{customer.CreditLimit:N2}" : "No profile limit");
        builder.CloseElement();
        builder.OpenElement(62, "span");
        // Zero or negative credit days are shown as due on demand.
        builder.AddContent(63, customer.CreditDays > 0 ? $"{customer.CreditDays} days" : "Due on demand");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(64, "\r\n                ");

        builder.OpenComponent<MudButton>(65);
        builder.AddComponentParameter(66, "Variant", Variant.Text);
        builder.AddComponentParameter(67, "StartIcon", EditIcon);
        builder.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditSelectedAsync));
        builder.AddAttribute(69, "ChildContent", (RenderFragment)(content => content.AddContent(70, "Edit details")));
        builder.CloseComponent();

        builder.CloseElement();

        // Repeats the mobile rule from CanContinue so the user sees why the continue button is
        // disabled.
        if (RequireMobile && DigitsOnly(customer.PhoneNumber).Length != 10)
        {
            builder.OpenComponent<MudAlert>(71);
            builder.AddComponentParameter(72, "Severity", Severity.Warning);
            builder.AddComponentParameter(73, "Dense", true);
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(content => content.AddContent(75, "Add a valid 10-digit mobile number before continuing with credit.")));
            builder.CloseComponent();
        }
    }

    private static void RenderNoCustomer(RenderTreeBuilder builder)
    {
        builder.OpenElement(76, "section");
        builder.AddAttribute(77, "class", "no-customer");
        builder.OpenComponent<MudIcon>(78);
        builder.AddComponentParameter(79, "Icon", PersonSearchIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(80, "<strong>Find the customer account</strong>");
        builder.AddMarkupContent(81, "<span>Search before creating a duplicate customer.</span>");
        builder.CloseElement();
    }

    private void RenderCreateButton(RenderTreeBuilder builder)
    {
        builder.OpenElement(82, "button");
        builder.AddAttribute(83, "type", "button");
        builder.AddAttribute(84, "class", "create-customer");
        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateCustomerAsync));
        builder.OpenElement(86, "span");
        builder.OpenComponent<MudIcon>(87);
        builder.AddComponentParameter(88, "Icon", PersonAddIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(89, "<span><strong>Create new customer</strong><small>Not found? Add GST, contact, address and credit details.</small></span>");
        builder.CloseElement();
        builder.OpenComponent<MudIcon>(90);
        builder.AddComponentParameter(91, "Icon", ArrowForwardIcon);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(93);
        builder.AddComponentParameter(94, "Variant", Variant.Text);
        builder.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(96, "ChildContent", (RenderFragment)(content => content.AddContent(97, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(98);
        builder.AddComponentParameter(99, "Variant", Variant.Filled);
        builder.AddComponentParameter(100, "Color", Color.Primary);
        builder.AddComponentParameter(101, "StartIcon", CheckCircleIcon);
        builder.AddComponentParameter(102, "Disabled", !CanContinue);
        builder.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Continue));
        builder.AddAttribute(104, "ChildContent", (RenderFragment)(content => content.AddContent(105, "Use this customer")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Called by the autocomplete for each text change. It records the trimmed term and turns on
    /// the loader, then waits 120 ms on the given token; if the token is cancelled, Task.Delay
    /// throws and the finally block still clears the loader. Matching is a case-insensitive
    /// substring test over SearchText, and a blank term matches every customer.
    /// </summary>
    private async Task<IEnumerable<CustomerDto>> SearchAsync(string value, CancellationToken token)
    {
        _searchTerm = value?.Trim() ?? "";
        _searching = true;
        // InvokeAsync runs StateHasChanged on the component's dispatcher so the loader appears
        // before the wait starts.
        await InvokeAsync(StateHasChanged);

        try
        {
            await Task.Delay(120, token);

            var matches = Customers
                .Where(x => string.IsNullOrWhiteSpace(_searchTerm)
                            || SearchText(x).Contains(_searchTerm, StringComparison.OrdinalIgnoreCase))
                .Take(30)
                .ToList();

            _lastMatchCount = matches.Count;
            return matches;
        }
        finally
        {
            // Runs on success and on cancellation alike, so the loader cannot stay visible after a
            // search ends.
            _searching = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private void SelectCustomer(CustomerDto? customer) => _selected = customer;

    /// <summary>
    /// Null fields join as empty strings. Because all fields sit in one space-separated string, a
    /// term can match across the boundary between two neighbouring fields.
    /// </summary>
    private static string SearchText(CustomerDto x) =>
        string.Join(" ", x.Name, x.LegalName, x.PhoneNumber, x.Gstin, x.CustomerCode, x.VehicleNumber);

    /// <summary>
    /// Builds the text the autocomplete displays, for example "Ravi · 9876543210 · KA01AB1234",
    /// leaving out blank phone or vehicle parts along with their separators.
    /// </summary>
    private static string Label(CustomerDto? x)
    {
        if (x == null)
        {
            return "";
        }

        return x.Name
               + (string.IsNullOrWhiteSpace(x.PhoneNumber) ? "" : " · " + x.PhoneNumber)
               + (string.IsNullOrWhiteSpace(x.VehicleNumber) ? "" : " · " + x.VehicleNumber);
    }

    private async Task CreateCustomerAsync() => await OpenCustomerEditorAsync(null);

    private async Task EditSelectedAsync() => await OpenCustomerEditorAsync(_selected);

    /// <summary>
    /// Opens GstBillingCustomerDialog empty for a new customer, or filled with a copy of the given
    /// customer for editing. If the dialog is cancelled or returns anything other than a
    /// CustomerDto, nothing changes; otherwise the saved record is put into the list and selected.
    /// </summary>
    private async Task OpenCustomerEditorAsync(CustomerDto? customer)
    {
        var parameters = new DialogParameters<GstBillingCustomerDialog>();
        if (customer != null)
        {
            parameters.Add(x => x.Model, ToUpsert(customer));
        }

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true,
            CloseButton = true,
            BackdropClick = false
        };

        var title = customer == null ? "Create credit customer" : "Edit credit customer";
        var dialog = await DialogService.ShowAsync<GstBillingCustomerDialog>(title, parameters, options);
        var result = await dialog.Result;

        if (result == null || result.Canceled || result.Data is not CustomerDto saved)
        {
            return;
        }

        // Removing by Id before adding avoids a duplicate entry after an edit, though the edited
        // customer moves to the end of the list. The list is changed in place, so a caller that
        // passed this List instance sees the change.
        Customers.RemoveAll(x => x.Id == saved.Id);
        Customers.Add(saved);
        _selected = saved;
    }

    /// <summary>
    /// Reachable only while CanContinue holds, because the button is disabled otherwise; the caller
    /// receives the selected CustomerDto as the result data.
    /// </summary>
    private void Continue() => MudDialog.Close(DialogResult.Ok(_selected));

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Null becomes an empty string. char.IsDigit also accepts decimal digits from other Unicode
    /// scripts, and those count toward the ten.
    /// </summary>
    private static string DigitsOnly(string? value) => new string((value ?? "").Where(char.IsDigit).ToArray());

    /// <summary>
    /// Takes the first letter of up to two words: "ravi kumar singh" gives "RK", and a null or
    /// blank name gives an empty string.
    /// </summary>
    private static string Initials(string? value) =>
        string.Concat((value ?? "")
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(x => char.ToUpperInvariant(x[0])));

    /// <summary>
    /// Copies each field the editor needs by hand; a property added to CustomerDto reaches the edit
    /// dialog only if it is also copied here.
    /// </summary>
    private static CustomerUpsertDto ToUpsert(CustomerDto c) => new()
    {
        Id = c.Id,
        Name = c.Name,
        PhoneNumber = c.PhoneNumber,
        Email = c.Email,
        Address = c.Address,
        Gstin = c.Gstin,
        LegalName = c.LegalName,
        PlaceOfSupply = c.PlaceOfSupply,
        CustomerCode = c.CustomerCode,
        CustomerType = c.CustomerType,
        ContactPerson = c.ContactPerson,
        AlternatePhoneNumber = c.AlternatePhoneNumber,
        VehicleNumber = c.VehicleNumber,
        Pan = c.Pan,
        GstRegistrationType = c.GstRegistrationType,
        BillingAddressLine2 = c.BillingAddressLine2,
        BillingCity = c.BillingCity,
        BillingState = c.BillingState,
        BillingPostalCode = c.BillingPostalCode,
        BillingCountry = c.BillingCountry,
        ShippingAddress = c.ShippingAddress,
        ShippingCity = c.ShippingCity,
        ShippingState = c.ShippingState,
        ShippingPostalCode = c.ShippingPostalCode,
        ShippingCountry = c.ShippingCountry,
        CreditDays = c.CreditDays,
        CreditLimit = c.CreditLimit,
        BankAccountHolderName = c.BankAccountHolderName,
        BankName = c.BankName,
        BankBranch = c.BankBranch,
        BankAccountNumber = c.BankAccountNumber,
        BankAccountType = c.BankAccountType,
        BankIfscCode = c.BankIfscCode,
        UpiId = c.UpiId,
        Notes = c.Notes,
        DateOfBirth = c.DateOfBirth,
        AnniversaryDate = c.AnniversaryDate,
        IsActive = c.IsActive
    };
}
