namespace POS.Shared.Entities;

public class CustomOrderAttachment
{
}

public class CustomOrderLine
{
}

public class CustomOrderStatusEvent
{
}
