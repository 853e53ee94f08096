/*
 * Confirmation dialog that lists the chosen costumes and their combined price. Show fills Items
 * and Price before passing the dialog to DialogModule, and OnSetup reads both, so they must be set
 * first. The OK button confirms with Ok and the close button cancels with Cancel; both play a
 * click sound.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	/// <summary>옷장에서 고른 코스튬들을 한꺼번에 살지 묻는다</summary>
	public class CostumeBuyDialog : Dialog
	{
		public override string PrefabName => "UI/CostumeBuyDialog";

		public List<CostumeItem> Items { get; protected set; }
		public CostumeSalePrice Price { get; protected set; }

		private List<CostumeItemView> itemViews = new List<CostumeItemView>();

		protected override bool OnSetup(RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			var contentTr = Tr.FindChildByPath<RectTransform>("Scroll View/Content");
			// Each item gets a pooled view shown as Unlocked, and OnCleanup returns the views
			// through Smart.Cleanup.
			foreach (var item in Items)
				itemViews.Add(EntityPool<CostumeItemView>.Spawn(contentTr, item, CostumeState.Unlocked));

			var goldTr = Tr.FindChildByPath<RectTransform>("OkButton/Gold");
			// Each currency is shown only for a positive price; for example, Gold 0 with
			// EventTicket 5 shows only the ticket.
			goldTr.SetActive(0 < Price.Gold);
			Tr.FindChildByPath<Text>("OkButton/Gold/Text").SetText(Price.Gold.ToString());

			var ticketTr = Tr.FindChildByPath<RectTransform>("OkButton/EventTicket");
			ticketTr.SetActive(0 < Price.EventTicket);
			Tr.FindChildByPath<Text>("OkButton/EventTicket/Text").SetText(Price.EventTicket.ToString());

			return true;
		}

		protected override void OnCleanup()
		{
			Smart.Cleanup(ref itemViews);
			base.OnCleanup();
		}

		[Handler("./OkButton")]
		void Handler_OkButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./CloseButton")]
		void Handler_CancelButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			Cancel(DialogCancelType.Cancel);
		}

		public static CostumeBuyDialog Show(CostumeItem item, CostumeSalePrice price, DialogOptions options = DialogOptions.AutoClose)
		{
			// A single item is wrapped in a one-element list and shown the same way.
			return Show(new List<CostumeItem> { item }, price, options);
		}

		public static CostumeBuyDialog Show(List<CostumeItem> items, CostumeSalePrice price, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new CostumeBuyDialog
			{
				Items = items,
				Price = price,
				Options = options
			};

			DialogModule.Show(dialog);

			return dialog;
		}
	}
}
