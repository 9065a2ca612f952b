/*
 * Carries one custom order's details as an immutable positional record: twelve values are
 * required, and the rest have defaults, so callers can pass only the leading ones.
 */
using System;
using System.Collections.Generic;

namespace POS.Shared.Dtos;

/// <summary>
/// Photos and Payments default to null, not empty lists, so readers must check for null before
/// enumerating them; ProductId is likewise nullable.
/// </summary>
public sealed record CustomOrderDetail(
	string Occasion,
	string Shape,
	string Finish,
	string DietaryNotes,
	string ColourPalette,
	string ProofStatus,
	string DeliveryAddress,
	string DeliveryRecipient,
	string DeliveryMobile,
	string Instructions,
	string InvoiceNumber,
	IReadOnlyList<CustomOrderTimelineItem> Timeline,
	DateTime UpdatedAtUtc = default,
	Guid CustomerToken = default,
	decimal Subtotal = 0m,
	decimal AdvanceRequired = 0m,
	decimal DeliveryFee = 0m,
	int? ProductId = null,
	string AssignedTo = "",
	string DeliveryPartner = "",
	string TrackingReference = "",
	string DeliveryWindow = "",
	IReadOnlyList<CustomOrderPhoto>? Photos = null,
	IReadOnlyList<CustomOrderReceipt>? Payments = null);
