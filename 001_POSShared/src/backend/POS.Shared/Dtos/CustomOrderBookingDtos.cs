/*
 * Immutable positional records carry custom order booking data: an outlet (channel id, name and
 * city) and a public order request with customer contact, design choices, weight, servings,
 * promised time, fulfilment and delivery details, and attachments.
 */
using System;
using System.Collections.Generic;

namespace POS.Shared.Dtos;

public sealed record CustomOrderBookingOutlet(
    Guid ChannelId,
    string Name,
    string City);

/// <summary>
/// Record equality compares Attachments by list reference, not by contents, and nothing here checks
/// that PromiseAtUtc really holds a UTC time.
/// </summary>
public sealed record CustomOrderPublicRequest(
    Guid SubmissionId,
    string CustomerName,
    string Mobile,
    string Email,
    string Occasion,
    string DesignTitle,
    string Flavour,
    string Shape,
    string Finish,
    string ColourPalette,
    string DietaryNotes,
    string CakeMessage,
    decimal WeightKg,
    int Servings,
    DateTime PromiseAtUtc,
    string FulfilmentType,
    string DeliveryRecipient,
    string DeliveryMobile,
    string DeliveryAddressLine1,
    string DeliveryAddressLine2,
    string DeliveryLandmark,
    string DeliveryCity,
    string DeliveryState,
    string DeliveryPostalCode,
    string DeliveryWindow,
    string DeliveryInstructions,
    IReadOnlyList<CustomOrderAttachmentInput> Attachments);
