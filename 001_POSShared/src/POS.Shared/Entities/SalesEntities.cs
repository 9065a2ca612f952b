namespace POS.Shared.Entities;

public class TableOrder
{
    public DiningTable? DiningTable { get; set; }
    public List<TableOrderItem> Items { get; set; } = new();
}

public class TableOrderItem
{
}

public class ParkedBill
{
    public List<ParkedBillItem> Items { get; set; } = new();
}

public class ParkedBillItem
{
}

public class Payment
{
}

public class InvoiceItem
{
}

public class Customer
{
}

public class ShiftSession
{
}

public class OutletShiftTemplate
{
}
