/*
 * Code-behind for an alert component that takes one optional message parameter.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace POS.Shared.Components.Shared;

public partial class ApiUnavailableAlert
{
    [Parameter]
    public string? Message { get; set; }
}
