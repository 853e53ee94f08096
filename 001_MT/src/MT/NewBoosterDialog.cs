/*
 * Introduces one newly available booster, chosen by BoosterIndex. OnSetup shows only the matching
 * booster image, fills the description from localized text and shows the Ok button's use label. Ok
 * confirms and Close cancels, each after a click sound.
 */
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class NewBoosterDialog : Dialog
	{
		protected RectTransform Booster1Tr;
		protected RectTransform Booster2Tr;
		protected RectTransform Booster3Tr;
		protected RectTransform EraserTr;
		protected Text DescText;
		protected RectTransform OkButtonUseTr;
		protected readonly int BoosterAddCount = 3;

		public override string PrefabName => "UI/NewBoosterDialog";

		public int BoosterIndex { get; protected set; }

		protected override bool OnSetup(RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			Booster1Tr = Tr.FindChildByPath<RectTransform>("Booster1");
			Booster2Tr = Tr.FindChildByPath<RectTransform>("Booster2");
			Booster3Tr = Tr.FindChildByPath<RectTransform>("Booster3");
			EraserTr = Tr.FindChildByPath<RectTransform>("Eraser");
			DescText = Tr.FindChildByPath<Text>("DescText");
			OkButtonUseTr = Tr.FindChildByPath<RectTransform>("OkButton/UseText");

			string boosterText = null;
			// Indices 0 to 3 map to booster_desc1 through booster_desc4 and to Booster1, Booster2,
			// Booster3 and Eraser. Any other index leaves boosterText null and hides all four
			// elements.
			switch (BoosterIndex)
			{
				case 0: boosterText = I18N.GetText("booster_desc1"); break;	// 세 번 쏘기
				case 1: boosterText = I18N.GetText("booster_desc2"); break;	// 대포 쏘기
				case 2: boosterText = I18N.GetText("booster_desc3"); break;	// 벽돌 폭발
				case 3: boosterText = I18N.GetText("booster_desc4"); break;	// 지우개
			}

			Booster1Tr.SetActive(BoosterIndex == 0);
			Booster2Tr.SetActive(BoosterIndex == 1);
			Booster3Tr.SetActive(BoosterIndex == 2);
			EraserTr.SetActive(BoosterIndex == 3);
			DescText.SetText(boosterText);
			OkButtonUseTr.SetActive(true);
			PopupOpenSound = "PopUpShow01";

			return true;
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

		/// <summary>
		/// Only BoosterIndex and Options are set here; everything visible is derived from
		/// BoosterIndex in OnSetup.
		/// </summary>
		public static NewBoosterDialog Show(int boosterIndex, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new NewBoosterDialog
			{
				BoosterIndex = boosterIndex,
				Options = options
			};

			DialogModule.Show(dialog);

			return dialog;
		}
	}
}
