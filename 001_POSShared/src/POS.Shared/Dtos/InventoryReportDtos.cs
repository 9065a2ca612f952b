namespace POS.Shared.Dtos;

public class InventoryProductDto
{
}

public class InventoryReorderRowDto
{
}

public class InventoryValuationCategoryDto
{
}

public class InventoryValuationRowDto
{
}

public class StockMovementDto
{
}

public class GrnLineDto
{
}

public class PurchaseOrderLineDto
{
}

public class ProductBulkImportRowResultDto
{
}

public class ProductVariantDto
{
}

public class ProductVariantUpsertDto
{
}
