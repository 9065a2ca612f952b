namespace POS.Shared.Dtos;

public class CustomerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string AlternatePhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string CustomerCode { get; set; } = string.Empty;
    public string CustomerType { get; set; } = string.Empty;
    public string ContactPerson { get; set; } = string.Empty;
    public string VehicleNumber { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string PlaceOfSupply { get; set; } = string.Empty;
    public string Pan { get; set; } = string.Empty;
    public string GstRegistrationType { get; set; } = string.Empty;
    public string BillingAddressLine2 { get; set; } = string.Empty;
    public string BillingCity { get; set; } = string.Empty;
    public string BillingState { get; set; } = string.Empty;
    public string BillingPostalCode { get; set; } = string.Empty;
    public string BillingCountry { get; set; } = string.Empty;
    public string ShippingAddress { get; set; } = string.Empty;
    public string ShippingCity { get; set; } = string.Empty;
    public string ShippingState { get; set; } = string.Empty;
    public string ShippingPostalCode { get; set; } = string.Empty;
    public string ShippingCountry { get; set; } = string.Empty;
    public int CreditDays { get; set; }
    public decimal CreditLimit { get; set; }
    public string BankAccountHolderName { get; set; } = string.Empty;
    public string BankName { get; set; } = string.Empty;
    public string BankBranch { get; set; } = string.Empty;
    public string BankAccountNumber { get; set; } = string.Empty;
    public string BankAccountType { get; set; } = string.Empty;
    public string BankIfscCode { get; set; } = string.Empty;
    public string UpiId { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public DateTime? DateOfBirth { get; set; }
    public DateTime? AnniversaryDate { get; set; }
    public bool IsActive { get; set; }
    public int LoyaltyPoints { get; set; }
    public decimal TotalSpend { get; set; }
    public DateTime? LastPurchaseAt { get; set; }
    public int InvoiceCount { get; set; }
}

public class CustomerUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string AlternatePhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string CustomerCode { get; set; } = string.Empty;
    public string CustomerType { get; set; } = string.Empty;
    public string ContactPerson { get; set; } = string.Empty;
    public string VehicleNumber { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string PlaceOfSupply { get; set; } = string.Empty;
    public string Pan { get; set; } = string.Empty;
    public string GstRegistrationType { get; set; } = string.Empty;
    public string BillingAddressLine2 { get; set; } = string.Empty;
    public string BillingCity { get; set; } = string.Empty;
    public string BillingState { get; set; } = string.Empty;
    public string BillingPostalCode { get; set; } = string.Empty;
    public string BillingCountry { get; set; } = string.Empty;
    public string ShippingAddress { get; set; } = string.Empty;
    public string ShippingCity { get; set; } = string.Empty;
    public string ShippingState { get; set; } = string.Empty;
    public string ShippingPostalCode { get; set; } = string.Empty;
    public string ShippingCountry { get; set; } = string.Empty;
    public int CreditDays { get; set; }
    public decimal CreditLimit { get; set; }
    public string BankAccountHolderName { get; set; } = string.Empty;
    public string BankName { get; set; } = string.Empty;
    public string BankBranch { get; set; } = string.Empty;
    public string BankAccountNumber { get; set; } = string.Empty;
    public string BankAccountType { get; set; } = string.Empty;
    public string BankIfscCode { get; set; } = string.Empty;
    public string UpiId { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public DateTime? DateOfBirth { get; set; }
    public DateTime? AnniversaryDate { get; set; }
    public bool IsActive { get; set; } = true;
}
