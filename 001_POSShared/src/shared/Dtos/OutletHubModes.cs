/*
 * Hub connection mode names, each value equal to its constant's name.
 */
namespace POS.Shared.Dtos;

public static class OutletHubModes
{
    public const string Cloud = nameof(Cloud);

    public const string LanPreferred = nameof(LanPreferred);

    public const string LanOnly = nameof(LanOnly);
}
