/*
 * Marks jobsheet commands, each carrying a Guid that identifies its operation.
 */
namespace POS.Shared.Dtos;

public interface IJobsheetCommand
{
    Guid OperationId { get; set; }
}
