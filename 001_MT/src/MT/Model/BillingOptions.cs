/*
 * Static special-offer settings marked for dev-variable binding; the always-enable flag starts
 * false and the two times start at 3600 and 60.
 */
using UnityEngine;
using Melvezo;

namespace MT.Model
{
	[DevVariableGroup]
	public static class BillingOptions
	{
		[DevVariableBind]
		public static bool	AlwaysEnableSpecialOffer = false;

		[DevVariableBind]
		public static int	SpecialOfferTime = 3600;

		[DevVariableBind]
		public static int	SpecialOfferCheckTime = 60;

	}
}
