/*
 * Declares a component with no parameters whose render method emits nothing, so placing it adds no
 * markup.
 */
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Shared;

public class JournalRows : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
}
