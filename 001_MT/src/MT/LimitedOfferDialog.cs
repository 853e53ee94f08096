/*
 * Presents a time-limited offer of two in-app products from a SpecialOfferRow, using a prefab name
 * chosen by the caller. OnSetup reads prices, discount percentages and purchase state from the
 * injected BillingModule and from SyncResources. It then starts a timer chore that refreshes the
 * remaining-time text from SpecialOfferModule once per game second. Choosing an offer records its
 * product id in Params under "pid" and confirms; the close button or a LimitedOfferEnd message
 * cancels. The detail buttons open a costume view for one product and wait for it to open.
 */
using System.Collections;
using Melvezo;
using MT.Common;
using UnityEngine.UI;

namespace MT
{
	public class LimitedOfferDialog : Dialog
	{
		[Injection]
		private BillingModule billingModule;
		[Injection]
		private SpecialOfferModule specialOfferModule;

		private Button button1;
		private UIEffect button1Effect;
		private Text button1Text;
		private Text tag1PercentText;

		private Button button2;
		private UIEffect button2Effect;
		private Text button2Text;
		private Text tag2PercentText;


		[Managed]
		private Chore timerChore;
		private Text timerText;

		protected string LimitedOfferPrefab;
		public override string PrefabName => LimitedOfferPrefab;

		public SpecialOfferRow Offer { get; protected set; }

		protected override bool OnSetup(UnityEngine.RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			button1 = Tr.FindChildByPath<Button>("OkButton0");
			button1Effect = Tr.FindChildByPath<UIEffect>("OkButton0");
			button1Text = Tr.FindChildByPath<Text>("OkButton0/Text");
			tag1PercentText = Tr.FindChildByPath<Text>("0/Tag_Sale/Sticker/Percent");

			button2 = Tr.FindChildByPath<Button>("OkButton1");
			button2Effect = Tr.FindChildByPath<UIEffect>("OkButton1");
			button2Text = Tr.FindChildByPath<Text>("OkButton1/Text");
			tag2PercentText = Tr.FindChildByPath<Text>("1/Tag_Sale/Sticker/Percent");

			timerText = Tr.FindChildByPath<Text>("Timer/Time");

			var item1 = billingModule.FindPayItemById(Offer.ProductId1);
			var product1 = billingModule.FindProductById(Offer.ProductId1);
			var item2 = billingModule.FindPayItemById(Offer.ProductId2);
			var product2 = billingModule.FindProductById(Offer.ProductId2);
			// Shows the store's localized price when the product is found; otherwise it falls back
			// to the pay item's Price with a dollar sign in front, so a Price of 4.99 shows
			// "$4.99".
			button1Text.SetText(product1 == null ? "$" + item1.Price : product1.LocalizedPrice);
			button2Text.SetText(product2 == null ? "$" + item2.Price : product2.LocalizedPrice);

			var args1 = billingModule.FindPayItemArgsById(Offer.ProductId1);
			tag1PercentText.SetText(args1.Discount + "%");
			var args2 = billingModule.FindPayItemArgsById(Offer.ProductId2);
			tag2PercentText.SetText(args2.Discount + "%");

			// A product already listed in BoughtIds has its Button disabled and its UIEffect
			// enabled; an unbought product gets the reverse.
			var enableOk1 = !SyncResources.InAppPayInfo.BoughtIds.Contains(Offer.ProductId1);
			var enableOk2 = !SyncResources.InAppPayInfo.BoughtIds.Contains(Offer.ProductId2);
			button1.enabled = enableOk1;
			button1Effect.enabled = !enableOk1;
			button2.enabled = enableOk2;
			button2Effect.enabled = !enableOk2;

			PopupOpenSound = "PopUpShow02";

			// 타이머 시작
			timerChore = Chore.Execute(TimerChore);

			return true;
		}

		[Handler("./OkButton0")]
		void Handler_OkButton0(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			// The chosen product id travels in Params, so whoever handles the Ok result knows
			// which offer was picked.
			Params.Add("pid", Offer.ProductId1);
			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./OkButton1")]
		void Handler_OkButton1(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			Params.Add("pid", Offer.ProductId2);
			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./DetailButton", ChoreScheme.Single)]
		IEnumerator Handler_DetailButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			// The parent object's name is parsed as the offer index, matching the "0" and "1"
			// children looked up in OnSetup.
			var name = msg.GameObject.transform.parent.name;
			yield return OpenCostumeViewDialog(name.ToInt());
		}

		[Handler("./CloseButton")]
		void Handler_CancelButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			Cancel(DialogCancelType.Cancel);
		}

		[Handler]
		void Handler(SpecialOfferModule.LimitedOfferEnd msg)
		{
			Cancel(DialogCancelType.Cancel);
		}

		public static LimitedOfferDialog Show(SpecialOfferRow offer, string prefabName, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new LimitedOfferDialog
			{
				Offer = offer,
				LimitedOfferPrefab = prefabName,
				Options = options
			};

			DialogModule.Show(dialog);

			return dialog;
		}

		override protected IEnumerator InAnimation()
		{
			yield return base.InAnimation();
		}

		override protected IEnumerator OutAnimation()
		{
			yield return base.OutAnimation();
		}

		IEnumerator TimerChore()
		{
			timerText.SetActive(true);
			while (true)
			{
				// The loop ends once the remaining-time text comes back empty; by then UpdateTime
				// has already cleared the label.
				if (!UpdateTime())
				{
					yield break;
				}

				yield return WaitFor.GameSeconds(1f);
			}
		}

		bool UpdateTime()
		{
			var remainText = specialOfferModule.GetLimitedOfferRemainTimeText();
			if (!remainText.IsNullOrEmpty())
			{
				timerText.SetText(remainText);
				return true;
			}
			else
			{
				timerText.SetText(string.Empty);
				return false;
			}
		}

		IEnumerator OpenCostumeViewDialog(int index)
		{
			// Index 0 selects ProductId1 and every other value selects ProductId2, so a parent
			// named "1" opens the second product.
			var pid = index == 0 ? Offer.ProductId1 : Offer.ProductId2;
			var d = specialOfferModule.ShowCostumeView(pid);
			// ShowCostumeView may return null, in which case nothing is awaited.
			if (d != null)
			{
				yield return DialogEx.WaitForOpen(d);
			}
		}
	}
}
