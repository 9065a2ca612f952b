/*
 * Sends one demo contact request and returns its result, with cancellation.
 */
namespace POS.Shared.Services;

public interface IDemoContactService
{
    Task<DemoContactResult> SendAsync(DemoContactRequest request, CancellationToken cancellationToken = default);
}
