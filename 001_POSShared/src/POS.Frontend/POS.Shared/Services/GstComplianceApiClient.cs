/*
 * Wraps three GST compliance endpoints under one shared Route prefix, and each call goes through
 * ApiClientHelper.ExecuteAsync with an authorized client built from the stored factory and auth
 * service. The periods list is read directly. Transitions and GSTR-2B imports post a request, pass
 * the response through EnsureSuccessOrThrowFriendlyAsync and then parse the body.
 */
using System.Net.Http;
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class GstComplianceApiClient
{
    private readonly IHttpClientFactory _factory;
    private readonly IClientAuthService _auth;
    /// <summary>
    /// Every path here is built from this prefix, for example
    /// api/gst-compliance/periods/transition.
    /// </summary>
    private const string Route = "api/gst-compliance";

    public GstComplianceApiClient(IHttpClientFactory factory, IClientAuthService auth)
    {
        _factory = factory;
        _auth = auth;
    }

    public Task<ApiResult<List<GstCompliancePeriodDto>>> GetPeriodsAsync(CancellationToken token = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
            // A JSON null body is replaced by an empty list through the target-typed new().
            return await http.GetFromJsonAsync<List<GstCompliancePeriodDto>>($"{Route}/periods", token) ?? new();
        }, "GST periods");

    public Task<ApiResult<GstCompliancePeriodDto>> TransitionAsync(GstPeriodTransitionDto request, CancellationToken token = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
            var response = await http.PostAsJsonAsync($"{Route}/periods/transition", request, token);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<GstCompliancePeriodDto>(token);
        }, "GST period transition");

    public Task<ApiResult<Gstr2bImportResultDto>> ImportGstr2bAsync(Gstr2bImportDto request, CancellationToken token = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
            var response = await http.PostAsJsonAsync($"{Route}/gstr2b/import", request, token);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<Gstr2bImportResultDto>(token);
        }, "GSTR-2B import");
}
