/*
 * A Blazor dialog, with its render tree built by hand, lets a cashier choose a walk-in sale, pick
 * an existing customer from the passed-in list, or enter details for a new customer. OnInitialized
 * fills the private input fields from the customer matching SelectedCustomerId, or else from
 * PendingCustomer. As the user types, the field values filter the active customers down to at most
 * five matches; clicking a match toggles it and copies its profile into the fields. Apply closes
 * the dialog with one of three results: null for walk-in, the unchanged CustomerDto, or a
 * CustomerUpsertDto, which carries an Id when an existing customer was edited and none when the
 * customer is new. Cancel instead gives a cancelled result. Each event handler changes the fields,
 * and the EventCallback receiver is the component, so it re-renders afterwards.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public class CustomerSelectDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the MudBlazor dialog host; every exit path (walk-in, apply, cancel) closes the
    /// dialog through this instance.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// Sets the initial selection, and ToggleExisting then overwrites it as local state while the
    /// dialog is open.
    /// </summary>
    [Parameter] public int? SelectedCustomerId { get; set; }
    /// <summary>
    /// Matches shown on screen are limited to active customers, but the lookups in Apply and
    /// OnInitialized search the whole list.
    /// </summary>
    [Parameter] public List<CustomerDto> Customers { get; set; } = [];
    /// <summary>
    /// Read only in OnInitialized, where each field falls back to it separately, so a selected
    /// customer with a null field can take that field from here.
    /// </summary>
    [Parameter] public CustomerUpsertDto? PendingCustomer { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Holds digits only, at most ten of them, because every write goes through OnMobileChanged,
    /// MobileDigits or ClearSelection; ClearSelection sets it to null.
    /// </summary>
    private string _mobile = string.Empty;
    private string _name = string.Empty;
    private string? _gstin;
    private string? _legalName;
    private string? _placeOfSupply;
    private DateTime? _dateOfBirth;
    private DateTime? _anniversaryDate;
    /// <summary>
    /// The month each date picker opens on when it has no date; it is always the first day of a
    /// month, with no time part.
    /// </summary>
    private DateTime _dobPickerMonth;
    private DateTime _anniversaryPickerMonth;
    /// <summary>
    /// Client-side ten-digit mask; OnMobileChanged enforces the same limit on the server side.
    /// </summary>
    private readonly IMask _mobileMask = new PatternMask("0000000000") { CleanDelimiters = true };
    /// <summary>
    /// Lower bound for both date pickers, recomputed on every read, so it moves forward with the
    /// current day.
    /// </summary>
    private static DateTime MinimumCustomerDate => DateTime.Today.AddYears(-100).Date;

    /// <summary>
    /// Counts only the five text fields, not the dates; it controls the walk-in card highlight and
    /// whether the new-customer hint appears.
    /// </summary>
    private bool HasTypedCustomer => !string.IsNullOrWhiteSpace(_mobile) ||
                                     !string.IsNullOrWhiteSpace(_name) ||
                                     !string.IsNullOrWhiteSpace(_gstin) ||
                                     !string.IsNullOrWhiteSpace(_legalName) ||
                                     !string.IsNullOrWhiteSpace(_placeOfSupply);

    /// <summary>
    /// Null-tolerant because ClearSelection leaves _mobile as null; input such as "12-34" becomes
    /// "1234".
    /// </summary>
    private string NormalizedMobile =>
        new string((_mobile ?? string.Empty).Where(char.IsDigit).ToArray());

    /// <summary>
    /// An empty field is never an error; input with digits is an error unless exactly ten digits
    /// remain, so "98765" (five digits) is flagged.
    /// </summary>
    private bool MobileHasError => !string.IsNullOrWhiteSpace(_mobile) && !IsValidMobile;
    private string MobileErrorText => MobileHasError ? "Enter a valid 10 digit mobile number." : string.Empty;
    /// <summary>
    /// An empty mobile counts as valid so that Apply can still reach the walk-in and
    /// existing-customer paths without one.
    /// </summary>
    private bool IsValidMobile => string.IsNullOrWhiteSpace(NormalizedMobile) || NormalizedMobile.Length == 10;

    /// <summary>
    /// A customer matches when its stored phone digits contain the typed digits anywhere (typing
    /// "345" matches any number with that run), or when its name contains the trimmed typed name.
    /// The query is re-run on every access, and the first five in list order are taken.
    /// </summary>
    private IEnumerable<CustomerDto> MatchingCustomers
        => Customers.Where(customer => customer.IsActive)
            .Where(customer =>
                (!string.IsNullOrWhiteSpace(NormalizedMobile) && DigitsOnly(customer.PhoneNumber).Contains(NormalizedMobile, StringComparison.OrdinalIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(_name) && customer.Name.Contains(_name.Trim(), StringComparison.OrdinalIgnoreCase)))
            .Take(5);

    /// <summary>
    /// Shown only when nothing matches; the wording changes once at least one digit has been typed.
    /// </summary>
    private string NewCustomerHint => string.IsNullOrWhiteSpace(NormalizedMobile)
        ? "Enter mobile number to save a new customer profile."
        : $"Customer will be saved with mobile {NormalizedMobile} when the final bill is raised.";

    /// <summary>
    /// The id lookup returns null when SelectedCustomerId is null or unknown, which leaves
    /// PendingCustomer as the only source. Phone numbers keep their last ten digits, so "0012 345
    /// 678 90" becomes "1234567890".
    /// </summary>
    protected override void OnInitialized()
    {
        var selected = Customers.FirstOrDefault(customer => customer.Id == SelectedCustomerId);
        _mobile = MobileDigits(selected?.PhoneNumber ?? PendingCustomer?.PhoneNumber);
        _name = Upper(selected?.Name ?? PendingCustomer?.Name);
        _dateOfBirth = selected?.DateOfBirth?.Date ?? PendingCustomer?.DateOfBirth?.Date;
        _anniversaryDate = selected?.AnniversaryDate?.Date ?? PendingCustomer?.AnniversaryDate?.Date;
        _gstin = Upper(selected?.Gstin ?? PendingCustomer?.Gstin);
        _legalName = Upper(selected?.LegalName ?? PendingCustomer?.LegalName);
        _placeOfSupply = Upper(selected?.PlaceOfSupply ?? PendingCustomer?.PlaceOfSupply);
        // With no stored date, the birth-date picker opens 25 years back and the anniversary
        // picker 5 years back.
        _dobPickerMonth = FirstDayOfMonth(_dateOfBirth ?? DateTime.Today.AddYears(-25));
        _anniversaryPickerMonth = FirstDayOfMonth(_anniversaryDate ?? DateTime.Today.AddYears(-5));
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match frames between
    /// renders; keep them constant and increasing when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "customer-capture-dialog");

            content.OpenElement(4, "button");
            content.AddAttribute(5, "type", "button");
            // Highlighted only while nothing is selected and every text field is blank.
            content.AddAttribute(6, "class", $"walkin-card {(!SelectedCustomerId.HasValue && !HasTypedCustomer ? "active" : string.Empty)}");
            // Closes immediately with a null customer and skips Apply's validation.
            content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseWalkIn));
            content.OpenElement(8, "span");
            content.OpenComponent<MudIcon>(9);
            content.AddComponentParameter(10, "Icon", Icons.Material.Filled.DirectionsWalk);
            content.AddComponentParameter(11, "Size", Size.Small);
            content.CloseComponent();
            content.AddMarkupContent(12, "\n                    Walk-in Customer\n                ");
            content.CloseElement();
            content.AddMarkupContent(13, "<small>No mobile required</small>");
            content.CloseElement();

            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "customer-input-grid");

            content.OpenComponent<MudTextField<string>>(16);
            content.AddComponentParameter(17, "Value", _mobile);
            // Routed through OnMobileChanged so pasted text is cut down to its first ten digits,
            // whatever the mask allows.
            content.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, OnMobileChanged));
            content.AddComponentParameter(19, "Label", "Mobile number");
            content.AddComponentParameter(20, "Variant", Variant.Outlined);
            content.AddComponentParameter(21, "Margin", Margin.Dense);
            content.AddComponentParameter(22, "InputType", InputType.Telephone);
            content.AddComponentParameter(23, "InputMode", InputMode.tel);
            content.AddComponentParameter(24, "Pattern", "[0-9]*");
            content.AddComponentParameter(25, "Mask", _mobileMask);
            content.AddComponentParameter(26, "MaxLength", 10);
            // Updates on every keystroke, so the match list and the error state refresh while the
            // user types.
            content.AddComponentParameter(27, "Immediate", true);
            content.AddComponentParameter(28, "Error", MobileHasError);
            content.AddComponentParameter(29, "ErrorText", MobileErrorText);
            content.AddComponentParameter(30, "Adornment", Adornment.Start);
            content.AddComponentParameter(31, "AdornmentIcon", Icons.Material.Filled.PhoneIphone);
            content.AddComponentParameter(32, "HelperText", "Exactly 10 digits");
            content.AddComponentParameter(33, "Placeholder", "Ask mobile number");
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(34);
            content.AddComponentParameter(35, "Value", _name);
            // Upper trims only leading spaces, so a trailing space typed between words survives
            // the per-keystroke update.
            content.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _name = Upper(value); }));
            content.AddComponentParameter(37, "Label", "Name (optional)");
            content.AddComponentParameter(38, "Variant", Variant.Outlined);
            content.AddComponentParameter(39, "Margin", Margin.Dense);
            content.AddComponentParameter(40, "Immediate", true);
            content.AddComponentParameter(41, "Adornment", Adornment.Start);
            content.AddComponentParameter(42, "AdornmentIcon", Icons.Material.Filled.Badge);
            content.AddComponentParameter(43, "Placeholder", "Customer name");
            content.CloseComponent();

            content.OpenComponent<MudDatePicker>(44);
            content.AddComponentParameter(45, "Label", "DOB (optional)");
            content.AddComponentParameter(46, "Variant", Variant.Outlined);
            content.AddComponentParameter(47, "Margin", Margin.Dense);
            content.AddComponentParameter(48, "Clearable", true);
            content.AddComponentParameter(49, "Editable", true);
            content.AddComponentParameter(50, "OpenTo", OpenTo.Year);
            content.AddComponentParameter(51, "DateFormat", "dd/MM/yyyy");
            content.AddComponentParameter(52, "Placeholder", "DD/MM/YYYY");
            // Both pickers share the same range: from 100 years ago up to today, so future dates
            // cannot be picked.
            content.AddComponentParameter(53, "MinDate", (DateTime?)MinimumCustomerDate);
            content.AddComponentParameter(54, "MaxDate", (DateTime?)DateTime.Today);
            // Only the month the calendar opens on; it does not change the selected date.
            content.AddComponentParameter(55, "PickerMonth", (DateTime?)_dobPickerMonth);
            content.AddComponentParameter(56, "AdornmentIcon", Icons.Material.Filled.Cake);
            content.AddComponentParameter(57, "Date", _dateOfBirth);
            // Stored as given; Apply and the change check reduce it to .Date before use.
            content.AddComponentParameter(58, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _dateOfBirth = value));
            content.CloseComponent();

            content.OpenComponent<MudDatePicker>(59);
            content.AddComponentParameter(60, "Label", "Anniversary (optional)");
            content.AddComponentParameter(61, "Variant", Variant.Outlined);
            content.AddComponentParameter(62, "Margin", Margin.Dense);
            content.AddComponentParameter(63, "Clearable", true);
            content.AddComponentParameter(64, "Editable", true);
            content.AddComponentParameter(65, "OpenTo", OpenTo.Year);
            content.AddComponentParameter(66, "DateFormat", "dd/MM/yyyy");
            content.AddComponentParameter(67, "Placeholder", "DD/MM/YYYY");
            content.AddComponentParameter(68, "MinDate", (DateTime?)MinimumCustomerDate);
            content.AddComponentParameter(69, "MaxDate", (DateTime?)DateTime.Today);
            content.AddComponentParameter(70, "PickerMonth", (DateTime?)_anniversaryPickerMonth);
            content.AddComponentParameter(71, "AdornmentIcon", Icons.Material.Filled.Favorite);
            content.AddComponentParameter(72, "Date", _anniversaryDate);
            content.AddComponentParameter(73, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _anniversaryDate = value));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(74);
            content.AddComponentParameter(75, "Value", _gstin);
            content.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _gstin = Upper(value); }));
            content.AddComponentParameter(77, "Label", "GSTIN (optional)");
            content.AddComponentParameter(78, "Variant", Variant.Outlined);
            content.AddComponentParameter(79, "Margin", Margin.Dense);
            content.AddComponentParameter(80, "Immediate", true);
            content.AddComponentParameter(81, "Adornment", Adornment.Start);
            content.AddComponentParameter(82, "AdornmentIcon", Icons.Material.Filled.ReceiptLong);
            content.AddComponentParameter(83, "Placeholder", "For B2B tax invoice");
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(84);
            content.AddComponentParameter(85, "Value", _legalName);
            content.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _legalName = Upper(value); }));
            content.AddComponentParameter(87, "Label", "Legal name (optional)");
            content.AddComponentParameter(88, "Variant", Variant.Outlined);
            content.AddComponentParameter(89, "Margin", Margin.Dense);
            content.AddComponentParameter(90, "Immediate", true);
            content.AddComponentParameter(91, "Adornment", Adornment.Start);
            content.AddComponentParameter(92, "AdornmentIcon", Icons.Material.Filled.Business);
            content.AddComponentParameter(93, "Placeholder", "Registered business name");
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(94);
            content.AddComponentParameter(95, "Value", _placeOfSupply);
            content.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _placeOfSupply = Upper(value); }));
            content.AddComponentParameter(97, "Label", "Place of supply (optional)");
            content.AddComponentParameter(98, "Variant", Variant.Outlined);
            content.AddComponentParameter(99, "Margin", Margin.Dense);
            content.AddComponentParameter(100, "Immediate", true);
            content.AddComponentParameter(101, "Adornment", Adornment.Start);
            content.AddComponentParameter(102, "AdornmentIcon", Icons.Material.Filled.Place);
            content.AddComponentParameter(103, "Placeholder", "State or location");
            content.CloseComponent();

            content.CloseElement();

            // The match list takes priority; the hint appears only when something is typed and no
            // active customer matches.
            if (MatchingCustomers.Any())
            {
                content.OpenElement(104, "div");
                content.AddAttribute(105, "class", "customer-match-list");
                content.AddMarkupContent(106, "<div class=\"customer-match-title\">Matches</div>");
                foreach (var customer in MatchingCustomers)
                {
                    // Marks the match that currently holds the selection, so its button reads
                    // "Selected" and clicking it again clears the selection.
                    var isSelected = SelectedCustomerId == customer.Id;
                    content.OpenElement(107, "button");
                    content.AddAttribute(108, "type", "button");
                    content.AddAttribute(109, "class", $"customer-match {(isSelected ? "active" : string.Empty)}");
                    // The foreach variable is fresh on each iteration, so each button's lambda
                    // toggles its own customer.
                    content.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleExisting(customer)));
                    content.OpenElement(111, "span");
                    content.OpenElement(112, "strong");
                    content.AddContent(113, customer.Name);
                    content.CloseElement();
                    content.OpenElement(114, "small");
                    // Shows the phone, or "No mobile", plus the GSTIN when one is stored.
                    content.AddContent(115, CustomerMatchMeta(customer));
                    content.CloseElement();
                    content.CloseElement();
                    content.OpenElement(116, "em");
                    content.AddContent(117, $"{customer.InvoiceCount} bills");
                    content.CloseElement();
                    if (isSelected)
                    {
                        content.AddMarkupContent(118, "<b>Selected</b>");
                    }
                    else
                    {
                        content.AddMarkupContent(119, "<b>Select</b>");
                    }
                    content.CloseElement();
                }
                content.CloseElement();
            }
            else if (HasTypedCustomer)
            {
                content.OpenElement(120, "div");
                content.AddAttribute(121, "class", "customer-new-hint");
                content.OpenComponent<MudIcon>(122);
                content.AddComponentParameter(123, "Icon", Icons.Material.Filled.PersonAdd);
                content.AddComponentParameter(124, "Size", Size.Small);
                content.CloseComponent();
                content.OpenElement(125, "span");
                content.AddContent(126, NewCustomerHint);
                content.CloseElement();
                content.CloseElement();
            }

            content.CloseElement();
        }));
        // Cancel goes through MudDialog.Cancel, which is distinct from the walk-in result of
        // Ok(null), so callers can tell the two apart.
        __builder.AddAttribute(127, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(128);
            actions.AddComponentParameter(129, "Variant", Variant.Text);
            actions.AddComponentParameter(130, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(131, "ChildContent", (RenderFragment)(text => text.AddContent(132, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(133);
            actions.AddComponentParameter(134, "Variant", Variant.Outlined);
            actions.AddComponentParameter(135, "Color", Color.Primary);
            // The same walk-in shortcut as the card at the top of the dialog content.
            actions.AddComponentParameter(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UseWalkIn));
            actions.AddAttribute(137, "ChildContent", (RenderFragment)(text => text.AddContent(138, "Walk-in")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(139);
            actions.AddComponentParameter(140, "Variant", Variant.Filled);
            actions.AddComponentParameter(141, "Color", Color.Primary);
            // Apply validates the input and chooses between the existing-customer, walk-in and
            // new-customer results.
            actions.AddComponentParameter(142, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
            actions.AddAttribute(143, "ChildContent", (RenderFragment)(text => text.AddContent(144, "Apply")));
            actions.CloseComponent();
        }));
        __builder.CloseComponent();

        // Emitted as raw markup after the dialog component; the class names here must match those
        // set on the elements above.
        __builder.AddMarkupContent(145, """
<style>
    .customer-capture-dialog {
        display: flex;
        min-width: min(430px, 86vw);
        flex-direction: column;
        gap: 12px;
    }

    .walkin-card,
    .customer-match {
        width: 100%;
        border: 1px solid rgba(15, 23, 42, 0.08);
        background: #fff;
        color: #0f172a;
        text-align: left;
    }

    .walkin-card {
        cursor: pointer;
    }

    .walkin-card {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        min-height: 48px;
        padding: 0 14px;
        border-radius: 14px;
        font-weight: 900;
    }

    .walkin-card span {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        color: #0f766e;
    }

    .walkin-card small {
        color: #64748b;
        font-weight: 800;
    }

    .walkin-card.active,
    .customer-match.active {
        border-color: rgba(15, 118, 110, 0.25);
        background: rgba(240, 253, 250, 0.9);
        box-shadow: 0 10px 22px rgba(15, 118, 110, 0.08);
    }

    .customer-input-grid {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 10px;
    }

    .customer-match-list {
        display: flex;
        max-height: 190px;
        flex-direction: column;
        gap: 7px;
        overflow: auto;
    }

    .customer-match-title {
        color: #0f766e;
        font-size: 0.68rem;
        font-weight: 900;
        letter-spacing: 0.08em;
        text-transform: uppercase;
    }

    .customer-match {
        display: grid;
        grid-template-columns: minmax(0, 1fr) auto auto;
        align-items: center;
        gap: 10px;
        padding: 10px 12px;
        border-radius: 13px;
        cursor: pointer;
    }

    .customer-match span,
    .customer-match strong,
    .customer-match small {
        display: block;
        min-width: 0;
    }

    .customer-match strong {
        overflow: hidden;
        font-size: 0.86rem;
        font-weight: 900;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .customer-match small,
    .customer-match em {
        color: #64748b;
        font-size: 0.72rem;
        font-style: normal;
        font-weight: 800;
    }

    .customer-match b {
        justify-self: end;
        color: #0f766e;
        font-size: 0.68rem;
        font-weight: 900;
    }

    .customer-match.active b {
        color: #059669;
    }

    .customer-new-hint {
        display: flex;
        align-items: center;
        gap: 8px;
        padding: 10px 12px;
        border-radius: 13px;
        background: #eff6ff;
        color: #1e40af;
        font-size: 0.76rem;
        font-weight: 800;
    }

    @media (max-width: 640px) {
        .customer-capture-dialog {
            min-width: 0;
        }

        .customer-input-grid {
            grid-template-columns: 1fr;
        }

        .customer-match {
            grid-template-columns: minmax(0, 1fr) auto;
        }

        .customer-match em,
        .customer-match b {
            display: none;
        }
    }
</style>
""");
    }

    /// <summary>
    /// Replaces every field with the customer's stored values, with no PendingCustomer fallback,
    /// and resets both picker months as OnInitialized does.
    /// </summary>
    private void SelectExisting(CustomerDto customer)
    {
        SelectedCustomerId = customer.Id;
        _mobile = MobileDigits(customer.PhoneNumber);
        _name = Upper(customer.Name);
        _dateOfBirth = customer.DateOfBirth?.Date;
        _anniversaryDate = customer.AnniversaryDate?.Date;
        _gstin = Upper(customer.Gstin);
        _legalName = Upper(customer.LegalName);
        _placeOfSupply = Upper(customer.PlaceOfSupply);
        _dobPickerMonth = FirstDayOfMonth(_dateOfBirth ?? DateTime.Today.AddYears(-25));
        _anniversaryPickerMonth = FirstDayOfMonth(_anniversaryDate ?? DateTime.Today.AddYears(-5));
    }

    /// <summary>
    /// Clicking the selected match again deselects it and clears all fields instead of selecting it
    /// again.
    /// </summary>
    private void ToggleExisting(CustomerDto customer)
    {
        if (SelectedCustomerId == customer.Id)
        {
            ClearSelection();
            return;
        }

        SelectExisting(customer);
    }

    /// <summary>
    /// Text fields become null rather than empty; Upper, NormalizedMobile and the change check all
    /// coalesce null. With everything blank, no match is listed and the walk-in card lights up
    /// again.
    /// </summary>
    private void ClearSelection()
    {
        SelectedCustomerId = null;
        _mobile = null!;
        _name = null!;
        _dateOfBirth = null;
        _anniversaryDate = null;
        _gstin = null;
        _legalName = null;
        _placeOfSupply = null;
        _dobPickerMonth = FirstDayOfMonth(DateTime.Today.AddYears(-25));
        _anniversaryPickerMonth = FirstDayOfMonth(DateTime.Today.AddYears(-5));
    }

    /// <summary>
    /// A successful result with a null CustomerDto stands for walk-in; callers must not treat it as
    /// a cancel.
    /// </summary>
    private void UseWalkIn()
        => MudDialog.Close(DialogResult.Ok<CustomerDto?>(null));

    /// <summary>
    /// Checks run in order: mobile validity, existing customer, fully blank input, then new
    /// customer. The two info and warning exits leave the dialog open.
    /// </summary>
    private void Apply()
    {
        if (!IsValidMobile)
        {
            Snackbar.Add("Enter a valid 10 digit mobile number.", Severity.Warning);
            return;
        }

        // Without a selection, a customer is found only by an exact match of all stored phone
        // digits against a full ten-digit input. A stored "98765 43210" matches "9876543210", but
        // a stored number with extra digits does not. Neither lookup checks IsActive.
        var selected = SelectedCustomerId.HasValue
            ? Customers.FirstOrDefault(customer => customer.Id == SelectedCustomerId.Value)
            : Customers.FirstOrDefault(customer => NormalizedMobile.Length == 10 && DigitsOnly(customer.PhoneNumber) == NormalizedMobile);

        if (selected is not null)
        {
            // If any field differs, an upsert with the existing Id is returned; if nothing
            // differs, the original DTO is returned unchanged.
            if (HasExistingCustomerProfileChanges(selected))
            {
                // Blank text inputs keep the stored values, while the dates are taken from the
                // dialog even when null, so clearing a date in the picker clears it on the saved
                // profile. Email and Address are copied through unchanged.
                MudDialog.Close(DialogResult.Ok(new CustomerUpsertDto
                {
                    Id = selected.Id,
                    Name = string.IsNullOrWhiteSpace(_name) ? Upper(selected.Name) : Upper(_name),
                    PhoneNumber = string.IsNullOrWhiteSpace(NormalizedMobile) ? selected.PhoneNumber : NormalizedMobile,
                    Email = selected.Email,
                    Address = selected.Address,
                    DateOfBirth = _dateOfBirth?.Date,
                    AnniversaryDate = _anniversaryDate?.Date,
                    Gstin = string.IsNullOrWhiteSpace(_gstin) ? selected.Gstin : _gstin.Trim().ToUpperInvariant(),
                    LegalName = string.IsNullOrWhiteSpace(_legalName) ? Upper(selected.LegalName) : Upper(_legalName),
                    PlaceOfSupply = string.IsNullOrWhiteSpace(_placeOfSupply) ? Upper(selected.PlaceOfSupply) : Upper(_placeOfSupply),
                    IsActive = selected.IsActive
                }));
                return;
            }

            MudDialog.Close(DialogResult.Ok(selected));
            return;
        }

        // Nothing usable was entered (GSTIN and the other fields alone do not count), so the
        // result is the same as choosing walk-in.
        if (string.IsNullOrWhiteSpace(NormalizedMobile) && string.IsNullOrWhiteSpace(_name))
        {
            UseWalkIn();
            return;
        }

        // A new profile needs a mobile number; a name alone keeps the dialog open with a prompt.
        if (string.IsNullOrWhiteSpace(NormalizedMobile))
        {
            Snackbar.Add("Mobile number is required to save a new customer. Use Walk-in if the customer does not share it.", Severity.Info);
            return;
        }

        // The result has no Id, so it describes a new customer. A missing name becomes "CUSTOMER "
        // plus the mobile, for example "CUSTOMER 1234567890".
        MudDialog.Close(DialogResult.Ok(new CustomerUpsertDto
        {
            Name = string.IsNullOrWhiteSpace(_name) ? $"CUSTOMER {NormalizedMobile}" : Upper(_name),
            PhoneNumber = NormalizedMobile,
            DateOfBirth = _dateOfBirth?.Date,
            AnniversaryDate = _anniversaryDate?.Date,
            Gstin = _gstin?.Trim().ToUpperInvariant(),
            LegalName = UpperOrNull(_legalName),
            PlaceOfSupply = UpperOrNull(_placeOfSupply),
            IsActive = true
        }));
    }

    /// <summary>
    /// Text fields are compared trimmed and case-insensitively, with null treated as empty, except
    /// that the stored Name is used as is. The mobile is compared by its last ten stored digits,
    /// and dates by day only. A blank input against a stored value counts as a change.
    /// </summary>
    private bool HasExistingCustomerProfileChanges(CustomerDto customer)
    {
        if (!string.Equals((_name ?? string.Empty).Trim(), customer.Name, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(NormalizedMobile, MobileDigits(customer.PhoneNumber), StringComparison.Ordinal) ||
            !string.Equals((_gstin ?? string.Empty).Trim(), customer.Gstin ?? string.Empty, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals((_legalName ?? string.Empty).Trim(), customer.LegalName ?? string.Empty, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals((_placeOfSupply ?? string.Empty).Trim(), customer.PlaceOfSupply ?? string.Empty, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Compares the day only, so a time part picked up from the picker cannot register as a
        // change.
        var dob = _dateOfBirth?.Date;
        var customerDob = customer.DateOfBirth?.Date;
        if (dob != customerDob)
        {
            return true;
        }

        var anniversary = _anniversaryDate?.Date;
        var customerAnniversary = customer.AnniversaryDate?.Date;
        return anniversary != customerAnniversary;
    }

    /// <summary>
    /// Closes with a cancelled result.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();
    /// <summary>
    /// Keeps the first ten digits of the input, whereas MobileDigits keeps the last ten of a stored
    /// number; "98-765-43210x" becomes "9876543210".
    /// </summary>
    private void OnMobileChanged(string value)
        => _mobile = new string((value ?? string.Empty).Where(char.IsDigit).Take(10).ToArray());
    /// <summary>
    /// Null becomes an empty string; only leading whitespace is trimmed, so values stay editable
    /// while typing.
    /// </summary>
    private static string Upper(string? value) => (value ?? string.Empty).TrimStart().ToUpperInvariant();
    /// <summary>
    /// Fully trims the value and returns null for blank input, so optional fields on a new customer
    /// are sent as null rather than empty.
    /// </summary>
    private static string? UpperOrNull(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim().ToUpperInvariant();

    private static string DigitsOnly(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());
    /// <summary>
    /// Keeps the last ten digits, so a stored number with a prefix still loads as a ten-digit
    /// mobile; shorter numbers pass through unchanged.
    /// </summary>
    private static string MobileDigits(string? phoneNumber) => new(DigitsOnly(phoneNumber).TakeLast(10).ToArray());
    private static string DisplayPhone(string? phoneNumber) => string.IsNullOrWhiteSpace(phoneNumber) ? "No mobile" : phoneNumber;
    /// <summary>
    /// Builds the secondary line of a match button; the GSTIN part is appended only when the
    /// customer has one.
    /// </summary>
    private static string CustomerMatchMeta(CustomerDto customer)
        => string.IsNullOrWhiteSpace(customer.Gstin)
            ? DisplayPhone(customer.PhoneNumber)
            : $"{DisplayPhone(customer.PhoneNumber)} | GSTIN {customer.Gstin}";
    /// <summary>
    /// Drops the day and time so the picker opens at the start of the month.
    /// </summary>
    private static DateTime FirstDayOfMonth(DateTime value)
        => new(value.Year, value.Month, 1);
}
