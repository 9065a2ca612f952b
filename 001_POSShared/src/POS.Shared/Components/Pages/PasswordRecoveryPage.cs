/*
 * Provides an anonymous page where a user resets a forgotten password with a code sent by SMS,
 * moving through a few screens held in private fields. On start it asks the API whether recovery
 * is offered, and the render then picks one screen in order: still checking, unavailable, asking
 * for the account identifier, or asking for the code and new password. RequestCode stores the
 * challenge id the API returns, Reset sends that id with the code and password, and StartAgain
 * clears the id to go back one screen. While a call runs, _busy disables the buttons, and _message
 * shows under whichever screen is active.
 */
#pragma warning disable 1591

namespace POS.Shared.Components.Pages
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using MudBlazor;
    using POS.Shared;
    using POS.Shared.Dtos;

    [global::Microsoft.AspNetCore.Components.RouteAttribute("/account/password-recovery")]
    [global::Microsoft.AspNetCore.Authorization.AllowAnonymousAttribute()]
    [global::Microsoft.AspNetCore.Components.LayoutAttribute(typeof(global::POS.Shared.Components.Layout.CustomerDocumentLayout))]
    public class PasswordRecoveryPage : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the page markup from the current field values on each render. The fixed sequence
        /// numbers let Blazor compare renders, so each number must stay tied to its own position
        /// when markup is added or moved.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Reset password | Galdano");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.HeadContent>(4);
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // Asks search engines not to index the page or follow its links.
                __builder2.AddMarkupContent(6, "<meta name=\"robots\" content=\"noindex,nofollow\" b-tyl8fzm5mj>");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n");
            __builder.OpenElement(8, "main");
            __builder.AddAttribute(9, "class", "recovery");
            __builder.AddAttribute(10, "b-tyl8fzm5mj");
            __builder.OpenElement(11, "section");
            __builder.AddAttribute(12, "b-tyl8fzm5mj");
            __builder.AddMarkupContent(13, "<p class=\"brand\" b-tyl8fzm5mj>Galdano</p>");
            __builder.AddMarkupContent(14, "<h1 b-tyl8fzm5mj>Reset your password</h1>\r\n");
            __builder.AddMarkupContent(15, "<p b-tyl8fzm5mj>Verify your account using the mobile number registered with your shop administrator.</p>");
            // The branches are exclusive and their order matters. _checking wins until the
            // availability call ends, then an unavailable result blocks every form, an empty
            // challenge shows the request form, and once _complete is set no form renders at all.
            if (_checking)
            {
                __builder.AddMarkupContent(16, "<p b-tyl8fzm5mj>Checking availability...</p>");
            }
            else if (!_available)
            {
                __builder.OpenComponent<MudBlazor.MudAlert>(17);
                __builder.AddComponentParameter(18, "Severity", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Severity>(global::MudBlazor.Severity.Info));
                __builder.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(20, "SMS password recovery is not available yet. Please contact your account administrator.");
                }
                ));
                __builder.CloseComponent();
            }
            else if (_challenge == Guid.Empty)
            {
                __builder.OpenComponent<MudBlazor.MudTextField<string>>(21);
                __builder.AddComponentParameter(22, "Label", "Account user name, email or registered mobile");
                __builder.AddComponentParameter(23, "MaxLength", 120);
                __builder.AddComponentParameter(24, "Variant", MudBlazor.Variant.Outlined);
                __builder.AddComponentParameter(25, "Value", _username);
                // Two-way binding: typing writes _username, and the next render passes the new
                // value back into the field.
                __builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _username = __value, _username)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(27, "\r\n        ");
                __builder.OpenComponent<MudBlazor.MudButton>(28);
                // Disabling the button while _busy is set stops a second request from starting
                // before the first one finishes.
                __builder.AddComponentParameter(29, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RequestCode)));
                __builder.AddComponentParameter(30, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(this._busy));
                __builder.AddComponentParameter(31, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(global::MudBlazor.Color.Primary));
                __builder.AddComponentParameter(32, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
                __builder.AddAttribute(33, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(34, "Send verification code");
                }
                ));
                __builder.CloseComponent();
            }
            else if (!_complete)
            {
                __builder.OpenComponent<MudBlazor.MudTextField<string>>(35);
                __builder.AddComponentParameter(36, "Label", "Six-digit verification code");
                // The limit only caps the length at 6; the field does not check that the
                // characters are digits.
                __builder.AddComponentParameter(37, "MaxLength", 6);
                __builder.AddComponentParameter(38, "Variant", MudBlazor.Variant.Outlined);
                __builder.AddComponentParameter(39, "Value", _code);
                __builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _code = __value, _code)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(41, "\r\n        ");
                __builder.OpenComponent<MudBlazor.MudTextField<string>>(42);
                __builder.AddComponentParameter(43, "Label", "New password");
                __builder.AddComponentParameter(44, "InputType", MudBlazor.InputType.Password);
                __builder.AddComponentParameter(45, "MaxLength", 120);
                __builder.AddComponentParameter(46, "Variant", MudBlazor.Variant.Outlined);
                __builder.AddComponentParameter(47, "Value", _password);
                __builder.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _password = __value, _password)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(49, "\r\n        ");
                __builder.OpenComponent<MudBlazor.MudTextField<string>>(50);
                __builder.AddComponentParameter(51, "Label", "Confirm new password");
                __builder.AddComponentParameter(52, "InputType", MudBlazor.InputType.Password);
                __builder.AddComponentParameter(53, "MaxLength", 120);
                __builder.AddComponentParameter(54, "Variant", MudBlazor.Variant.Outlined);
                __builder.AddComponentParameter(55, "Value", _confirm);
                __builder.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _confirm = __value, _confirm)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(57, "\r\n        ");
                __builder.OpenComponent<MudBlazor.MudButton>(58);
                __builder.AddComponentParameter(59, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Reset)));
                __builder.AddComponentParameter(60, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(this._busy));
                __builder.AddComponentParameter(61, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(global::MudBlazor.Color.Primary));
                __builder.AddComponentParameter(62, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
                __builder.AddAttribute(63, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(64, "Change password");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(65, "\r\n        ");
                __builder.OpenComponent<MudBlazor.MudButton>(66);
                // Lets the user drop the current challenge and return to the request form without
                // reloading the page.
                __builder.AddComponentParameter(67, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, StartAgain)));
                __builder.AddComponentParameter(68, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(this._busy));
                __builder.AddAttribute(69, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(70, "Request another code");
                }
                ));
                __builder.CloseComponent();
            }
            // The status line sits outside the branches, so errors and success text also appear
            // after completion. The role lets assistive technology announce changes.
            if (!string.IsNullOrEmpty(_message))
            {
                __builder.OpenElement(71, "p");
                __builder.AddAttribute(72, "role", "status");
                __builder.AddAttribute(73, "b-tyl8fzm5mj");
                __builder.AddContent(74, _message);
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(75, "<a href=\"/login\" b-tyl8fzm5mj>Back to sign in</a>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
        /// <summary>
        /// Set by dependency injection before OnInitializedAsync runs; null! only silences the
        /// nullable warning until then.
        /// </summary>
        [Inject]
        private IHttpClientFactory Factory { get; set; } = null!;

        /// <summary>
        /// Bound form values. They start empty rather than null so the text fields and comparisons
        /// never see null.
        /// </summary>
        private string _username = "";
        private string _code = "";
        private string _password = "";
        private string _confirm = "";
        private string _message = "";
        /// <summary>
        /// Starts true so the first render shows the checking text while the availability request
        /// is still in flight.
        /// </summary>
        private bool _checking = true;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Uses the named "POS.Api" client with a relative path, so the client needs a base
                // address. Any failure, whether from the network, the status code, JSON parsing or
                // a missing base address, lands in the catch.
                var a = await this.Factory.CreateClient("POS.Api").GetFromJsonAsync<Availability>("api/account-recovery/availability");
                // An empty or null JSON body counts as unavailable.
                this._available = a?.Available ?? false;
            }
            catch
            {
                // Any error is treated as unavailable, so the page shows the contact-administrator
                // notice instead of a form that could not work.
                this._available = false;
            }
            finally { this._checking = false; }
        }

        /// <summary>
        /// Holds only the flag the page reads. Web JSON defaults match property names
        /// case-insensitively, so "available" also binds.
        /// </summary>
        private sealed class Availability
        {
            public bool Available { get; set; }
        }

        private async Task RequestCode()
        {
            // Clears the old message first so an earlier error does not stay visible beside the
            // new result.
            this._busy = true; this._message = "";
            try
            {
                using var r = await this.Factory.CreateClient("POS.Api").PostAsJsonAsync("api/account-recovery/request", new SmsOtpRequestDto { UserName = this._username });
                // If this throws, the catch puts the exception text in _message and leaves
                // _challenge as it was, so the request form stays on screen.
                await POS.Shared.Services.ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);
                var result = await r.Content.ReadFromJsonAsync<SmsOtpChallengeDto>();
                // A null body or an empty id leaves _challenge at Guid.Empty, which keeps the
                // request form. For example, a reply of {"message":"No match"} with no id shows
                // "No match" and still offers the send button.
                this._challenge = result?.ChallengeId ?? Guid.Empty;
                this._message = result?.Message ?? "Please try again.";
            }
            catch (Exception ex) { this._message = ex.Message; }
            finally { this._busy = false; }
        }

        private async Task Reset()
        {
            // Ordinal, case-sensitive check done before any network call. Two empty values are
            // equal and pass. The early return happens before _busy is set, so the buttons never
            // get stuck disabled.
            if (_password != _confirm) { _message = "The passwords do not match."; return; }
            _busy = true;
            try
            {
                // Sends the challenge id obtained by RequestCode. Reset is only reachable from the
                // branch where _challenge is non-empty.
                using var r = await Factory.CreateClient("POS.Api").PostAsJsonAsync("api/account-recovery/reset",
                    new SmsPasswordResetDto { ChallengeId = _challenge, Code = _code, Password = _password });
                await POS.Shared.Services.ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(r);
                // On success it marks the flow complete, which hides every form, and wipes the
                // code and both password copies from memory.
                _complete = true; _code = _password = _confirm = "";
                // On failure the catch keeps the entered values, so the user can correct the code
                // and submit again against the same challenge.
                _message = "Password changed. Please sign in with your new password.";
            }
            catch (Exception ex) { _message = ex.Message; }
            finally { _busy = false; }
        }

        /// <summary>
        /// Synchronous: it only changes fields, and the event callback re-renders afterward.
        /// </summary>
        private void StartAgain()
        {
            // Keeps _username so the request form comes back already filled in.
            _challenge = Guid.Empty; _code = _password = _confirm = "";
            // This page keeps no timer or countdown; the text is only shown.
            _message = "Wait five minutes between code requests.";
        }

        /// <summary>
        /// These start at false and Guid.Empty, which after the check means the request form unless
        /// the API reports availability as false.
        /// </summary>
        private bool _available;
        private bool _busy;
        private bool _complete;
        private Guid _challenge;
#nullable disable
    }
}
#pragma warning restore 1591
