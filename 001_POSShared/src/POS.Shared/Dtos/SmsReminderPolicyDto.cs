/*
 * Holds two independent SMS reminder flags and an outlet list that starts empty.
 */
namespace POS.Shared.Dtos;

public sealed class SmsReminderPolicyDto
{
    public bool Allowed { get; set; }
    public bool Enabled { get; set; }
    public List<string> AssignedOutlets { get; set; } = [];
}
