/*
 * Reports a placed table order back to its caller: order id, table code, token, item count, total
 * and placement time.
 */
namespace POS.Shared.Dtos;

public class DigitalMenuOrderResultDto
{
    public int TableOrderId { get; set; }
    public string TableCode { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public decimal Total { get; set; }
    public DateTime PlacedAt { get; set; }
}
