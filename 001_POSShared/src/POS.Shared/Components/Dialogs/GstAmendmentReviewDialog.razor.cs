/*
 * A MudBlazor dialog, built by hand in BuildRenderTree, asks for a review note before a GST
 * amendment is approved or rejected. The Approve parameter chooses the icon, colours, title and
 * confirm-button text. The text field writes each edit into _note, which re-renders the dialog and
 * enables the confirm button once the note holds non-whitespace text. Confirm closes the dialog
 * with the trimmed note as an Ok result, and Cancel closes it as cancelled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public class GstAmendmentReviewDialog : ComponentBase
{
	/// <summary>
	/// SVG markup passed to MudIcon as its Icon value when Approve is true; RejectIcon below is
	/// used otherwise.
	/// </summary>
	private const string ApproveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";
	private const string RejectIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M16.54,11L13,7.46l1.41-1.41l2.12,2.12l4.24-4.24l1.41,1.41L16.54,11z M11,7H2v2h9V7z M21,13.41L19.59,12L17,14.59 L14.41,12L13,13.41L15.59,16L13,18.59L14.41,20L17,17.41L19.59,20L21,18.59L18.41,16L21,13.41z M11,15H2v2h9V15z\"/></g>";

	/// <summary>
	/// Starts empty, so the confirm button is disabled on first render.
	/// </summary>
	private string _note = string.Empty;

	/// <summary>
	/// Cascaded by the dialog host; Confirm and Cancel dereference it, so this component only works
	/// when opened as a MudBlazor dialog.
	/// </summary>
	[CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;
	[Parameter] public bool Approve { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Sequence numbers are fixed literals that must stay stable and increasing within each
		// builder so render diffing matches frames; gaps such as 9 or 14 are harmless.
		builder.OpenComponent<MudDialog>(0);
		builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
		{
			content.OpenComponent<MudStack>(2);
			content.AddComponentParameter(3, "Spacing", 2);
			content.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
			{
				stack.OpenComponent<MudIcon>(5);
				stack.AddComponentParameter(6, "Icon", Approve ? ApproveIcon : RejectIcon);
				stack.AddComponentParameter(7, "Color", Approve ? Color.Success : Color.Error);
				stack.AddComponentParameter(8, "Size", Size.Large);
				stack.CloseComponent();

				stack.OpenComponent<MudText>(10);
				stack.AddComponentParameter(11, "Typo", Typo.h6);
				stack.AddAttribute(12, "ChildContent", (RenderFragment)(text =>
					text.AddContent(13, Approve ? "Approve GST amendment" : "Reject GST amendment")));
				stack.CloseComponent();

				stack.OpenComponent<MudText>(15);
				stack.AddComponentParameter(16, "Typo", Typo.body2);
				stack.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
					text.AddContent(18, "Record your independent legal review. This note becomes part of the permanent audit trail.")));
				stack.CloseComponent();

				stack.OpenComponent<MudTextField<string>>(20);
				stack.AddComponentParameter(21, "Label", "Mandatory review note");
				stack.AddComponentParameter(22, "Lines", 4);
				stack.AddComponentParameter(23, "Variant", Variant.Outlined);
				stack.AddComponentParameter(24, "Required", true);
				// Immediate raises ValueChanged on each keystroke instead of on blur, so the
				// Disabled check on the confirm button updates while typing.
				stack.AddComponentParameter(25, "Immediate", true);
				stack.AddComponentParameter(26, "Value", _note);
				// Creating the callback with this as receiver re-renders this component after
				// _note changes, which recomputes the Disabled state.
				stack.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _note = value));
				stack.CloseComponent();
			}));
			content.CloseComponent();
		}));
		builder.AddAttribute(28, "DialogActions", (RenderFragment)(actions =>
		{
			actions.OpenComponent<MudButton>(29);
			actions.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
			actions.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, "Cancel")));
			actions.CloseComponent();

			actions.OpenComponent<MudButton>(34);
			actions.AddComponentParameter(35, "Variant", Variant.Filled);
			actions.AddComponentParameter(36, "Color", Approve ? Color.Success : Color.Error);
			// A note of only spaces, such as "   ", still counts as empty and keeps the button
			// disabled.
			actions.AddComponentParameter(37, "Disabled", string.IsNullOrWhiteSpace(_note));
			actions.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
			actions.AddAttribute(39, "ChildContent", (RenderFragment)(text =>
				text.AddContent(40, Approve ? "Approve and schedule" : "Reject amendment")));
			actions.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// The result carries the trimmed text, so "  ok " is returned as "ok"; it cannot be empty
	/// because the button stays disabled until non-whitespace text exists.
	/// </summary>
	private void Confirm() => MudDialog.Close(MudBlazor.DialogResult.Ok(_note.Trim()));
	private void Cancel() => MudDialog.Cancel();
}
