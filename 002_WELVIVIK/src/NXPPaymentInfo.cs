/*
 * Payment request data: a product id fixed at construction plus optional Meta and ServicePayload
 * string dictionaries. ToString writes each dictionary as a nested object, or null when unset.
 */
using System;
using System.Collections.Generic;

namespace WELVIVIK
{
	public class NXPPaymentInfo
	{
		private String productId;

		public NXPPaymentInfo(String productId)
		{
			this.productId = productId;
		}

		public Dictionary<String, String> Meta { get; set; }

		public Dictionary<String, String> ServicePayload { get; set; }

		public override String ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			b.append("productId", productId)
				.append("meta", Meta)
				.append("servicePayload", ServicePayload);
			return b.ToString();
		}
	}
}
