/*
 * Tracks which of five fixed currencies (INR, USD, EUR, GBP, AED) the app displays and formats
 * amounts with its symbol. The choice starts as INR in the constructor. LoadAsync and SaveAsync
 * replace it with whatever currency the owner-admin API reports. Every code passes through
 * Normalize, so Current is always one of the table entries and never null.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class CurrencyDisplayService
{
    /// <summary>
    /// The lookup ignores case, so "usd" and "USD" resolve to the same entry. Each value's
    /// CurrencyCode matches its key.
    /// </summary>
    private static readonly Dictionary<string, CurrencySettingsDto> SupportedCurrencies = new(StringComparer.OrdinalIgnoreCase)
    {
        ["INR"] = new() { CurrencyCode = "INR", CurrencySymbol = "₹", CurrencyName = "Indian Rupee" },
        ["USD"] = new() { CurrencyCode = "USD", CurrencySymbol = "$", CurrencyName = "US Dollar" },
        ["EUR"] = new() { CurrencyCode = "EUR", CurrencySymbol = "€", CurrencyName = "Euro" },
        ["GBP"] = new() { CurrencyCode = "GBP", CurrencySymbol = "£", CurrencyName = "British Pound" },
        ["AED"] = new() { CurrencyCode = "AED", CurrencySymbol = "د.إ", CurrencyName = "UAE Dirham" }
    };

    private readonly OwnerAdminApiClient _ownerAdminApiClient;
    /// <summary>
    /// Shared state read by Current and Format. Only the constructor, LoadAsync and SaveAsync
    /// reassign it.
    /// </summary>
    private CurrencySettingsDto _settings;

    public CurrencyDisplayService(OwnerAdminApiClient ownerAdminApiClient)
    {
        _ownerAdminApiClient = ownerAdminApiClient;
        _settings = SupportedCurrencies["INR"];
    }

    public IReadOnlyCollection<CurrencySettingsDto> Options => SupportedCurrencies.Values;

    public CurrencySettingsDto Current => _settings;

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        var result = await _ownerAdminApiClient.GetCurrencySettingsAsync(cancellationToken);
        // A missing Data or code falls back to INR through Normalize, so a failed load resets any
        // earlier choice to INR.
        _settings = Normalize(result.Data?.CurrencyCode);
    }

    public async Task SaveAsync(string currencyCode, CancellationToken cancellationToken = default)
    {
        var result = await _ownerAdminApiClient.SaveCurrencySettingsAsync(new CurrencySettingsUpsertDto
        {
            CurrencyCode = currencyCode
        }, cancellationToken);

        // A null Data leaves the current setting untouched. A null code in Data falls back to the
        // code that was requested.
        if (result.Data is not null)
        {
            _settings = Normalize(result.Data.CurrencyCode ?? currencyCode);
        }
    }

    /// <summary>
    /// N2 with the invariant culture always gives comma grouping and two decimals. For example, INR
    /// and 1234.5 give "₹1,234.50", and -5 gives "₹-5.00".
    /// </summary>
    public string Format(decimal value) => $"{_settings.CurrencySymbol}{value.ToString("N2", System.Globalization.CultureInfo.InvariantCulture)}";

    private static CurrencySettingsDto Normalize(string? currencyCode)
    {
        // The whitespace check must come first, because Dictionary.TryGetValue throws on a null
        // key. Unknown codes such as "JPY" map to INR.
        return string.IsNullOrWhiteSpace(currencyCode) || !SupportedCurrencies.TryGetValue(currencyCode, out var currency)
            ? SupportedCurrencies["INR"]
            : currency;
    }
}
