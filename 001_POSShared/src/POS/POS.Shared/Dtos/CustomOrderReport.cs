/*
 * Holds summary totals and counts for custom orders as an immutable record, with sales split out
 * by status key.
 */
using System.Collections.Generic;

namespace POS.Shared.Dtos;

public sealed record CustomOrderReport(
	int OrderCount,
	decimal QuotedSales,
	decimal PaymentsReceived,
	decimal Outstanding,
	decimal DeliveryRevenue,
	decimal EstimatedCost,
	decimal ProjectedGrossMargin,
	int PickupCount,
	int DeliveryCount,
	IReadOnlyDictionary<string, decimal> SalesByStatus);
