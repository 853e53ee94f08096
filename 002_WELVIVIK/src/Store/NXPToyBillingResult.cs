/*
 * NXPResult whose result set holds the transactions answered to BillingPayment or BillingRestore.
 */
using System.Collections.Generic;

namespace WELVIVIK.Store
{
	public class NXPToyBillingResult : NXPResult
	{
		public class ResultSet
		{
			public List<NXPToyBillingTransaction> billingTransactions;
		}

		public NXPToyBillingResult.ResultSet result = new NXPToyBillingResult.ResultSet();
	}
}
