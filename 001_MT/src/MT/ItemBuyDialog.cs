/*
 * Asks the player to confirm buying an Eraser, Scissors or Hammer booster for a coin price. Show
 * stores the item type and price and passes the dialog to DialogModule. OnSetup picks the
 * localized title and description keys for that item, writes the price onto the Ok button and
 * shows only the matching item image. Any other ItemType makes OnSetup return false before the
 * price or images are touched.
 */
using Melvezo;
using UnityEngine.UI;

namespace MT
{
	public class ItemBuyDialog : Dialog
	{
		protected Text TitleText;
		protected Text DescText;
		protected Text GoldValueText;
		protected Image EraserImage;
		protected Image ScissorsImage;
		protected Image HammerImage;
		public override string PrefabName => "UI/ItemBuyDialog";

		public ItemType ItemType { get; protected set; }
		public int Price { get; protected set; }

		protected override bool OnSetup(UnityEngine.RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			TitleText = Tr.FindChildByPath<Text>("TitleFrame/TitleText");
			DescText = Tr.FindChildByPath<Text>("DescText");
			GoldValueText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
			ScissorsImage = Tr.FindChildByPath<Image>("ScissorsImage");
			EraserImage = Tr.FindChildByPath<Image>("EraserImage");
			HammerImage = Tr.FindChildByPath<Image>("HammerImage");

			switch (ItemType)
			{
				case ItemType.Eraser:
					TitleText.SetLocalizedText("dialog_buyingEraser");
					DescText.SetLocalizedText("booster_desc4");
					break;
				case ItemType.Scissors:
					TitleText.SetLocalizedText("dialog_buyingScissors");
					DescText.SetLocalizedText("booster_desc5");
					break;
				case ItemType.Hammer:
					TitleText.SetLocalizedText("dialog_buyingHammer");
					DescText.SetLocalizedText("booster_desc6");
					break;
				default:
					return false;
			}

			GoldValueText.SetText(Price.ToString());
			EraserImage.SetActive(ItemType == ItemType.Eraser);
			ScissorsImage.SetActive(ItemType == ItemType.Scissors);
			HammerImage.SetActive(ItemType == ItemType.Hammer);

			return true;
		}

		[Handler("./OkButton")]
		void Handler_OkButton(InputAssistant.Clicked msg)
		{
			// Only the sound depends on whether the coin balance covers Price: for example, a
			// Price of 100 with 80 coins plays ButtonClick. The dialog confirms Ok either way, so
			// the caller decides what to do with the result.
			if (Price <= SyncResources.Coin)
			{
                SoundModule.PlaySound("PayCoin", 1f, 0f);
            }
			else
			{
				SoundModule.PlaySound("ButtonClick", 1f, 0f);
			}
			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./CloseButton")]
		void Handler_CancelButton(InputAssistant.Clicked msg)
		{
            SoundModule.PlaySound("ButtonClick", 1f, 0f);
            Cancel(DialogCancelType.Cancel);
		}

		/// <summary>
		/// The eraserPrice argument becomes Price for whichever item type is passed.
		/// </summary>
		public static ItemBuyDialog Show(ItemType itemType, int eraserPrice, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new ItemBuyDialog
			{
				ItemType = itemType,
				Price = eraserPrice,
				Options = options
			};

			DialogModule.Show(dialog);

			return dialog;
		}
	}
}
