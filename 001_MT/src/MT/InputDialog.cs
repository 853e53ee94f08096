/*
 * Builds a text-entry dialog from the UI/InputDialog prefab. A static Show overload fills Title,
 * Content, OkButton and CancelButton, hands the instance to DialogModule, and returns it so the
 * caller can read Input later. OnSetup then looks up the child widgets and copies those strings
 * into them, hiding the title and the cancel button when their strings are empty. The Ok and
 * Cancel handlers play a click sound and end the dialog with Confirm or Cancel.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class InputDialog : Dialog
	{
		protected RectTransform TitleTr;
		protected Text TitleText;
		protected RectTransform ContentTr;
		protected Text ContentText;
		protected InputField InputField;
		protected RectTransform OkButtonTr;
		protected Text OkButtonText;
		protected RectTransform CancelButtonTr;
		protected Text CancelButtonText;

		public override string PrefabName => "UI/InputDialog";

		public string Title { get; protected set; }
		public string Content { get; protected set; }
		public string OkButton { get; protected set; }
		public string CancelButton { get; protected set; }

		/// <summary>
		/// Reads and writes the InputField's text directly, so it works only after OnSetup has
		/// assigned InputField.
		/// </summary>
		public string Input
		{
			get => InputField.text;
			set => InputField.text = value;
		}

		protected override bool OnSetup(RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			TitleTr		= Tr.FindChildByName<RectTransform>("TitleText");
			TitleText	= Tr.FindChildByName<Text>("TitleText");
			// Content is shown through the input field's placeholder text, not as the entered
			// value.
			ContentTr	= Tr.FindChildByName<RectTransform>("Placeholder");
			ContentText = Tr.FindChildByName<Text>("Placeholder");
			InputField	= Tr.FindChildByName<InputField>("InputField");
			OkButtonTr	= Tr.FindChildByPath<RectTransform>("OkButton");
			OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
			CancelButtonTr = Tr.FindChildByPath<RectTransform>("CancelButton");
			CancelButtonText = Tr.FindChildByPath<Text>("CancelButton/Text");

			if (Title.IsNullOrEmpty())
			{
				TitleTr.SetActive(false);
			}
			else
			{
				TitleTr.SetActive(true);
				TitleText.SetText(Title);
			}

			ContentText.SetText(Content);
			OkButtonText.SetText(OkButton);

			if (CancelButton.IsNullOrEmpty())
			{
				CancelButtonTr.SetActive(false);
			}
			else
			{
				CancelButtonTr.SetActive(true);
				CancelButtonText.SetText(CancelButton);
			}

			return true;
		}

		[Handler("./OkButton")]
		void Handler_OkButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./CancelButton")]
		void Handler_CancelButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick", 1f, 0f);
			Cancel(DialogCancelType.Cancel);
		}

		/// <summary>
		/// Passes string.Empty for both the title and the cancel label, so OnSetup hides both; the
		/// overload that takes a title hides only the cancel button.
		/// </summary>
		public static InputDialog Show(string content,	string ok, DialogOptions options = DialogOptions.AutoClose)	{
			return Show(string.Empty, content, ok, string.Empty, options);
		}

		public static InputDialog Show(string title, string content, string ok, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(title, content, ok, string.Empty, options);
		}

		public static InputDialog Show(string title, string content, string ok, string cancel, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new InputDialog
			{
				Title = title,
				Content = content,
				Options = options,
				OkButton = ok,
				CancelButton = cancel
			};

			DialogModule.Show(dialog);

			return dialog;
		}
	}
}
