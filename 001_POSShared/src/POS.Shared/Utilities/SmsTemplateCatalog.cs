/*
 * Holds a fixed catalog of six SMS notification templates and looks them up by code. Each entry
 * gives a code, a display name, a group, a body with ##name## placeholders, and the names of those
 * placeholders in order.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Utilities;

public static class SmsTemplateCatalog
{
    public static IReadOnlyList<SmsTemplateDefinition> All { get; } =
    [
        new("PASSWORD_RESET_OTP", "Password reset code", "Account",
            "##otp## is your GaldaNo password reset code. It expires in 10 minutes. Do not share it.", ["otp"]),
        new("CUSTOMER_LINK_OTP", "Customer link verification code", "Customer portal",
            "##otp## is your code to view ##document## from ##shop##. It expires in 10 minutes.", ["otp", "document", "shop"]),
        new("INVOICE_PAYMENT_REMINDER", "Invoice payment reminder", "Billing",
            "Dear ##customer##, ##amount## is due on invoice ##invoice## from ##shop##. View and pay: ##link##", ["customer", "amount", "invoice", "shop", "link"]),
        new("CREDIT_APPROVAL_OTP", "Credit sale approval code", "Billing",
            "##otp## approves a credit sale of ##amount## at ##shop##. It expires at ##expires##.", ["otp", "amount", "shop", "expires"]),
        new("REPAIR_STATUS_LINK", "Repair status link", "Repairs",
            "Dear ##customer##, jobsheet ##jobsheet## at ##shop## is ##status##. Track it here: ##link##", ["customer", "jobsheet", "shop", "status", "link"]),
        new("CUSTOM_ORDER_LINK", "Custom order link", "Custom orders",
            "Dear ##customer##, review your order ##order## from ##shop## here: ##link##", ["customer", "order", "shop", "link"])
    ];

    /// <summary>
    /// Codes match without regard to case, so "password_reset_otp" finds the first entry. An
    /// unknown code throws KeyNotFoundException naming that code instead of returning null.
    /// </summary>
    public static SmsTemplateDefinition Get(string code) =>
        All.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase))
        ?? throw new KeyNotFoundException($"Unknown SMS notification '{code}'.");
}
