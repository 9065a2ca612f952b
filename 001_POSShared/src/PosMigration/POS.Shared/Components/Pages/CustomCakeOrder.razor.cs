/*
 * Declares private nested records for the custom cake orders page: production tasks tied to an
 * order, and capacity days grouping timed order items with a load value turned into a tone.
 */
using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Pages
{
    public partial class CustomCakeOrdersPage : ComponentBase
    {
        private sealed record ProductionTask(
            string Lane,
            CakeOrder Order,
            string Due,
            string Owner,
            string Note,
            string Risk
        );

        private sealed record CapacityItem(string Time, CakeOrder Order, string Icon);

        private sealed record CapacityDay(string Day, string Date, int Load, bool Today, CapacityItem[] Items)
        {
            /// <summary>
            /// Arms are tried top-down, so 85 or more gives "danger", 70 to 84 gives "busy", and
            /// anything lower gives "good". For example, a load of 72 gives "busy".
            /// </summary>
            public string LoadTone => Load switch { >= 85 => "danger", >= 70 => "busy", _ => "good" };
        }
    }
}
