// Stand-in for UIWidgets (ilih): ListViewItem, the base of the components a list view makes for its items.
using UnityEngine;
using UnityEngine.UI;

namespace UIWidgets
{
	public class ListViewItem : MonoBehaviour
	{
		// position of the shown item in the list's DataSource
		public int Index = -1;

		public RectTransform RectTransform => transform as RectTransform;

		public CanvasGroup CanvasGroup
		{
			get
			{
				var group = GetComponent<CanvasGroup>();
				return group != null ? group : gameObject.AddComponent<CanvasGroup>();
			}
		}

		// graphics tinted when the item is selected
		public virtual Graphic[] GraphicsForeground => new Graphic[0];
	}
}
