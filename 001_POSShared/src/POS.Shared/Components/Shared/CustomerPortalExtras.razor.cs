/*
 * Feeds portal settings and a shop name to the portal extras view, plus a link check accepting
 * only absolute HTTPS URLs with no loopback host or user info.
 */
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using System;

namespace POS.Shared.Components.Shared;

public partial class CustomerPortalExtras
{
    [Parameter] public CustomerPortalSettingsDto Settings { get; set; } = new();
    [Parameter] public string ShopName { get; set; } = "your shop";

    private static bool SafeUrl(string value) => Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps && !uri.IsLoopback && uri.UserInfo.Length == 0;
}
