/*
 * Plain field-only holder for one product's id, sale flag, prices and localized texts.
 */
using System;

namespace WELVIVIK.Store
{
	public class NXPToyBillingProduct
	{
		public String productId;
		public int valid;		// 1: on sale
		public long priceAmountMicros;
		public String priceCurrencyCode;
		public String localizedPrice;
		public String localizedTitle;
		public String localizedDescription;
	}
}
