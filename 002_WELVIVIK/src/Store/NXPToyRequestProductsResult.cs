/*
 * NXPResult whose result set holds the products answered to BillingRequestProducts, null until
 * filled.
 */
using System.Collections.Generic;

namespace WELVIVIK.Store
{
	public class NXPToyRequestProductsResult : NXPResult
	{
		public class ResultSet
		{
			public List<NXPToyBillingProduct> products;
		}

		public NXPToyRequestProductsResult.ResultSet result = new NXPToyRequestProductsResult.ResultSet();
	}
}
