using POS.Shared.Entities;

namespace POS.Shared.Dtos;

/// <summary>
/// A customer create or mutable-profile correction. Only the explicit
/// customer_save/customer_update operations may update an existing ID; nested
/// publication snapshots must never become a second customer profile writer.
/// Balance remains owned by ledger-derived magnitude and is not replay state.
/// </summary>
public sealed record OutletCustomerSnapshotDto(Customer Before, Customer After);
