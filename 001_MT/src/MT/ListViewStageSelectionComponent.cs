/*
 * Renders one stage-summary row. SetData copies each string of a ListViewStageSelectionDescription
 * into the Text of the same name through TextExForLocalize. An objective icon appears only when a
 * sprite is given, so a stage with one objective shows no second icon.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	// ----------------------------------------
	// ListViewStageSelectionComponent
	// ----------------------------------------
	public class ListViewStageSelectionComponent : ListViewItem, IViewData<ListViewStageSelectionDescription>
	{
		/// <summary>
		/// These references are serialized for wiring in the prefab; each one is filled from the
		/// description field of the same name.
		/// </summary>
		[SerializeField]
		public Text Stage;

		[SerializeField]
		public Text Turn;

		[SerializeField]
		public Image ObjectiveIcon1;

		[SerializeField]
		public Text ObjectiveTitle1;

		[SerializeField]
		public Text ObjectiveValue1;

		[SerializeField]
		public Image ObjectiveIcon2;

		[SerializeField]
		public Text ObjectiveTitle2;

		[SerializeField]
		public Text ObjectiveValue2;

		[SerializeField]
		public Text ColorCount;

		[SerializeField]
		public Text Screen;

		[SerializeField]
		public Text ScreenSize;

		// Property 
		public override Graphic[] GraphicsForeground => new Graphic[] { Stage, Turn, ObjectiveTitle1, ObjectiveValue1, ObjectiveTitle2, ObjectiveValue2, ColorCount, Screen, ScreenSize };

		// implementations of IViewData 
		public virtual void SetData(ListViewStageSelectionDescription item)
		{
			// A null item blanks every text and hides both icons, so the row shows nothing instead
			// of values left from an earlier item.
			if (item == null)
			{
				TextExForLocalize.SetText(Stage, string.Empty);
				TextExForLocalize.SetText(Turn, string.Empty);
				SetOjbectiveIcon(ObjectiveIcon1, null);
				TextExForLocalize.SetText(ObjectiveTitle1, string.Empty);
				TextExForLocalize.SetText(ObjectiveValue1, string.Empty);
				SetOjbectiveIcon(ObjectiveIcon2, null);
				TextExForLocalize.SetText(ObjectiveTitle2, string.Empty);
				TextExForLocalize.SetText(ObjectiveValue2, string.Empty);
				TextExForLocalize.SetText(ColorCount, string.Empty);
				TextExForLocalize.SetText(Screen, string.Empty);
				TextExForLocalize.SetText(ScreenSize, string.Empty);
			}
			else
			{
				TextExForLocalize.SetText(Stage, item.Stage);
				TextExForLocalize.SetText(Turn, item.Turn);
				SetOjbectiveIcon(ObjectiveIcon1, item.ObjectiveIcon1);
				TextExForLocalize.SetText(ObjectiveTitle1, item.ObjectiveTitle1);
				TextExForLocalize.SetText(ObjectiveValue1, item.ObjectiveValue1);
				SetOjbectiveIcon(ObjectiveIcon2, item.ObjectiveIcon2);
				TextExForLocalize.SetText(ObjectiveTitle2, item.ObjectiveTitle2);
				TextExForLocalize.SetText(ObjectiveValue2, item.ObjectiveValue2);
				TextExForLocalize.SetText(ColorCount, item.ColorCount);
				TextExForLocalize.SetText(Screen, item.Screen);
				TextExForLocalize.SetText(ScreenSize, item.ScreenSize);
			}
		}

		/// <summary>
		/// Both assigns the sprite and toggles the icon's GameObject on sprite != null, so a null
		/// sprite disables the Image rather than leaving it visible with no sprite.
		/// </summary>
		void SetOjbectiveIcon(Image iconObj, [JetBrains.Annotations.CanBeNull] Sprite sprite)
		{
			iconObj.sprite = sprite;
			iconObj.gameObject.SetActive(sprite != null);
		}
	}
}
