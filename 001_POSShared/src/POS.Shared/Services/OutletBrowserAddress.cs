namespace POS.Shared.Services;

public static class OutletBrowserAddress
{
    /// <summary>The outlet hub's absolute http(s) base address ending in "/", or null when the address is not one.</summary>
    public static string? Normalize(string? address)
    {
        if (string.IsNullOrWhiteSpace(address)
            || !Uri.TryCreate(address.Trim(), UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            || string.IsNullOrEmpty(uri.Host)
            || !string.IsNullOrEmpty(uri.UserInfo))
        {
            return null;
        }

        var normalized = uri.GetLeftPart(UriPartial.Path);
        return normalized.EndsWith('/') ? normalized : normalized + "/";
    }
}
