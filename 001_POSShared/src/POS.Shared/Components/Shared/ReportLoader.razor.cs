/*
 * Shows a report loading placeholder by wrapping a compact GaldaNoLoader in a bordered section,
 * with a default heading and message that callers can override. The appended style block sets a
 * minimum height and a light gradient. A second rule, scoped to pos-dark-theme classes on both
 * html and body, switches the section to dark colours.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;

namespace POS.Shared.Components.Shared;

public class ReportLoader : ComponentBase
{
    [Parameter] public string Title { get; set; } = "Loading report";
    [Parameter] public string Message { get; set; } = "Fetching latest data. Please wait.";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "report-loader-v2");
        __builder.OpenComponent<GaldaNoLoader>(2);
        // Title feeds the loader's Message parameter and Message feeds its Detail parameter, so
        // the names change meaning at this boundary.
        __builder.AddComponentParameter(3, "Message", (object)RuntimeHelpers.TypeCheck<string>(Title));
        __builder.AddComponentParameter(4, "Detail", (object)RuntimeHelpers.TypeCheck<string>(Message));
        __builder.AddComponentParameter(5, "Compact", (object)RuntimeHelpers.TypeCheck<bool>(true));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(6, "\n\n");
        __builder.AddMarkupContent(7, "<style>\n    .report-loader-v2 {\n        min-height: 150px;\n        display: flex;\n        align-items: center;\n        justify-content: center;\n        padding: 18px;\n        border: 1px solid #bfe7df;\n        border-radius: 18px;\n        background:\n            linear-gradient(135deg, rgba(240, 253, 250, .98), rgba(255, 255, 255, .96)),\n            #fff;\n        box-shadow: 0 16px 36px rgba(15, 23, 42, .08);\n        color: #0f172a;\n    }\n\n    html.pos-dark-theme body.pos-dark-theme .report-loader-v2 {\n        border-color: rgba(51, 65, 85, .95);\n        background:\n            radial-gradient(circle at 12% 20%, rgba(20, 184, 166, .12), transparent 28%),\n            linear-gradient(135deg, rgba(17, 24, 39, .98), rgba(15, 23, 42, .98));\n        box-shadow: 0 18px 36px rgba(0, 0, 0, .24);\n        color: #ffffff;\n    }\n\n</style>");
    }
}
