/*
 * Dining table states numbered 0 to 4, so default zero is Blank.
 */
namespace POS.Shared.Enums;

public enum DiningTableStatus
{
    Blank = 0,
    Running = 1,
    RunningKot = 2,
    Printed = 3,
    Paid = 4
}
