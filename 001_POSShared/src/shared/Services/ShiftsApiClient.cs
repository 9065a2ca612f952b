/*
 * Wraps the shift HTTP endpoints as typed calls that each return an ApiResult. Every method builds
 * a fresh authorized HttpClient from the two injected services and sends one request. It hands
 * that work to ApiClientHelper.ExecuteAsync along with a short label naming the operation. Reads
 * deserialize the JSON body straight into DTOs. Writes first pass the response to
 * EnsureSuccessOrThrowFriendlyAsync, and only then read the body or return true. The class keeps
 * no state between calls besides the injected services, so it imposes no order on them.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class ShiftsApiClient
{
    /// <summary>
    /// Supplies the HttpClient instances; a new client is requested on every call rather than one
    /// being held by the class.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Passed with the factory to CreateAuthorizedClientAsync so the client is authorized before
    /// any request is sent.
    /// </summary>
    private readonly IClientAuthService _authService;

    public ShiftsApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    /// <summary>
    /// Fetches the outlet's current shift with no fallback, so a JSON null body reaches
    /// ExecuteAsync as a null value rather than a default DTO.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> GetCurrentAsync(int outletId, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
            await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<ShiftSummaryDto>($"{ApiRoutes.Shifts}/current?outletId={outletId}", cancellationToken),
            "Shift summary");

    /// <summary>
    /// take is always sent as a query value and is 50 when omitted; for example, outletId 3 gives
    /// "/history?outletId=3&amp;take=50" under ApiRoutes.Shifts. A null body becomes an empty list,
    /// so callers can iterate without a null check.
    /// </summary>
    public Task<ApiResult<List<ShiftSummaryDto>>> GetHistoryAsync(int outletId, int take = 50, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
            await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<ShiftSummaryDto>>($"{ApiRoutes.Shifts}/history?outletId={outletId}&take={take}", cancellationToken) ?? [],
            "Shift history");

    /// <summary>
    /// Same shape as GetCurrentAsync but addressed by shift id; a null body is likewise passed
    /// through unchanged.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
            await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<ShiftSummaryDto>($"{ApiRoutes.Shifts}/{id}", cancellationToken),
            "Shift detail");

    /// <summary>
    /// The success check runs before the body is read, so an error response is never deserialized
    /// as a ShiftSummaryDto; the summary the server returns becomes the result.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> OpenAsync(OpenShiftDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService).PostAsJsonAsync("api/shifts/open", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ShiftSummaryDto>(cancellationToken);
        }, "Open shift");

    /// <summary>
    /// Same flow as OpenAsync against the close route; the result is the summary read from the
    /// response, not the request.
    /// </summary>
    public Task<ApiResult<ShiftSummaryDto>> CloseAsync(CloseShiftDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService).PostAsJsonAsync("api/shifts/close", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<ShiftSummaryDto>(cancellationToken);
        }, "Close shift");

    /// <summary>
    /// weekStart is formatted as yyyy-MM-dd, so only its date part is sent and any time of day is
    /// dropped. A null body becomes an empty ShiftRosterDto rather than null.
    /// </summary>
    public Task<ApiResult<ShiftRosterDto>> GetRosterAsync(int outletId, DateTime weekStart, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
            await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<ShiftRosterDto>($"{ApiRoutes.Shifts}/roster?outletId={outletId}&weekStart={weekStart:yyyy-MM-dd}", cancellationToken) ?? new(),
            "Shift roster");

    /// <summary>
    /// Returns the template read back from the response body rather than the request object passed
    /// in.
    /// </summary>
    public Task<ApiResult<ShiftTemplateDto>> SaveTemplateAsync(ShiftTemplateDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var r = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)).PostAsJsonAsync("api/shifts/roster/templates", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);
            return await r.Content.ReadFromJsonAsync<ShiftTemplateDto>(cancellationToken);
        }, "Save shift template");

    /// <summary>
    /// Yields true only after the delete response passes the success check; the response body is
    /// ignored.
    /// </summary>
    public Task<ApiResult<bool>> DeleteTemplateAsync(int id, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)).DeleteAsync($"{ApiRoutes.Shifts}/roster/templates/{id}", cancellationToken));
            return true;
        }, "Delete shift template");

    /// <summary>
    /// Single-assignment save; the server's returned assignment is the result.
    /// </summary>
    public Task<ApiResult<ShiftAssignmentDto>> SaveAssignmentAsync(ShiftAssignmentUpsertDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var r = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)).PostAsJsonAsync("api/shifts/roster/assignments", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);
            return await r.Content.ReadFromJsonAsync<ShiftAssignmentDto>(cancellationToken);
        }, "Save shift assignment");

    /// <summary>
    /// Bulk counterpart of SaveAssignmentAsync; a null body becomes an empty list so the result is
    /// never a null list.
    /// </summary>
    public Task<ApiResult<List<ShiftAssignmentDto>>> SaveAssignmentsAsync(ShiftAssignmentBulkUpsertDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var r = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)).PostAsJsonAsync("api/shifts/roster/assignments/bulk", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);
            return await r.Content.ReadFromJsonAsync<List<ShiftAssignmentDto>>(cancellationToken) ?? [];
        }, "Assign employee shifts");

    /// <summary>
    /// Returns true once the success check passes; nothing is read from the response.
    /// </summary>
    public Task<ApiResult<bool>> PublishRosterAsync(ShiftRosterPublishDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)).PostAsJsonAsync("api/shifts/roster/publish", request, cancellationToken));
            return true;
        }, "Publish shift roster");

    /// <summary>
    /// Like PublishRosterAsync, the result carries nothing beyond success of the POST.
    /// </summary>
    public Task<ApiResult<bool>> SaveRosterEnforcementAsync(ShiftRosterEnforcementDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)).PostAsJsonAsync("api/shifts/roster/enforcement", request, cancellationToken));
            return true;
        }, "Save roster enforcement");
}
