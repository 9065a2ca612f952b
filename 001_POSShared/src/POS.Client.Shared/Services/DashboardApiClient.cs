/*
 * Fetches the dashboard summary through an authorized HTTP client, built from the factory and auth
 * service on each call. The request runs inside ApiClientHelper.ExecuteAsync, so the caller gets
 * an ApiResult labelled "Dashboard".
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Json;
using POS.Shared.Dtos;
namespace POS.Shared.Services;

public class DashboardApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public DashboardApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    public Task<ApiResult<DashboardSummaryDto>> GetSummaryAsync(CancellationToken cancellationToken = default)
        =>
            ApiClientHelper.ExecuteAsync(async () =>
            {
                DashboardSummaryDto? result = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService).GetFromJsonAsync<DashboardSummaryDto>("api/dashboard", cancellationToken);
                // A null JSON body becomes an empty summary, so the result never carries a null
                // DTO.
                return result ?? new DashboardSummaryDto();
            }, "Dashboard");
}
