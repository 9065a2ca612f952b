/*
 * Reports whether the current Windows user holds the Administrator role, treating any failure to
 * query the identity as not elevated.
 */
using System.Security.Principal;

internal static class BridgePrivilegeGuard
{
	public static bool IsElevated
	{
		get
		{
			try
			{
				var identity = WindowsIdentity.GetCurrent();
				var principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch
			{
				return false;
			}
		}
	}
}
