/*
 * Wraps the jobsheet HTTP API for the client. Reads are plain GETs. Create, workflow,
 * sticker-unlock, estimate-publish and outstanding-collection commands go through SendSavedAsync,
 * which saves each command in browser storage through billing-recovery.js before sending it and
 * deletes it only once the response is confirmed. A command left behind by a failed or interrupted
 * send blocks every different command until RetryPendingAsync resends it with its original
 * OperationId. A single semaphore lets only one saved command run at a time per client instance,
 * and PendingCommandChanged tells listeners when sending starts and ends.
 */
using Microsoft.JSInterop; using POS.Shared.Dtos; using POS.Shared.Exceptions; using System.Net; using System.Net.Http.Json; using System.Text.Json; namespace POS.Shared.Services;
public class JobsheetsApiClient {
 readonly IHttpClientFactory httpFactory;
 readonly IClientAuthService auth;
 readonly IJSRuntime js;
 readonly IOutletConnectivityService? outletConnectivity;
 public event Action? PendingCommandChanged;
 public bool IsSendingCommand { get; private set; }
 readonly SemaphoreSlim commandGate=new(1,1);
 /// <summary>
 /// Serializes the request once and takes its OperationId as the command Id, so that the id and the
 /// stored body can't disagree. A request that has no OperationId property makes GetProperty throw.
 /// </summary>
 static PendingJobsheetCommand NewCommand(string path,string method,object request){var e=JsonSerializer.SerializeToElement(request);return new(){Id=e.GetProperty("OperationId").GetGuid(),Path=path,Method=method,Request=e};}
 /// <summary>
 /// One recovery slot per tenant, user type and user. For example, tenant 3, type Staff and user 9
 /// give "jobsheet:3:Staff:9". A signed-out caller gets an exception here.
 /// </summary>
 async Task<string> RecoveryScopeAsync(){var u=await auth.GetCurrentUserAsync()??throw new UnauthorizedAccessException("Sign in to recover the jobsheet request.");return $"jobsheet:{u.ClientTenantId}:{u.UserType}:{u.UserId}";}
 /// <summary>
 /// Returns null when signed out instead of throwing, so a UI can poll it safely. The imported
 /// module is disposed after every read.
 /// </summary>
 public async Task<PendingJobsheetCommand?> GetPendingAsync(){if(await auth.GetCurrentUserAsync()is null)return null;var m=await js.InvokeAsync<IJSObjectReference>("import","./_content/POS.Shared/billing-recovery.js");try{return await m.InvokeAsync<PendingJobsheetCommand?>("read",await RecoveryScopeAsync());}finally{if(m is not null)await m.DisposeAsync();}}
 /// <summary>
 /// Passes recovery=true, so the stored command is resent as saved. The server's response body is
 /// discarded.
 /// </summary>
 public Task<ApiResult<bool>> RetryPendingAsync(CancellationToken ct=default)=>ApiClientHelper.ExecuteAsync(async()=>{var command=await GetPendingAsync()??throw new InvalidOperationException("No jobsheet request is awaiting confirmation.");_=await SendSavedAsync(command,true,ct);return true;},"Jobsheet recovery");
 /// <summary>
 /// A fresh OperationId is assigned only after success. If the send throws, the DTO keeps its id,
 /// so resubmitting it matches the saved command.
 /// </summary>
 Task<ApiResult<T>> SendRecoverableAsync<T>(string path,string method,IJobsheetCommand request,CancellationToken ct)where T:class=>ApiClientHelper.ExecuteAsync(async()=>{var root=await SendSavedAsync(NewCommand(path,method,request),false,ct);var result=JsonSerializer.Deserialize<T>(root,new JsonSerializerOptions{PropertyNameCaseInsensitive=true});request.OperationId=Guid.NewGuid();return result;},"Jobsheet");
 /// <summary>
 /// OperationId is left out of the canonical JSON, so the same change resubmitted under a new id
 /// still counts as the pending command.
 /// </summary>
 internal static bool SameCommand(PendingJobsheetCommand left,PendingJobsheetCommand right)=>left.Path==right.Path&&left.Method==right.Method&&BillingRequestFingerprint.CanonicalJson(left.Request,"OperationId")==BillingRequestFingerprint.CanonicalJson(right.Request,"OperationId");
 async Task<JsonElement> SendSavedAsync(PendingJobsheetCommand command,bool recovery,CancellationToken ct){
  // Waits outside the try, so a cancelled wait never reaches the Release in the finally block.
  await commandGate.WaitAsync(ct);
  try{
   var key=await RecoveryScopeAsync();
   IJSObjectReference? module=null;
   try{
    module=await js.InvokeAsync<IJSObjectReference>("import","./_content/POS.Shared/billing-recovery.js");
    var saved=await module.InvokeAsync<PendingJobsheetCommand?>("read",key);
    // A new command that differs from the stored one is refused. The user must resolve the pending
    // command first.
    if(saved is not null&&!recovery&&!SameCommand(saved,command))throw new BusinessRuleException("A jobsheet request is awaiting confirmation. Use Retry saved request before making another change.");
    // If a command is stored, it is sent in preference to the caller's command, so a resubmission
    // reuses the original OperationId. A recovery call with nothing stored means another send
    // already cleared it.
    command=saved??(recovery?throw new InvalidOperationException("This request was already resolved."):command);
    // Guards against stored data whose body no longer carries the id it was saved under.
    if(command.Id==Guid.Empty||command.Request.GetProperty("OperationId").GetGuid()!=command.Id)throw new InvalidOperationException("The saved jobsheet command identity is invalid.");
    // The POST path must be one of six fixed values. The empty path is the jobsheet create or
    // update.
    var create=command.Method=="POST"&&command.Path is""or"status"or"repair-items"or"finalize-repair"or"deliver"or"collect-outstanding";
    var segments=command.Path.Split('/');
    // Example: "42/sticker-unlock" splits into ["42","sticker-unlock"]. The first segment parses
    // to 42, which is above zero, so it passes.
    var lockChange=command.Method=="PUT"&&segments.Length==2&&int.TryParse(segments[0],out var unlockDocument)&&unlockDocument>0&&segments[1]=="sticker-unlock";
    // Example: "estimate/7" splits into two segments with id 7. Paths that pass this check are
    // routed to the customer-links API below.
    var estimatePublish=command.Method=="PUT"&&segments.Length==2&&segments[0]=="estimate"&&int.TryParse(segments[1],out var publishedJobsheet)&&publishedJobsheet>0;
    // Commands read back from storage are checked again here, so only these three shapes can ever
    // be sent.
    if(!create&&!lockChange&&!estimatePublish)throw new InvalidOperationException("Unsupported saved jobsheet request.");
    using var client=await Client();
    var confirmedAuthority=outletConnectivity?.GetActiveApiBaseAddress()?.AbsoluteUri.TrimEnd('/')??client.BaseAddress?.AbsoluteUri.TrimEnd('/')??throw new InvalidOperationException("The outlet endpoint is not configured.");
    // A new command has an empty Authority and adopts the current endpoint. A stored command may
    // only be resent to the endpoint it was first pinned to.
    if(command.Authority.Length>0&&command.Authority!=confirmedAuthority)throw new BusinessRuleException("Reconnect to the original outlet endpoint to recover the jobsheet request.");
    command.Authority=confirmedAuthority;
    // Tells the server which endpoint the client believes it is talking to.
    client.DefaultRequestHeaders.Add("X-GaldaNo-Expected-Authority",confirmedAuthority);
    // Saved before the request goes out. If the page dies mid-flight, the command and its
    // OperationId survive and can be retried.
    await module.InvokeVoidAsync("save",key,command);
    IsSendingCommand=true;PendingCommandChanged?.Invoke();
    // Example: an empty path gives "api/jobsheets/", which trims to "api/jobsheets". "estimate/7"
    // becomes "api/customer-links/estimate/7".
    using var request=new HttpRequestMessage(new HttpMethod(command.Method),$"{(estimatePublish?"api/customer-links":"api/jobsheets")}/{command.Path}".TrimEnd('/')){Content=JsonContent.Create(command.Request)};
    using var response=await client.SendAsync(request,ct);
    // A 400 or 422 response means the server rejected the command, so it is dropped before the
    // helper below throws. Other failures leave it stored for a retry.
    if(response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.UnprocessableEntity)await module.InvokeVoidAsync("remove",key,command.Id);
    await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
    // A 204 response has no body, so it stands in as a JSON true.
    var root=response.StatusCode==HttpStatusCode.NoContent?JsonSerializer.SerializeToElement(true):await response.Content.ReadFromJsonAsync<JsonElement>(ct);
    // An empty or null body keeps the command stored, because success can't be shown.
    if(root.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)throw new InvalidOperationException("The jobsheet response was incomplete. Retry the saved request.");
    if(command.Path!="collect-outstanding"&&!estimatePublish)
    {var options=new JsonSerializerOptions{PropertyNameCaseInsensitive=true};
    // The create and sticker-unlock calls return a JobsheetDto. The workflow calls wrap the
    // jobsheet inside a JobsheetWorkflowDto.
    int? jobsheetId=command.Path is ""||lockChange?JsonSerializer.Deserialize<JobsheetDto>(root,options)?.Id:JsonSerializer.Deserialize<JobsheetWorkflowDto>(root,options)?.Jobsheet.Id;
    // A missing id or an id of zero or less keeps the command stored, so the user can retry it.
    if((jobsheetId??0)<=0)throw new InvalidOperationException("The jobsheet response did not confirm a document. Retry the saved request.");}
    // Removal happens only after every check above has passed.
    await module.InvokeVoidAsync("remove",key,command.Id);return root;
   }finally{if(module is not null)await module.DisposeAsync();}
  }catch(JSException ex){throw new InvalidOperationException("Jobsheet recovery storage is unavailable on this device.",ex);}
  finally{IsSendingCommand=false;commandGate.Release();PendingCommandChanged?.Invoke();}
 }
 /// <summary>
 /// Connectivity is optional. Without it, the authority falls back to the HttpClient base address.
 /// </summary>
 public JobsheetsApiClient(IHttpClientFactory factory,IClientAuthService authService,IJSRuntime jsRuntime,IOutletConnectivityService? connectivity=null){httpFactory=factory;auth=authService;js=jsRuntime;outletConnectivity=connectivity;}
 Task<HttpClient> Client()=>ApiClientHelper.CreateAuthorizedClientAsync(httpFactory,auth);
 /// <summary>
 /// Estimate publishing goes through the recoverable path under "estimate/{id}". The OperationId is
 /// refreshed only when the send succeeds.
 /// </summary>
 public Task<ApiResult<bool>> PublishEstimateAsync(int id,CustomerRepairEstimateDto request)=>ApiClientHelper.ExecuteAsync(async()=>{_=await SendSavedAsync(NewCommand($"estimate/{id}","PUT",request),false,default);request.OperationId=Guid.NewGuid();return true;},"Publish estimate");
 /// <summary>
 /// The outletId filter is appended only for positive values. A null or zero value lists across all
 /// outlets.
 /// </summary>
 public Task<ApiResult<List<JobsheetDto>>> GetAsync(string search="",int? outletId=null,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>await(await Client()).GetFromJsonAsync<List<JobsheetDto>>($"api/jobsheets?search={Uri.EscapeDataString(search)}{(outletId is > 0?$"&outletId={outletId}":"")}",token)??new(),"Jobsheets");
 /// <summary>
 /// Null status filters become "All". Paging values are passed through unchecked.
 /// </summary>
 public Task<ApiResult<JobsheetPageDto>> GetPageAsync(string search,int? outletId,string paymentStatus,string jobsheetStatus,int pageNumber,int pageSize,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>await(await Client()).GetFromJsonAsync<JobsheetPageDto>($"api/jobsheets/page?search={Uri.EscapeDataString(search??"")}{(outletId is > 0?$"&outletId={outletId}":"")}&paymentStatus={Uri.EscapeDataString(paymentStatus??"All")}&jobsheetStatus={Uri.EscapeDataString(jobsheetStatus??"All")}&pageNumber={pageNumber}&pageSize={pageSize}",token)??new(),"Jobsheet page");
 public Task<ApiResult<JobsheetDto>> SaveAsync(JobsheetUpsertDto request,CancellationToken token=default)=>SendRecoverableAsync<JobsheetDto>("","POST",request,token);
 public Task<ApiResult<JobsheetDto>> SaveStickerUnlockAsync(int id,JobsheetStickerUnlockDto request,CancellationToken token=default)=>SendRecoverableAsync<JobsheetDto>($"{id}/sticker-unlock","PUT",request,token);
 /// <summary>
 /// A delete is sent directly and is never saved for recovery.
 /// </summary>
 public Task<ApiResult<bool>> DeleteAsync(int id,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>{await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(await(await Client()).DeleteAsync($"api/jobsheets/{id}",token));return true;},"Jobsheet deletion");
 /// <summary>
 /// The "D" format writes the token as hyphenated lowercase hex, for example "xxxxxxxx-xxxx-…".
 /// </summary>
 public Task<ApiResult<JobsheetPublicStatusDto>> GetPublicAsync(Guid publicToken,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>await(await Client()).GetFromJsonAsync<JobsheetPublicStatusDto>($"api/jobsheets/public/{publicToken:D}",token),"Repair status");
 public Task<ApiResult<List<JobsheetSeriesSettingsDto>>> GetSeriesAsync(int? clientTenantId=null,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>await(await Client()).GetFromJsonAsync<List<JobsheetSeriesSettingsDto>>($"api/jobsheets/series{(clientTenantId is > 0?$"?clientTenantId={clientTenantId}":"")}",token)??new(),"Jobsheet series");
 public Task<ApiResult<JobsheetSeriesSettingsDto>> SaveSeriesAsync(JobsheetSeriesSettingsDto request,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>{var r=await(await Client()).PostAsJsonAsync("api/jobsheets/series",request,token);await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);return await r.Content.ReadFromJsonAsync<JobsheetSeriesSettingsDto>(token);},"Jobsheet series");
 /// <summary>
 /// Each filter is added only when it is positive. With neither filter set, no query string is
 /// sent.
 /// </summary>
 public Task<ApiResult<JobsheetTemplateSettingsDto>> GetTemplateAsync(int? outletId,int? clientTenantId=null,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>{var query=new List<string>();if(outletId is > 0)query.Add($"outletId={outletId}");if(clientTenantId is > 0)query.Add($"clientTenantId={clientTenantId}");return await(await Client()).GetFromJsonAsync<JobsheetTemplateSettingsDto>($"api/jobsheets/template{(query.Count==0?"":"?"+string.Join("&",query))}",token)??new();},"Jobsheet template");
 public Task<ApiResult<JobsheetTemplateSettingsDto>> SaveTemplateAsync(JobsheetTemplateSettingsDto request,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>{var r=await(await Client()).PostAsJsonAsync("api/jobsheets/template",request,token);await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);return await r.Content.ReadFromJsonAsync<JobsheetTemplateSettingsDto>(token);},"Jobsheet template");
 public Task<ApiResult<JobsheetWorkflowDto>> GetWorkflowAsync(int id,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>await(await Client()).GetFromJsonAsync<JobsheetWorkflowDto>($"api/jobsheets/{id}/workflow",token)??new(),"Jobsheet workflow");
 public Task<ApiResult<List<JobsheetRepairProductDto>>> SearchRepairProductsAsync(int outletId,string search,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>await(await Client()).GetFromJsonAsync<List<JobsheetRepairProductDto>>($"api/jobsheets/repair-products?outletId={outletId}&search={Uri.EscapeDataString(search??"")}",token)??new(),"Repair stock");
 public Task<ApiResult<JobsheetWorkflowDto>> UpdateStatusAsync(JobsheetStatusUpdateDto request,CancellationToken token=default)=>PostWorkflow("status",request,token);
 public Task<ApiResult<JobsheetWorkflowDto>> AddRepairItemAsync(JobsheetRepairItemAddDto request,CancellationToken token=default)=>PostWorkflow("repair-items",request,token);
 public Task<ApiResult<JobsheetWorkflowDto>> FinalizeRepairAsync(JobsheetRepairFinalizeDto request,CancellationToken token=default)=>PostWorkflow("finalize-repair",request,token);
 public Task<ApiResult<JobsheetWorkflowDto>> DeliverAsync(JobsheetDeliveryRequestDto request,CancellationToken token=default)=>PostWorkflow("deliver",request,token);
 /// <summary>
 /// The response body is ignored. The save path also skips the jobsheet-id check for this path.
 /// </summary>
 public Task<ApiResult<bool>> CollectOutstandingAsync(JobsheetReceivablePaymentDto request,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>{_=await SendSavedAsync(NewCommand("collect-outstanding","POST",request),false,token);request.OperationId=Guid.NewGuid();return true;},"Outstanding repair collection");
 /// <summary>
 /// Every workflow step is a recoverable POST that returns the updated workflow.
 /// </summary>
 Task<ApiResult<JobsheetWorkflowDto>> PostWorkflow<T>(string path,T request,CancellationToken token)where T:IJobsheetCommand=>SendRecoverableAsync<JobsheetWorkflowDto>(path,"POST",request,token);
 public Task<ApiResult<List<RepairFaultDefinitionDto>>> GetFaultDefinitionsAsync(CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>await(await Client()).GetFromJsonAsync<List<RepairFaultDefinitionDto>>("api/jobsheets/fault-definitions",token)??new(),"Repair faults");
 /// <summary>
 /// Only the name is sent. The server's created definition is returned.
 /// </summary>
 public Task<ApiResult<RepairFaultDefinitionDto>> AddFaultDefinitionAsync(string name,CancellationToken token=default)=>ApiClientHelper.ExecuteAsync(async()=>{var r=await(await Client()).PostAsJsonAsync("api/jobsheets/fault-definitions",new RepairFaultDefinitionCreateDto{Name=name},token);await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);return await r.Content.ReadFromJsonAsync<RepairFaultDefinitionDto>(token);},"Custom repair fault");
}
