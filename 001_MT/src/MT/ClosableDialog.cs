/*
 * Shows a basic dialog with only an OK label, because the cancel label is set empty. The prefab is
 * the given one, or the default closable prefab when that is null.
 */
using Melvezo;

namespace MT
{
	/// <summary>확인 버튼과 닫기(X) 버튼만 있는 대화 상자</summary>
	public class ClosableDialog : BasicDialog
	{
		public override string PrefabName => OverridePrefab ?? "UI/ClosableDialog";

		/// <summary>
		/// Same as the full overload, with no prefab override.
		/// </summary>
		public static ClosableDialog Show(string title, string content, string ok, DialogOptions options = DialogOptions.AutoClose)
		{
			return Show(title, content, ok, null, options);
		}

		public static ClosableDialog Show(string title, string content, string ok, string prefabName, DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new ClosableDialog();
			dialog.Title = title;
			dialog.Content = content;
			dialog.Options = options;
			dialog.OkButton = ok;
			dialog.CancelButton = string.Empty;
			dialog.OverridePrefab = prefabName;

			DialogModule.Show(dialog);
			return dialog;
		}
	}
}
