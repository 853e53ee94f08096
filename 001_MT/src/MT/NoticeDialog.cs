/*
 * Shows a notice with an optional title and auto-close duration; every Show overload funnels into
 * the four-argument one, which builds the dialog and passes it to DialogModule.
 */
using Melvezo;
using UnityEngine.UI;

namespace MT
{
	public class NoticeDialog : TextDialogBase
	{
		public override string PrefabName => "UI/NoticeDialog";

		/// <summary>
		/// Overloads that lack a title pass string.Empty, and those that lack a duration pass 0f.
		/// </summary>
		public static NoticeDialog Show(string content, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(string.Empty, content, options);
		}

		public static NoticeDialog Show(string content, float autoClose, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(string.Empty, content, autoClose, options);
		}

		public static NoticeDialog Show(string title, string content, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(title, content, 0f, options);
		}

		public static NoticeDialog Show(string title, string content, float autoClose, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new NoticeDialog
			{
				Title = title,
				Content = content,
				Options = options,
				AutoClose = autoClose
			};

			DialogModule.Show(dialog);

			return dialog;
		}
	}
}
