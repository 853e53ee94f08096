/*
 * One billing transaction: its state, product id, stamp token and service payload.
 */
using System;

namespace WELVIVIK.Store
{
	public class NXPToyBillingTransaction
	{
		public enum State
		{
			Purchased = 1,
		}

		public State state;
		public String productId;
		public String stampToken;
		public String servicePayload;
	}
}
