/*
 * Checks how ApiClientHelper turns a failed HTTP response or an unreachable API into an ApiResult
 * message for the operation named "Customer save".
 */
using System.Net;
using System.Text;
using POS.Shared.Services;

namespace POS.Tests.Shell;

public sealed class ApiClientHelperTests
{
    /// <summary>
    /// Builds a response with the given status and body, treating a null body as empty, and runs
    /// EnsureSuccessOrThrowFriendlyAsync on it inside ExecuteAsync.
    /// </summary>
    private static Task<ApiResult<bool>> Send(HttpStatusCode status, string? body, string mediaType = "application/problem+json") =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            using var response = new HttpResponseMessage(status)
            {
                Content = new StringContent(body ?? string.Empty, Encoding.UTF8, mediaType)
            };
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Customer save");

    [Fact]
    public async Task Problem_details_field_errors_become_labelled_lines_without_a_title()
    {
        var result = await Send(HttpStatusCode.BadRequest,
            """{"title":"One or more validation errors occurred.","status":400,"errors":{"$.MobileNumber":["Enter a 10 digit number."],"Name":["Name is required."]}}""");

        Assert.False(result.IsSuccess);
        Assert.Null(result.ErrorTitle);
        // The $.MobileNumber key becomes the label "Mobile number" and the Name error stays
        // unlabelled. The lines are joined with Environment.NewLine, and the problem title is left
        // out.
        Assert.Equal($"Mobile number: Enter a 10 digit number.{Environment.NewLine}Name is required.", result.ErrorMessage);
    }

    [Fact]
    public async Task Problem_detail_wins_over_title_and_a_plain_status_gets_the_status_text()
    {
        var detailed = await Send(HttpStatusCode.Conflict, """{"title":"Conflict","detail":"Customer has invoices."}""");
        Assert.Equal("Conflict: Customer has invoices.", detailed.ErrorMessage);

        var plain = await Send(HttpStatusCode.InternalServerError, "boom", "text/plain");
        Assert.False(plain.IsUnavailable);
        // A body that is not a problem document gives the status code and name, prefixed by
        // "Cannot save customer", which is derived from the operation name.
        Assert.Equal("Cannot save customer: Request failed with API status 500 (InternalServerError).", plain.ErrorMessage);
    }

    [Fact]
    public async Task Unreachable_api_is_unavailable_with_a_friendly_title()
    {
        var result = await ApiClientHelper.ExecuteAsync<bool>(() => throw new HttpRequestException("refused"), "Customer save");

        // A thrown HttpRequestException marks the result unavailable rather than only failed.
        Assert.True(result.IsUnavailable);
        Assert.Equal("Cannot reach customer", result.ErrorTitle);
        Assert.EndsWith("Customer save is unavailable because the POS API is not reachable.", result.ErrorMessage);
    }
}
