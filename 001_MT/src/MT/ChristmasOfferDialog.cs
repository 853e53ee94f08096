/*
 * Creates a limited offer dialog with the Christmas prefab and the given offer, shows it through
 * the dialog module and returns it.
 */
using Melvezo;
using MT.Common;

namespace MT
{
	/// <summary>크리스마스 한정 오퍼 (type=christmas)</summary>
	public class ChristmasOfferDialog : LimitedOfferDialog
	{
		public static ChristmasOfferDialog Show(SpecialOfferRow offer, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new ChristmasOfferDialog
			{
				Offer = offer,
				LimitedOfferPrefab = "UI/ChristmasOfferDialog",
				Options = options
			};

			DialogModule.Show(dialog);

			return dialog;
		}
	}
}
