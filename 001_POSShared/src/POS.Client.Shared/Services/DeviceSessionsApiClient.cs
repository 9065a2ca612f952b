/*
 * Lists and revokes device sessions over the API, with each request using a new authorized client
 * from the Client property. Listing returns the plain list, while revocation wraps any exception
 * into a failed ApiResult that carries the exception message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class DeviceSessionsApiClient
{
    private readonly IHttpClientFactory _factory;
    private readonly IClientAuthService _authService;
    public DeviceSessionsApiClient(IHttpClientFactory factory, IClientAuthService authService) { _factory = factory; _authService = authService; }
    /// <summary>
    /// This is a property rather than a field, so it builds a new authorized client on every
    /// access.
    /// </summary>
    private Task<HttpClient> Client => ApiClientHelper.CreateAuthorizedClientAsync(_factory, _authService);
    /// <summary>
    /// A null JSON body becomes an empty list.
    /// </summary>
    public async Task<IReadOnlyList<DeviceSessionDto>> GetAsync(CancellationToken cancellationToken = default)
        => await Client.GetFromJsonAsync<List<DeviceSessionDto>>("api/device-sessions", cancellationToken) ?? [];
    public async Task<ApiResult<bool>> RevokeAsync(long id, string reason, CancellationToken cancellationToken = default)
    {
        try { using var r = await Client.PostAsJsonAsync($"api/device-sessions/{id}/revoke", new RevokeDeviceSessionRequestDto { Reason = reason }, cancellationToken); return ApiResult<bool>.Success(true); }
        catch (Exception ex) { return ApiResult<bool>.Failure(ex.Message, "Session revocation failed"); }
    }
}
