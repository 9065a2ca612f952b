namespace POS.Shared.Dtos;

public class CustomOrderCakeSizeOption
{
}

public class CustomOrderReceipt
{
}

public class CustomerDocumentLineDto
{
}

public class CustomerRepairEstimateDto
{
    public Guid OperationId { get; set; } = Guid.NewGuid();
}

public class JobsheetRepairItemDto
{
    public decimal LineTotal { get; set; }
}

public class JobsheetStatusHistoryDto
{
}

public class SmsAuditDto
{
}

public class SmsOwnerMessageDto
{
}

public class SmsQueueItemDto
{
}

public class SubscriptionCatalogFeatureDto
{
}

public class SubscriptionFeatureDto
{
}
