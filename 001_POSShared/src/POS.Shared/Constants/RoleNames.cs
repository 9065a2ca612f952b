/*
 * Holds the super-administrator role name as a compile-time constant.
 */
namespace POS.Shared.Constants;

public static class RoleNames
{
    public const string SuperAdmin = "SuperAdmin";
}
