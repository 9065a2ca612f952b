/// <summary>
/// An InvalidOperationException that also carries the HTTP status code of the failed response.
/// </summary>
internal sealed class BridgeApiException : InvalidOperationException
{
	public BridgeApiException(System.Net.HttpStatusCode statusCode, string message)
		: base(message)
	{
		StatusCode = statusCode;
	}

	public System.Net.HttpStatusCode StatusCode { get; }
}
