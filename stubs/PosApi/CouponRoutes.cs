// Stand-in for the POS cloud API, not the real server: discount coupons quoted by their own rules.
using System.Globalization;
using POS.Shared.Dtos;

namespace PosApi;

/// <summary>
/// The signed-in business's coupons (api/owner-admin/discount-coupons, per business with <see cref="TenantRoutes.Resolve"/>):
/// listed with whether they can be redeemed now, and quoted for a bill by their type, value, cap, minimum bill,
/// dates and outlets; a coupon that does not apply is refused with the reason (422, a problem's detail).
/// </summary>
public static class CouponRoutes
{
    private const string CouponsPath = "api/owner-admin/discount-coupons";

    public static void MapCouponRoutes(this WebApplication app)
    {
        app.MapGet(CouponsPath, (bool? activeOnly, int? outletId, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var coupons = Coupons(request, auth, documents);
            var now = DateTime.UtcNow; // after the read: a coupon without a start date starts when read
            coupons.ForEach(coupon => coupon.IsCurrentlyRedeemable = Closed(coupon, now) is null);
            return Results.Json(coupons.Where(coupon => (activeOnly != true || coupon.IsCurrentlyRedeemable)
                && (outletId is null || AppliesAt(coupon, outletId.Value))).ToList());
        });

        app.MapPost(CouponsPath + "/quote", (CouponRedemptionQuoteDto bill, bool? bestOffer, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var candidates = Coupons(request, auth, documents)
                .Where(coupon => bestOffer == true || coupon.Code.Equals(bill.Code.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            var now = DateTime.UtcNow;
            var quotes = candidates.Where(coupon => Refusal(coupon, bill, now) is null).Select(coupon =>
            {
                var discount = coupon.DiscountType.Equals("Percent", StringComparison.OrdinalIgnoreCase) ? bill.SubTotal * coupon.Value / 100 : coupon.Value;
                coupon.QuotedDiscount = Math.Round(Math.Min(Math.Min(discount, coupon.MaximumDiscount is > 0 ? coupon.MaximumDiscount.Value : discount), bill.SubTotal), 2);
                coupon.IsCurrentlyRedeemable = true;
                return coupon;
            }).OrderByDescending(coupon => coupon.QuotedDiscount).ToList();
            var reason = candidates.Count == 0 ? bestOffer == true ? "No coupon applies to this bill." : $"There is no coupon {bill.Code.Trim()}."
                : quotes.Count == 0 ? Refusal(candidates[0], bill, now) : null;
            return reason is null ? Results.Json(quotes[0]) : Api.Problem(StatusCodes.Status422UnprocessableEntity, "Coupon not applicable", reason);
        });
    }

    private static List<DiscountCouponDto> Coupons(HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        documents.Read<List<DiscountCouponDto>>(TenantRoutes.Resolve(request, auth, documents, CouponsPath)) ?? [];

    private static bool AppliesAt(DiscountCouponDto coupon, int outletId) =>
        (coupon.OutletIds.Count == 0 && coupon.OutletId is null) || coupon.OutletIds.Contains(outletId) || coupon.OutletId == outletId;

    /// <summary>Why the coupon cannot be redeemed at all now; null when it can.</summary>
    private static string? Closed(DiscountCouponDto coupon, DateTime now) =>
        !coupon.IsActive ? $"{coupon.Code} is not active."
        : coupon.StartsAt > now ? $"{coupon.Code} starts on {coupon.StartsAt:dd MMM yyyy}."
        : coupon.ExpiresAt <= now ? $"{coupon.Code} expired on {coupon.ExpiresAt:dd MMM yyyy}."
        : null;

    /// <summary>Why the coupon does not apply to this bill; null when it does.</summary>
    private static string? Refusal(DiscountCouponDto coupon, CouponRedemptionQuoteDto bill, DateTime now) =>
        Closed(coupon, now)
        ?? (!AppliesAt(coupon, bill.OutletId) ? $"{coupon.Code} does not apply at this outlet."
        : bill.SubTotal < coupon.MinimumSubtotal ? $"{coupon.Code} needs a bill of at least {Money(coupon.MinimumSubtotal)}; this bill is {Money(bill.SubTotal)}."
        : null);

    private static string Money(decimal value) => "₹" + value.ToString("N2", CultureInfo.InvariantCulture);
}
