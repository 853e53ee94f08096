/*
 * Show builds a tutorial text box dialog, stores its text, size, position and flags, and passes it
 * to DialogModule. OnSetup applies these to the TutorialTextBox component on the dialog's
 * transform. Any pointer-down on the touch panel cancels the dialog.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
	//====================================================
	/// <summary>텍스트가 있는 Panel을 표시한다.</summary>
	//----------------------------------------------------
	public class TutorialTextBoxDialog : Dialog
	{
		public override string PrefabName { get { return "UI/TutorialTextBox"; } }

		bool isTweenCursor;
		bool withoutCharacter;
		string text;
		Vector2 rectVec;
		Vector2 position;
		TutorialTextBox textBox;

		protected override bool OnSetup(RectTransform parentTr)
		{
			base.OnSetup(parentTr);
			textBox = Tr.GetComponent<TutorialTextBox>();
			textBox.SetText(text, 1f);

			// The flag chooses which sizing call gets rectVec's x and y.
			if (withoutCharacter)
			{
				textBox.SetRectWithoutCharacter(rectVec.x, rectVec.y);
			}
			else
			{
				textBox.SetRect(rectVec.x, rectVec.y);
			}
			textBox.transform.SetPositionXY(position);
			textBox.SetCursorBlink(isTweenCursor);
			textBox.SetTouchEnable(true);
			return true;
		}

		[Handler("DialogCanvas/Touch")]
		void Handler_ScreenPanel(InputAssistant.PointerDown msg)
		{
			// Any press on the touch area closes the dialog with the Cancel type.
			Cancel(DialogCancelType.Cancel);
		}

		//====================================================
		/// <summary>Popup을 표시한다.</summary>
		//----------------------------------------------------
		public static TutorialTextBoxDialog Show(string text_, Vector2 rectVec_, Vector2 pos, bool isTweenCursor_, bool withoutCharacter_ = false, DialogOptions options = DialogOptions.AutoClose)
		{
			// The fields are set before DialogModule.Show, because OnSetup reads them.
			var dlg = new TutorialTextBoxDialog();
			dlg.text = text_;
			dlg.rectVec = rectVec_;
			dlg.position = pos;
			dlg.isTweenCursor = isTweenCursor_;
			dlg.withoutCharacter = withoutCharacter_;
			dlg.Options = options;
			DialogModule.Show(dlg);

			return dlg;
		}
	}
}
