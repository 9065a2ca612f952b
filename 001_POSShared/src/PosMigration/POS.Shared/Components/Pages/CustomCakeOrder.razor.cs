using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Pages
{
    public partial class CustomCakeOrdersPage : ComponentBase
    {
        private sealed partial record CakeOrder
        {
            public string Fulfilment { get; init; } = string.Empty;
            public decimal Total { get; init; }
            public decimal Balance { get; init; }
            public int Completion { get; init; }
            public string NextStep { get; init; } = string.Empty;
            public int Progress { get; init; }
            public string AssignedTo { get; init; } = string.Empty;
        }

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
            public string LoadTone => Load switch { >= 85 => "danger", >= 70 => "busy", _ => "good" };
        }
    }
}
