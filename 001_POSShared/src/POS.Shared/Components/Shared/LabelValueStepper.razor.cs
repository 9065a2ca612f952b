/*
 * Renders a minus and plus stepper around a formatted value for two-way binding: it never changes
 * Value itself but reports the new clamped value through ValueChanged, so the parent must pass it
 * back in. Each button is disabled once Value reaches its bound.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace POS.Shared.Components.Shared;
public class LabelValueStepper : ComponentBase
{
    [Parameter] public int Value { get; set; }
    [Parameter] public EventCallback<int> ValueChanged { get; set; }
    [Parameter] public int Min { get; set; } = 5;
    [Parameter] public int Max { get; set; } = 18;
    [Parameter] public int Step { get; set; } = 1;
    [Parameter] public int Divisor { get; set; } = 1;
    [Parameter] public string Suffix { get; set; } = "pt";
    [Parameter] public string Title { get; set; } = "value";
    /// <summary>
    /// With Divisor 10, Value 125 shows as 12.5pt and 120 as 12pt, since the 0.# format drops a
    /// zero tenth.
    /// </summary>
    private string DisplayValue => Divisor == 1 ? $"{Value}{Suffix}" : $"{(double)Value / Divisor:0.#}{Suffix}";
    /// <summary>
    /// Clamps to Min and Max, so Value 17 with Step 2 and Max 18 reports 18 rather than 19.
    /// </summary>
    private Task Change(int delta) => ValueChanged.InvokeAsync(Math.Clamp(Value + delta, Min, Max));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "label-value-stepper");
        builder.AddAttribute(2, "title", Title);
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "aria-label", "Decrease " + Title);
        builder.AddAttribute(6, "disabled", Value <= Min);
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Change(-Step)));
        builder.AddMarkupContent(8, "−");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");
        builder.OpenElement(10, "strong");
        builder.AddContent(11, DisplayValue);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n    ");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "aria-label", "Increase " + Title);
        builder.AddAttribute(16, "disabled", Value >= Max);
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Change(Step)));
        builder.AddContent(18, "+");
        builder.CloseElement();
        builder.CloseElement();
    }
}
