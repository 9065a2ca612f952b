/*
 * Renders a stock-transfer screen where the user picks a working outlet, dispatches stock along a
 * saved route, and confirms receipt of incoming transfers. Users with the owner or super-admin
 * role can also create item mappings (routes) between two outlets. The page is built by hand in
 * BuildRenderTree, with small helpers that wrap each element in a region. Startup checks the role,
 * loads the outlets, picks the first one and calls Load, which fetches that outlet's routes and
 * one page of transfers. Each action handler sets _busy, calls InventoryApiClient, writes _error
 * on failure and calls Load again on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
namespace POS.Shared.Components.Pages;
/// <summary>
/// The page is served at this route only to authenticated users and is rendered inside
/// PosMainLayout.
/// </summary>
[Route("/outlet-stock-transfers")]
[Authorize]
[Microsoft.AspNetCore.Components.Layout(typeof(POS.Shared.Components.Layout.PosMainLayout))]
public class OutletStockTransfersPage : ComponentBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IClientAuthService Auth { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerApi { get; set; } = default!;
    [Inject] private InventoryApiClient Api { get; set; } = default!;

    /// <summary>
    /// An _outlet of 0 means no working outlet, and Load then does nothing. While _busy is true,
    /// every action button is disabled. A non-blank _error is shown as a warning alert.
    /// </summary>
    private int _outlet; private bool _busy; private bool _mappingOpen; private bool _canConfigure; private string? _error;
    /// <summary>
    /// These hold positions in _sourceChoices and _destinationChoices, not product ids. -1 means no
    /// item is chosen, and SaveMapping rejects any value outside the list.
    /// </summary>
    private int _sourceChoice = -1; private int _destinationChoice = -1;
    /// <summary>
    /// _page is 1-based and is sent to the transfers endpoint. _serials keeps the raw multi-line
    /// text until Dispatch splits it.
    /// </summary>
    private int _page = 1; private string _serials = "", _batch = "";
    /// <summary>
    /// _outlets feeds the working-outlet select. _configurationOutlets comes from a separate
    /// endpoint and is used only in the mapping panel.
    /// </summary>
    private List<OutletStockOutletDto> _outlets = new(), _configurationOutlets = new();
    private List<OutletStockChoiceDto> _sourceChoices = new(), _destinationChoices = new();
    private List<OutletStockRouteDto> _routes = new();
    private List<OutletStockTransferView> _transfers = new();
    /// <summary>
    /// The select fields fill in the outlet ids and the text field fills in the label. SaveMapping
    /// copies product and variant from the chosen items just before sending, and the object is
    /// replaced with a new one after a successful save.
    /// </summary>
    private OutletStockRouteDto _mapping = new();
    /// <summary>
    /// The dispatch form binds straight to this request. It is replaced with a new one when the
    /// outlet changes or a dispatch succeeds, which clears the chosen route and quantity.
    /// </summary>
    private OutletStockDispatchRequest _dispatch = new();
    /// <summary>
    /// Finds the selected route in _routes and returns its tracking mode. It is null when no route
    /// is chosen or the chosen id is no longer in _routes after a reload. It decides which extra
    /// fields render and how Dispatch builds Units.
    /// </summary>
    private string? DispatchMode => _routes.FirstOrDefault(x => x.Id == _dispatch.RouteId)?.TrackingMode;

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff consistently between renders.
    /// Content built inside a helper or a loop uses a region, which restarts numbering at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Stock transfers | GaldaNo")));
        builder.CloseComponent();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pa-4");
        builder.AddMarkupContent(6, "<h1>Dispatch and receive stock</h1>");
        builder.AddMarkupContent(7, "<p>Dispatch removes stock from the source. Confirm receipt only when the goods arrive. Transfers remain in transit until the destination confirms them.</p>");
        // Load sets _error to null before its calls, so a successful refresh removes an earlier
        // warning.
        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<MudAlert>(8);
            builder.AddComponentParameter(9, "Severity", Severity.Warning);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddContent(11, _error)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudSelect<int>>(12);
        builder.AddComponentParameter(13, "Value", _outlet);
        // Choosing an outlet goes through SelectOutlet, which resets the dispatch form and the
        // page and then reloads.
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<int>(this, SelectOutlet));
        builder.AddComponentParameter(15, "Label", "Working outlet");
        builder.AddComponentParameter(16, "Variant", Variant.Outlined);
        builder.AddComponentParameter(17, "Class", "my-3");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b =>
        {
            // Every item reuses sequence 19. This works because AddSelectItem wraps each item in
            // its own region.
            foreach (var outlet in _outlets)
                AddSelectItem(b, 19, outlet.Id, c => c.AddContent(0, outlet.Name));
        }));
        builder.CloseComponent();

        AddButton(builder, 24, EventCallback.Factory.Create<MouseEventArgs>(this, Load), _busy, "Refresh transfers");
        // _canConfigure is set once at startup from the user's role.
        if (_canConfigure)
            AddButton(builder, 29, EventCallback.Factory.Create<MouseEventArgs>(this, OpenMapping), _busy, "Configure item mapping (online)");

        if (_mappingOpen)
        {
            builder.OpenComponent<MudPaper>(34);
            builder.AddComponentParameter(35, "Class", "pa-4 my-3");
            builder.AddComponentParameter(36, "Outlined", true);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(38, "<h2>Configure a reusable item mapping</h2>");
                b.AddMarkupContent(39, "<p>Choose matching source and destination items with the same unit of measure. Accepted mappings synchronize to both outlets and can then be used offline.</p>");

                b.OpenComponent<MudSelect<int>>(40);
                b.AddComponentParameter(41, "Value", _mapping.SourceOutletId);
                b.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<int>(this, SelectMappingSource));
                b.AddComponentParameter(43, "Label", "Source outlet");
                b.AddAttribute(44, "ChildContent", (RenderFragment)(c =>
                {
                    foreach (var outlet in _configurationOutlets)
                        AddSelectItem(c, 45, outlet.Id, d => d.AddContent(0, outlet.Name));
                }));
                b.CloseComponent();

                b.OpenComponent<MudSelect<int>>(50);
                b.AddComponentParameter(51, "Value", _mapping.DestinationOutletId);
                b.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<int>(this, SelectMappingDestination));
                b.AddComponentParameter(53, "Label", "Destination outlet");
                b.AddAttribute(54, "ChildContent", (RenderFragment)(c =>
                {
                    // Leaves out the outlet already chosen as source, so the same outlet cannot be
                    // picked at both ends of a mapping.
                    foreach (var outlet in _configurationOutlets.Where(x => x.Id != _mapping.SourceOutletId))
                        AddSelectItem(c, 55, outlet.Id, d => d.AddContent(0, outlet.Name));
                }));
                b.CloseComponent();

                b.OpenComponent<MudSelect<int>>(60);
                b.AddComponentParameter(61, "Label", "Source item");
                // The select value is an index into _sourceChoices. SelectMappingSource refills
                // that list and resets the index to -1 whenever the source outlet changes.
                b.AddComponentParameter(62, "Value", _sourceChoice);
                b.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _sourceChoice = value));
                b.AddAttribute(64, "ChildContent", (RenderFragment)(c =>
                {
                    for (var i = 0; i < _sourceChoices.Count; i++)
                    {
                        // Copies the loop variable because the item lambda runs later during
                        // rendering. Capturing i directly would read its final value,
                        // _sourceChoices.Count, and index past the end.
                        var index = i;
                        AddSelectItem(c, 65, index, d =>
                        {
                            d.AddContent(0, _sourceChoices[index].Label);
                            d.AddContent(1, " (");
                            d.AddContent(2, _sourceChoices[index].Uom);
                            d.AddContent(3, ")");
                        });
                    }
                }));
                b.CloseComponent();

                b.OpenComponent<MudSelect<int>>(73);
                b.AddComponentParameter(74, "Label", "Destination item");
                b.AddComponentParameter(75, "Value", _destinationChoice);
                b.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _destinationChoice = value));
                b.AddAttribute(77, "ChildContent", (RenderFragment)(c =>
                {
                    for (var i = 0; i < _destinationChoices.Count; i++)
                    {
                        // Copied for the same reason as the source loop, so each item's lambda
                        // reads its own position.
                        var index = i;
                        AddSelectItem(c, 78, index, d =>
                        {
                            d.AddContent(0, _destinationChoices[index].Label);
                            d.AddContent(1, " (");
                            d.AddContent(2, _destinationChoices[index].Uom);
                            d.AddContent(3, ")");
                        });
                    }
                }));
                b.CloseComponent();

                AddTextField(b, 86, "Mapping name", 160, null, _mapping.Label, value => _mapping.Label = value);
                AddButton(b, 92, EventCallback.Factory.Create<MouseEventArgs>(this, SaveMapping), _busy, "Save mapping", Color.Primary);
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudPaper>(98);
        builder.AddComponentParameter(99, "Class", "pa-4 my-3");
        builder.AddComponentParameter(100, "Outlined", true);
        builder.AddAttribute(101, "ChildContent", (RenderFragment)(b =>
        {
            b.AddMarkupContent(102, "<h2>Dispatch stock</h2>");

            b.OpenComponent<MudSelect<Guid>>(103);
            b.AddComponentParameter(104, "Label", "Destination and item mapping");
            b.AddComponentParameter(105, "Value", _dispatch.RouteId);
            b.AddComponentParameter(106, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => _dispatch.RouteId = value));
            b.AddAttribute(107, "ChildContent", (RenderFragment)(c =>
            {
                // Only routes that start at the working outlet are offered, because dispatch
                // always removes stock from _outlet.
                foreach (var route in _routes.Where(x => x.SourceOutletId == _outlet))
                    AddSelectItem(c, 108, route.Id, d =>
                    {
                        d.AddContent(0, route.Label);
                        d.AddMarkupContent(1, " · ");
                        d.AddContent(2, route.Uom);
                    });
            }));
            b.CloseComponent();

            b.OpenComponent<MudNumericField<int>>(115);
            // Min 1 limits the numeric field only. Dispatch itself does not check the quantity
            // before sending.
            b.AddComponentParameter(116, "Min", 1);
            b.AddComponentParameter(117, "Label", "Quantity dispatched");
            b.AddComponentParameter(118, "Value", _dispatch.Quantity);
            b.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _dispatch.Quantity = value));
            b.CloseComponent();

            // Serial routes take one serial per line, and batch routes take an existing batch
            // number. Other modes, or no route at all, show neither field.
            if (DispatchMode == "Serial")
            {
                AddTextField(b, 120, "Serial numbers (one per line)", null, 4, _serials, value => _serials = value);
            }
            else if (DispatchMode == "Batch")
            {
                AddTextField(b, 125, "Existing batch number", 80, null, _batch, value => _batch = value);
                b.AddMarkupContent(131, "<p>The batch cost and dates travel with the goods. Only unreserved stock can be dispatched.</p>");
            }
            AddTextField(b, 132, "Dispatch note", 200, null, _dispatch.Reason, value => _dispatch.Reason = value);
            AddButton(b, 138, EventCallback.Factory.Create<MouseEventArgs>(this, Dispatch),
                _busy || _outlet <= 0 || _dispatch.RouteId == Guid.Empty, "Confirm dispatch", Color.Primary, Variant.Filled, "mt-3");
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(147, "<h2>Recent transfers</h2>");
        builder.OpenComponent<MudTable<OutletStockTransferView>>(148);
        builder.AddComponentParameter(149, "Items", _transfers);
        builder.AddComponentParameter(150, "Dense", true);
        builder.AddComponentParameter(151, "Hover", true);
        // Next is disabled when fewer than 50 rows came back, so a short page is treated as the
        // last one.
        builder.AddComponentParameter(152, "RowsPerPage", 50);
        builder.AddComponentParameter(153, "HeaderContent", (RenderFragment)(b =>
        {
            AddWithContent<MudTh>(b, 154, c => c.AddContent(0, "Dispatched"));
            AddWithContent<MudTh>(b, 157, c => c.AddContent(0, "Mapping"));
            AddWithContent<MudTh>(b, 160, c => c.AddContent(0, "Quantity"));
            AddWithContent<MudTh>(b, 163, c => c.AddContent(0, "Status"));
            AddWithContent<MudTh>(b, 166, c => c.AddContent(0, "Receipt"));
        }));
        builder.AddComponentParameter(169, "RowTemplate", (RenderFragment<OutletStockTransferView>)(context => b =>
        {
            // Shown in the browser's local time as day, abbreviated month, then 24-hour time.
            AddWithContent<MudTd>(b, 170, c => c.AddContent(0, context.Dispatch.DispatchedAt.ToLocalTime().ToString("dd MMM HH:mm")));
            AddWithContent<MudTd>(b, 174, c =>
            {
                c.AddContent(0, context.Dispatch.Route.Label);
                c.AddMarkupContent(1, "<br>");
                c.OpenElement(2, "small");
                c.AddContent(3, context.Dispatch.Id);
                c.CloseElement();
            });
            AddWithContent<MudTd>(b, 181, c =>
            {
                c.AddContent(0, context.Dispatch.Quantity);
                c.AddContent(1, " ");
                c.AddContent(2, context.Dispatch.Route.Uom);
                // UnitFacts is present only for tracked dispatches. Its numbers are listed
                // comma-separated below the quantity.
                var units = context.Dispatch.UnitFacts;
                if (units != null)
                {
                    c.AddMarkupContent(3, "<br>");
                    c.OpenElement(4, "small");
                    c.AddContent(5, string.Join(", ", units.Select(x => x.Number)));
                    c.CloseElement();
                }
            });
            // Status depends only on whether a receipt exists. Any row without one counts as in
            // transit.
            AddWithContent<MudTd>(b, 190, c => c.AddContent(0, context.Receipt == null ? "In transit" : "Received"));
            AddWithContent<MudTd>(b, 194, c =>
            {
                if (context.Receipt != null)
                {
                    c.OpenElement(0, "span");
                    c.AddContent(1, context.Receipt.ReceivedAt.ToLocalTime().ToString("dd MMM HH:mm"));
                    c.AddMarkupContent(2, " · ");
                    c.AddContent(3, context.Receipt.ReceivedBy);
                    c.CloseElement();
                }
                else if (context.Dispatch.Route.DestinationOutletId == _outlet)
                {
                    // The lambda captures this row's dispatch id, so each button confirms its own
                    // transfer.
                    AddButton(c, 4, EventCallback.Factory.Create<MouseEventArgs>(this, () => Receive(context.Dispatch.Id)), _busy, "Confirm goods received", Color.Primary);
                }
                else
                {
                    c.AddMarkupContent(5, "<span>Awaiting destination receipt</span>");
                }
            });
        }));
        builder.AddComponentParameter(207, "NoRecordsContent", (RenderFragment)(b =>
            AddWithContent<MudText>(b, 208, c => c.AddContent(0, "No synchronized transfer documents at this outlet."))));
        builder.CloseComponent();

        // Previous is disabled on page 1, and PreviousPage also clamps the page at 1.
        AddButton(builder, 212, EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage), _busy || !(_page > 1), "Previous");
        builder.OpenElement(218, "span");
        builder.AddContent(219, "Page ");
        builder.AddContent(220, _page);
        builder.AddMarkupContent(221, " · In-transit transfers first");
        builder.CloseElement();
        AddButton(builder, 223, EventCallback.Factory.Create<MouseEventArgs>(this, NextPage), _busy || _transfers.Count < 50, "Next");
        builder.CloseElement();
    }

    /// <summary>
    /// The region isolates the item's internal sequence numbers, 0 to 2, from the caller's. That
    /// lets loops call this repeatedly with one sequence value.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddWithContent<TComponent>(RenderTreeBuilder builder, int sequence, RenderFragment content) where TComponent : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TComponent>(0);
        builder.AddAttribute(1, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Colour, variant and class are added only when given, so MudButton keeps its own defaults
    /// otherwise. Inside the region the button always sits at sequence 0.
    /// </summary>
    private static void AddButton(RenderTreeBuilder builder, int sequence, EventCallback<MouseEventArgs> onClick, bool disabled, string text,
        Color? color = null, Variant? variant = null, string? cssClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", onClick);
        builder.AddComponentParameter(2, "Disabled", disabled);
        if (color.HasValue) builder.AddComponentParameter(3, "Color", color.Value);
        if (variant.HasValue) builder.AddComponentParameter(4, "Variant", variant.Value);
        if (cssClass != null) builder.AddComponentParameter(5, "Class", cssClass);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Instance method because EventCallback.Factory.Create needs this component as the receiver,
    /// so the page re-renders after each change. Lines switches the field to multi-line, and
    /// MaxLength limits input length.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, int? maxLength, int? lines, string? value, Action<string> set)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        if (lines.HasValue) builder.AddComponentParameter(1, "Lines", lines.Value);
        builder.AddComponentParameter(2, "Label", label);
        if (maxLength.HasValue) builder.AddComponentParameter(3, "MaxLength", maxLength.Value);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, set));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// If loading the outlets fails, the error is shown and Load is not called. If the list is
    /// empty, _outlet stays 0 and Load returns at once, leaving the page empty.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var user = await Auth.GetCurrentUserAsync();
        // A null user, or any role other than these two, gives false, which hides the mapping
        // button.
        _canConfigure = user?.RoleCode is "OWNER" or "SUPER_ADMIN";
        var result = await OwnerApi.GetOutletsAsync();
        if (!result.IsSuccess) { _error = result.ErrorMessage; return; }
        _outlets = (result.Data ?? new()).Select(x => new OutletStockOutletDto(x.Id, x.Name)).ToList();
        // Defaults to the first outlet returned, so transfers appear without the user picking one.
        _outlet = _outlets.FirstOrDefault()?.Id ?? 0;
        await Load();
    }
    /// <summary>
    /// The dispatch form is reset because routes belong to the source outlet, and a route chosen
    /// for the old outlet would not apply.
    /// </summary>
    private async Task SelectOutlet(int outlet)
    {
        _outlet = outlet;
        _dispatch = new();
        _page = 1;
        await Load();
    }
    private async Task PreviousPage() { _page = Math.Max(1, _page - 1); await Load(); }
    /// <summary>
    /// No upper limit is enforced here. The Next button is disabled once a page holds fewer than 50
    /// transfers.
    /// </summary>
    private async Task NextPage() { _page++; await Load(); }
    /// <summary>
    /// Routes are fetched before transfers. If the routes call fails, the transfers call is skipped
    /// and the previous _transfers stay on screen alongside the error.
    /// </summary>
    private async Task Load()
    {
        if (_outlet <= 0) return;
        _error = null;
        var routes = await Api.GetTransferRoutesAsync(_outlet);
        if (!routes.IsSuccess) { _error = routes.ErrorMessage; return; }
        _routes = routes.Data ?? new();
        var transfers = await Api.GetStockTransfersAsync(_outlet, _page);
        if (!transfers.IsSuccess) { _error = transfers.ErrorMessage; return; }
        _transfers = transfers.Data ?? new();
    }
    /// <summary>
    /// The panel opens only after the outlet list loads. On failure it stays closed and the error
    /// is shown.
    /// </summary>
    private async Task OpenMapping()
    {
        var outlets = await Api.GetTransferConfigurationOutletsAsync();
        if (!outlets.IsSuccess) { _error = outlets.ErrorMessage; return; }
        _configurationOutlets = outlets.Data ?? new();
        _mappingOpen = true;
    }
    /// <summary>
    /// Resets the chosen index because the choice list is about to change. The list is replaced
    /// even on failure, with an empty list when there is no data, so stale items from the previous
    /// outlet disappear.
    /// </summary>
    private async Task SelectMappingSource(int id)
    {
        _mapping.SourceOutletId = id;
        _sourceChoice = -1;
        var choices = await Api.GetTransferChoicesAsync(id);
        _sourceChoices = choices.Data ?? new();
        if (!choices.IsSuccess) _error = choices.ErrorMessage;
    }
    /// <summary>
    /// Works like SelectMappingSource, but for the destination outlet and its item list.
    /// </summary>
    private async Task SelectMappingDestination(int id)
    {
        _mapping.DestinationOutletId = id;
        _destinationChoice = -1;
        var choices = await Api.GetTransferChoicesAsync(id);
        _destinationChoices = choices.Data ?? new();
        if (!choices.IsSuccess) _error = choices.ErrorMessage;
    }
    /// <summary>
    /// The bounds check rejects unset or stale indexes. For example, with three source choices,
    /// indexes 0 to 2 pass while -1 and 3 fail. On a failed save the panel and its inputs stay as
    /// they are so the user can retry.
    /// </summary>
    private async Task SaveMapping()
    {
        if (_sourceChoice < 0 || _sourceChoice >= _sourceChoices.Count
            || _destinationChoice < 0 || _destinationChoice >= _destinationChoices.Count)
        { _error = "Choose both source and destination items."; return; }
        var source = _sourceChoices[_sourceChoice];
        var destination = _destinationChoices[_destinationChoice];
        // Product and variant are copied from the chosen items at save time, so changing a select
        // before saving costs nothing.
        _mapping.SourceProduct = source.Product;
        _mapping.SourceVariant = source.Variant;
        _mapping.DestinationProduct = destination.Product;
        _mapping.DestinationVariant = destination.Variant;
        _busy = true;
        try
        {
            var result = await Api.CreateStockRouteAsync(_mapping);
            if (!result.IsSuccess) { _error = result.ErrorMessage; return; }
            _mapping = new();
            _mappingOpen = false;
            // The new route is reported as saved, and Load refreshes _routes so it can appear in
            // the dispatch select.
            Snackbar.Add("Mapping saved. It becomes available at each Hub after configuration synchronization.", Severity.Success);
            await Load();
        }
        finally { _busy = false; }
    }
    private async Task Dispatch()
    {
        _busy = true;
        _dispatch.OutletId = _outlet;
        // Serial splits the text on newlines, trimming and dropping blank entries. For example,
        // "A1\n\n B2 \r" becomes ["A1", "B2"], since TrimEntries also removes a trailing carriage
        // return. Batch sends the trimmed number. Other modes send no units.
        _dispatch.Units = DispatchMode switch
        {
            "Serial" => new() { Mode = "Serial", Serials = _serials.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() },
            "Batch" => new() { Mode = "Batch", BatchNumber = _batch.Trim() },
            _ => null
        };
        try
        {
            var result = await Api.DispatchStockAsync(_dispatch);
            // On failure the form and the serial and batch text are kept, so the user can correct
            // them and resend.
            if (!result.IsSuccess) { _error = result.ErrorMessage; return; }
            // The form and unit text are cleared only after success, and then the list is reloaded
            // to show the new in-transit row.
            _dispatch = new(); _serials = ""; _batch = "";
            await Load();
            Snackbar.Add("Stock dispatched. The destination can receive it after the dispatch synchronizes.", Severity.Success);
        }
        finally { _busy = false; }
    }
    /// <summary>
    /// Sends the working outlet together with the transfer id. Reloading afterwards turns the row's
    /// status into Received.
    /// </summary>
    private async Task Receive(Guid transfer)
    {
        _busy = true;
        try
        {
            var result = await Api.ReceiveStockAsync(new() { OutletId = _outlet, TransferId = transfer });
            if (!result.IsSuccess) { _error = result.ErrorMessage; return; }
            await Load();
            Snackbar.Add("Receipt saved and destination stock updated.", Severity.Success);
        }
        finally { _busy = false; }
    }
}
