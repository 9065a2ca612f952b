/*
 * Default tax rate of 5 percent; as a const, its value is copied into the code that uses it.
 */
namespace POS.Shared.Constants;

public static class AppDefaults
{
    public const decimal DefaultTaxPercentage = 5m;
}
