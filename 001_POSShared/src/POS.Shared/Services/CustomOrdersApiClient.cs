/*
 * Wraps the custom-order endpoints of the POS API as typed calls that each return an ApiResult
 * built by ApiClientHelper.ExecuteAsync, which is given an async lambda and a short label. Staff
 * calls get an authorized client from the factory and auth service and name the outlet in the
 * query string. Booking and customer-link calls use the plain "POS.Api" named client and are keyed
 * by a channel id or token instead. Order changes go through SendAsync, which posts JSON and reads
 * back the updated CustomOrder. A null response body is turned into an InvalidOperationException,
 * except in the order list.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;
using POS.Shared.Entities;

namespace POS.Shared.Services;

public sealed class CustomOrdersApiClient
{
    /// <summary>
    /// Supplies both the authorized clients, through ApiClientHelper, and the unauthenticated
    /// "POS.Api" named client used by the booking and customer-link calls.
    /// </summary>
    private IHttpClientFactory _factory;
    private IClientAuthService _auth;

    public CustomOrdersApiClient(IHttpClientFactory factory, IClientAuthService authService)
    { _factory = factory; _auth = authService; }

    /// <summary>
    /// The cutoff is written with the round-trip "O" format, so a Utc-kind value ends in Z and
    /// keeps its full precision in the query string.
    /// </summary>
    public Task<ApiResult<CustomOrderStorageSummary>> StorageAsync(int outlet, DateTime cutoff) =>
        ApiClientHelper.ExecuteAsync(async () => await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth).GetFromJsonAsync<CustomOrderStorageSummary>($"api/custom-orders/image-storage?outletId={outlet}&cutoffUtc={cutoff:O}") ?? throw new InvalidOperationException("Storage information unavailable."), "Photo storage");
    /// <summary>
    /// Unlike StorageAsync, the cutoff travels in the JSON body while the outlet stays in the
    /// query. The status is checked by EnsureSuccessOrThrowFriendlyAsync before the body is read,
    /// so an error response is never deserialized as a cleanup result.
    /// </summary>
    public Task<ApiResult<CustomOrderImageCleanupResult>> CleanupImagesAsync(int outlet, DateTime cutoff) =>
        ApiClientHelper.ExecuteAsync(async () => { var r = await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth).PostAsJsonAsync($"api/custom-orders/image-storage/cleanup?outletId={outlet}", new CustomOrderImageCleanupRequest(cutoff)); await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r); return await r.Content.ReadFromJsonAsync<CustomOrderImageCleanupResult>() ?? throw new InvalidOperationException("Missing cleanup result."); }, "Photo cleanup");

    public Task<ApiResult<CustomOrderDetail>> DetailsAsync(int outletId,Guid id) =>
        ApiClientHelper.ExecuteAsync(async()=>await ApiClientHelper.CreateAuthorizedClientAsync(_factory,_auth).GetFromJsonAsync<CustomOrderDetail>($"api/custom-orders/{id}?outletId={outletId}")??throw new InvalidOperationException("Missing order details."),"Order details");
    public Task<ApiResult<CustomOrderSettingsDto>> IntakeCatalogueAsync(int outletId) =>
        ApiClientHelper.ExecuteAsync(async()=>await ApiClientHelper.CreateAuthorizedClientAsync(_factory,_auth).GetFromJsonAsync<CustomOrderSettingsDto>($"api/custom-orders/intake-catalogue?outletId={outletId}")??throw new InvalidOperationException("Missing intake catalogue."),"Intake catalogue");

    /// <summary>
    /// Uri.EscapeDataString keeps a term such as "a&amp;b" from splitting the query by sending
    /// "a%26b". The empty default sends "search=", and a null search would throw
    /// ArgumentNullException inside the lambda. A null body becomes an empty list, not a failure.
    /// </summary>
    public Task<ApiResult<List<CustomOrderSummary>>> ListAsync(int outletId,string search="",CancellationToken ct=default) =>
        ApiClientHelper.ExecuteAsync(async()=>await ApiClientHelper.CreateAuthorizedClientAsync(_factory,_auth).GetFromJsonAsync<List<CustomOrderSummary>>($"api/custom-orders?outletId={outletId}&search={Uri.EscapeDataString(search)}",ct)??[],"Custom orders");

    /// <summary>
    /// Both range bounds use the "O" format, and the token is forwarded so a caller can abandon a
    /// slow report.
    /// </summary>
    public Task<ApiResult<CustomOrderReport>> ReportAsync(int outletId,DateTime fromUtc,DateTime toUtc,CancellationToken ct=default) =>
        ApiClientHelper.ExecuteAsync(async()=>await ApiClientHelper.CreateAuthorizedClientAsync(_factory,_auth).GetFromJsonAsync<CustomOrderReport>($"api/custom-orders/report?outletId={outletId}&fromUtc={fromUtc:O}&toUtc={toUtc:O}",ct)??throw new InvalidOperationException("Missing report."),"Custom-order report");

    public Task<ApiResult<CustomOrderSettingsDto>> SettingsAsync(int outletId,CancellationToken ct=default) =>
        ApiClientHelper.ExecuteAsync(async()=>await ApiClientHelper.CreateAuthorizedClientAsync(_factory,_auth).GetFromJsonAsync<CustomOrderSettingsDto>($"api/custom-orders/settings?outletId={outletId}",ct)??throw new InvalidOperationException("Missing settings."),"Custom-order settings");
    /// <summary>
    /// Sends the whole settings DTO with PUT and returns the settings that the server echoes back
    /// after saving.
    /// </summary>
    public Task<ApiResult<CustomOrderSettingsDto>> SaveSettingsAsync(int outletId,CustomOrderSettingsDto request,CancellationToken ct=default) =>
        ApiClientHelper.ExecuteAsync(async()=>{var h=await ApiClientHelper.CreateAuthorizedClientAsync(_factory,_auth);var r=await h.PutAsJsonAsync($"api/custom-orders/settings?outletId={outletId}",request,ct);await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);return await r.Content.ReadFromJsonAsync<CustomOrderSettingsDto>(ct)??throw new InvalidOperationException("Missing settings response.");},"Custom-order settings");

    /// <summary>
    /// No authorization is attached here, because the booking profile is reached only through the
    /// channel id in the path.
    /// </summary>
    public Task<ApiResult<CustomOrderBookingProfile>> BookingProfileAsync(Guid channelId,CancellationToken ct=default) =>
        ApiClientHelper.ExecuteAsync(async()=>await _factory.CreateClient("POS.Api").GetFromJsonAsync<CustomOrderBookingProfile>($"api/custom-orders/booking/{channelId}",ct)??throw new InvalidOperationException("Booking link unavailable."),"Cake booking");
    /// <summary>
    /// This call uses EnsureSuccessStatusCode, so an error status raises a plain
    /// HttpRequestException without the friendly-message step. Only the SubmissionId is taken from
    /// the receipt.
    /// </summary>
    public Task<ApiResult<Guid>> SubmitPublicAsync(Guid channelId,CustomOrderPublicRequest request,CancellationToken ct=default)=>
        ApiClientHelper.ExecuteAsync(async()=>{var r=await _factory.CreateClient("POS.Api").PostAsJsonAsync($"api/custom-orders/booking/{channelId}",request,ct);r.EnsureSuccessStatusCode();return(await r.Content.ReadFromJsonAsync<SubmissionReceipt>(ct)??throw new InvalidOperationException("Missing submission receipt.")).SubmissionId;},"Cake request");
    public Task<ApiResult<CustomOrderCustomerView>> CustomerViewAsync(Guid token,CancellationToken ct=default)=>
        ApiClientHelper.ExecuteAsync(async()=>await _factory.CreateClient("POS.Api").GetFromJsonAsync<CustomOrderCustomerView>($"api/custom-orders/customer/{token}",ct)??throw new InvalidOperationException("Order link unavailable."),"Custom order");
    /// <summary>
    /// The customer token in the path is the only key, and the request is sent without
    /// authorization. Unlike SubmitPublicAsync, errors pass through the friendly check, and the
    /// ActionId is returned.
    /// </summary>
    public Task<ApiResult<Guid>> CustomerActionAsync(Guid token,CustomOrderCustomerAction request,CancellationToken ct=default)=>
        ApiClientHelper.ExecuteAsync(async()=>{var r=await _factory.CreateClient("POS.Api").PostAsJsonAsync($"api/custom-orders/customer/{token}/action",request,ct);await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);return(await r.Content.ReadFromJsonAsync<ActionReceipt>(ct)??throw new InvalidOperationException("Missing action receipt.")).ActionId;},"Customer approval");

    /// <summary>
    /// Creation and the status changes below share SendAsync, so they differ only in route, request
    /// type and label.
    /// </summary>
    public Task<ApiResult<CustomOrder>> CreateAsync(int outletId,CustomOrderCreateRequest request,CancellationToken ct=default)=>
        SendAsync(HttpMethod.Post,$"api/custom-orders?outletId={outletId}",request,"Custom order",ct);
    public Task<ApiResult<CustomOrder>> TransitionAsync(int outletId,CustomOrderTransitionRequest request,CancellationToken ct=default)=>
        SendAsync(HttpMethod.Post,$"api/custom-orders/transition?outletId={outletId}",request,"Order status",ct);

    /// <summary>
    /// Quote, accept and proof pass a default token, so callers cannot cancel them.
    /// </summary>
    public Task<ApiResult<CustomOrder>> QuoteAsync(int outletId,CustomOrderQuoteRequest request)=>SendAsync(HttpMethod.Post,$"api/custom-orders/quote?outletId={outletId}",request,"Prepare quote",default);
    public Task<ApiResult<CustomOrder>> AcceptAsync(int outletId,CustomOrderTransitionRequest request)=>SendAsync(HttpMethod.Post,$"api/custom-orders/accept?outletId={outletId}",request,"Customer acceptance",default);
    public Task<ApiResult<CustomOrder>> ProofAsync(int outletId,CustomOrderProofRequest request)=>SendAsync(HttpMethod.Post,$"api/custom-orders/proof?outletId={outletId}",request,"Design proof",default);
    public Task<ApiResult<CustomOrder>> PaymentAsync(int outletId,CustomOrderPaymentRequest request,CancellationToken ct=default)=>SendAsync(HttpMethod.Post,$"api/custom-orders/payment?outletId={outletId}",request,"Custom-order payment",ct);
    public Task<ApiResult<CustomOrder>> DeliveryAsync(int outletId,CustomOrderDeliveryUpdateRequest request,CancellationToken ct=default)=>SendAsync(HttpMethod.Post,$"api/custom-orders/delivery?outletId={outletId}",request,"Delivery update",ct);
    public Task<ApiResult<CustomOrder>> CompleteAsync(int outletId,CustomOrderCompleteRequest request,CancellationToken ct=default)=>SendAsync(HttpMethod.Post,$"api/custom-orders/complete?outletId={outletId}",request,"Complete custom order",ct);
    /// <summary>
    /// Serializes any request type with JsonContent.Create, but always reads the reply as a
    /// CustomOrder. The message and response are disposed by using declarations once the body has
    /// been read.
    /// </summary>
    private Task<ApiResult<CustomOrder>> SendAsync<T>(HttpMethod method,string url,T request,string title,CancellationToken ct)=>
        ApiClientHelper.ExecuteAsync(async()=>{var c=await ApiClientHelper.CreateAuthorizedClientAsync(_factory,_auth);using var message=new HttpRequestMessage(method,url){Content=JsonContent.Create(request)};using var response=await c.SendAsync(message,ct);await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);return await response.Content.ReadFromJsonAsync<CustomOrder>(ct)??throw new InvalidOperationException("Missing order response.");},title);
    /// <summary>
    /// Used only to pull the Guid out of a receipt. Web defaults make property matching
    /// case-insensitive, but the name must still match the response JSON.
    /// </summary>
    private sealed record SubmissionReceipt(Guid SubmissionId);
    private sealed record ActionReceipt(Guid ActionId);
}
