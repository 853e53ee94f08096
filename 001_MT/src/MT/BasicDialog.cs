/*
 * Builds and shows a text dialog with optional OK and Cancel buttons on top of TextDialogBase. The
 * static Show overloads set the title, content, options, button labels and an optional prefab path
 * on a new instance, then hand it to DialogModule.Show. When the dialog is set up, OnSetup finds
 * the button children of the prefab and hides each button whose label is null or empty. OK
 * confirms the dialog, while Cancel and Close both cancel it. Wait wraps Show in an enumerator
 * that finishes when the dialog closes.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class BasicDialog : TextDialogBase
	{
		protected RectTransform OkButtonTr;
		protected Text OkButtonText;
		protected RectTransform CancelButtonTr;
		protected Text CancelButtonText;

		/// <summary>
		/// Null selects the default "UI/BasicDialog" prefab; only the Show overloads that take
		/// prefabName write it.
		/// </summary>
		protected string OverridePrefab;
		public override string PrefabName => OverridePrefab ?? "UI/BasicDialog";

		public string OkButton { get; protected set; }
		public string CancelButton { get; protected set; }

		/// <summary>
		/// Labels must be assigned before setup, because visibility is decided here. An empty label
		/// hides its button, such as the string.Empty cancel label passed by the single-button Show
		/// overloads. A prefab without an OkButton or CancelButton child skips that block. Always
		/// returns true.
		/// </summary>
		protected override bool OnSetup(RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
			OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
			CancelButtonTr = Tr.FindChildByPath<RectTransform>("CancelButton");
			CancelButtonText = Tr.FindChildByPath<Text>("CancelButton/Text");

			if (OkButtonTr != null)
			{
				if (OkButton.IsNullOrEmpty())
				{
					OkButtonTr.SetActive(false);
				}
				else
				{
					OkButtonTr.SetActive(true);
					OkButtonText.SetText(OkButton);
				}
			}

			if (CancelButtonTr != null)
			{
				if (CancelButton.IsNullOrEmpty())
				{
					CancelButtonTr.SetActive(false);
				}
				else
				{
					CancelButtonTr.SetActive(true);
					CancelButtonText.SetText(CancelButton);
				}
			}

			return true;
		}

		[Handler("./OkButton")]
		void Handler_OkButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			Confirm();
		}

		[Handler("./CancelButton")]
		void Handler_CancelButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			Cancel();
		}

		/// <summary>
		/// The close button behaves like Cancel, so a dialog closed this way is not confirmed.
		/// </summary>
		[Handler("./CloseButton")]
		void Handler_CloseButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			Cancel();
		}

		#region Wait

		/// <summary>
		/// Yield the result from a coroutine to pause until the user dismisses the dialog; this
		/// overload has no title and no cancel button.
		/// </summary>
		public static IEnumerator Wait(string content, string ok, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(string.Empty, content, ok, options).WaitForClose();
		}

		public static IEnumerator Wait(string title, string content, string ok, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(title, content, ok, options).WaitForClose();
		}

		#endregion

		#region Show

		public static BasicDialog Show(string content, string ok, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(string.Empty, content, ok, string.Empty, null, options);
		}

		public static BasicDialog Show(string title, string content, string ok, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(title, content, ok, string.Empty, null, options);
		}

		public static BasicDialog Show(string title, string content, string ok, string cancel, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(title, content, ok, cancel, null, options);
		}
		
		/// <summary>
		/// Every other Show overload ends here, with a null prefabName to keep the default prefab.
		/// The dialog is passed to DialogModule before it is returned, so callers get the live
		/// instance to wait on or inspect.
		/// </summary>
		public static BasicDialog Show(string title, string content, string ok, string cancel, string prefabName, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new BasicDialog();
			dialog.Title = title;
			dialog.Content = content;
			dialog.Options = options;
			dialog.OkButton = ok;
			dialog.CancelButton = cancel;
			dialog.OverridePrefab = prefabName;

			DialogModule.Show(dialog);
			return dialog;
		}

		/// <summary>
		/// Matches the overload above but also sets PopupOpenSound before showing.
		/// </summary>
		public static BasicDialog Show(string title, string content, string ok, string cancel, string prefabName, string popupOpenSound, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new BasicDialog();
			dialog.Title = title;
			dialog.Content = content;
			dialog.Options = options;
			dialog.OkButton = ok;
			dialog.CancelButton = cancel;
			dialog.OverridePrefab = prefabName;
			dialog.PopupOpenSound = popupOpenSound;

			DialogModule.Show(dialog);
			return dialog;
		}

		#endregion
	}
}
