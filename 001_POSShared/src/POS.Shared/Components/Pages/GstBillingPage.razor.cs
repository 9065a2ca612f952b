/*
 * Holds the state for an authorized Blazor page served at /gst-billing inside PosMainLayout:
 * optional outlet, customer and product choices, discount, coupon and advance amounts, busy flags,
 * and resize-tracking values.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages
{
	[Authorize]
	[Route("/gst-billing")]
	[Layout(typeof(PosMainLayout))]
	public partial class GstBillingPage : ComponentBase
	{
		/// <summary>
		/// Nullable, so having no outlet chosen stays distinct from an id of zero.
		/// </summary>
		private int? _outletId;
		private int? _customerId;
		private int? _productToAdd;
		private CustomerDto _selectedCustomer;
		private ProductDto _selectedProduct;
		private decimal _discountValue;
		private DiscountCouponDto _couponQuote;
		private bool _quotingCoupon;
		private decimal _advance;
		private bool _saving;
		private bool _addingCustomer;
		private bool _addingParticular;
		private bool _accountingCheckInProgress;
		private bool _accountingReady;
		private bool _resizingSummary;
		private double _resizeStartX;
		private double _resizeStartWidth;
	}
}
