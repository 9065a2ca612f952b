/*
 * Maps three sealed custom order child types, which add no members, to their own tables in the
 * outlet schema through Table attributes.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace POS.Shared.Entities;

[Table("CustomOrderAttachments", Schema = "outlet")]
public sealed class CustomOrderAttachment : CustomOrderScopedChild
{
}

[Table("CustomOrderLines", Schema = "outlet")]
public sealed class CustomOrderLine : CustomOrderScopedChild
{
}

[Table("CustomOrderStatusEvents", Schema = "outlet")]
public sealed class CustomOrderStatusEvent : CustomOrderScopedChild
{
}
