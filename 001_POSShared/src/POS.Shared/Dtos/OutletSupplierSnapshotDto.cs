using POS.Shared.Entities;

namespace POS.Shared.Dtos;

/// <summary>
/// A supplier create or mutable-profile correction. Only the explicit
/// supplier_save/supplier_update operations may update an existing ID; business
/// document supplier snapshots must never become a second profile writer.
/// Balance remains owned by its explicit supplier-payment operation.
/// </summary>
public sealed record OutletSupplierSnapshotDto(Supplier Before, Supplier After);
