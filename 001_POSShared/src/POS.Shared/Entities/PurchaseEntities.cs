namespace POS.Shared.Entities;

public class PurchaseOrder
{
    public List<PurchaseOrderLine> Lines { get; set; } = new();
}

public class PurchaseOrderLine
{
}

public class PurchaseReturn
{
}

public class PurchaseReturnLine
{
}

public class Supplier
{
}
