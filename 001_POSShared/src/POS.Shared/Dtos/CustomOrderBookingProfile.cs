/*
 * Declares an immutable positional record holding custom-order booking rules for the channel given
 * by ChannelId, with required scalar settings and optional catalog collections.
 */
namespace POS.Shared.Dtos;

/// <summary>
/// Record equality compares the collection members by reference, so copies with equal contents are
/// unequal; omitted collections stay null, not empty, while MaxPhotos defaults to 4 and
/// MaxOriginalPhotoMb to 3.
/// </summary>
public sealed record CustomOrderBookingProfile(
    Guid ChannelId,
    string DisplayName,
    int MinimumLeadHours,
    decimal MinimumAdvancePercent,
    decimal FreeDeliveryRadiusKm,
    decimal DeliveryFeePerKm,
    int DailyCapacity,
    bool AllowPickup,
    bool AllowHomeDelivery,
    bool ProofApprovalRequired,
    IReadOnlyList<string>? Flavours = null,
    IReadOnlyList<CustomOrderCakeSizeOption>? CakeSizes = null,
    IReadOnlyList<CustomOrderLocationOption>? DeliveryLocations = null,
    IReadOnlyDictionary<string, decimal>? FlavourPrices = null,
    IReadOnlyList<CustomOrderWeightPrice>? WeightPrices = null,
    int MaxPhotos = 4,
    int MaxOriginalPhotoMb = 3,
    IReadOnlyList<CustomOrderBookingOutlet>? Outlets = null);
