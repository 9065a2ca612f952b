/*
 * Code-behind holding the note component's parameters; unset ones default to the "verified_user"
 * icon, empty title and text, and Amber off.
 */
using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Shared;

public partial class ControlNote
{
    [Parameter]
    public string Icon { get; set; } = "verified_user";

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string Text { get; set; } = string.Empty;

    [Parameter]
    public bool Amber { get; set; }
}
