/*
 * Collects a staff PIN of at most eight digits from an on-screen keypad and the keyboard. It keeps
 * a working copy, seeded from the Pin parameter. Save hands that copy back through the cascaded
 * MudBlazor dialog, which Enter also triggers.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public partial class StaffPinDialDialog : ComponentBase
{
    [Parameter]
    public string Pin { get; set; } = string.Empty;

    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }

    private readonly string[] _digits = ["1", "2", "3", "4", "5", "6", "7", "8", "9"];

    private string _pin = string.Empty;

    protected override void OnInitialized()
    {
        // Drops non-digits and truncates to eight, so "12a345678901" becomes "12345678".
        _pin = OnlyDigits(Pin);
    }

    private void AddDigit(string digit)
    {
        if (_pin.Length < 8)
        {
            _pin += digit;
        }
    }

    private void Backspace()
    {
        if (_pin.Length > 0)
        {
            _pin = _pin[..^1];
        }
    }

    private void Clear()
    {
        _pin = string.Empty;
    }

    private void Save()
    {
        // With no dialog instance cascaded, Save and Cancel do nothing.
        MudDialog?.Close(DialogResult.Ok(_pin));
    }

    private void Cancel()
    {
        MudDialog?.Cancel();
    }

    private void HandleKeyDown(KeyboardEventArgs args)
    {
        // Enter submits only once four or more digits are present; otherwise it falls through.
        if (args.Key == "Enter" && _pin.Length >= 4)
        {
            Save();
            return;
        }

        if (args.Key is "Backspace" or "Delete")
        {
            return;
        }

        // A single-character non-digit key re-filters _pin, removing any non-digits it holds.
        if (args.Key.Length == 1 && !char.IsDigit(args.Key[0]))
        {
            _pin = OnlyDigits(_pin);
        }
    }

    private static string OnlyDigits(string value)
    {
        return new string(value.Where(char.IsDigit).Take(8).ToArray());
    }
}
