/*
 * Immutable record returning a demo request's reference, message and acknowledgement flag.
 */
namespace POS.Shared.Dtos;

public sealed record DemoSubmissionResponse(
    string ReferenceNumber,
    string Message,
    bool AcknowledgementSent);
