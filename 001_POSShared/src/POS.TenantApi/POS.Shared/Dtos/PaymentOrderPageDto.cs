/*
 * Carries one page of payment orders plus the total across all pages, defaulting to page 1 with 20
 * per page.
 */
namespace POS.Shared.Dtos;

public sealed class PaymentOrderPageDto
{
    public List<PaymentOrderDto> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}
