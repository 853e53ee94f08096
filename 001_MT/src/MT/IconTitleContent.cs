/*
 * Pooled dialog content showing a sprite loaded from the Resources path in Image beside the string
 * in Text. The image is hidden when no sprite loads at that path.
 */
using UnityEngine;
using UnityEngine.UI;

using Melvezo;

namespace MT {
	public class IconTitleContent : DialogContent {

		[PrefabPool("DialogIconTitleContent")]
		private RectTransform tr = null;

		[PrefabPool("DialogIconTitleContent", ChildPath = "Image")]
		private Image image = null;

		[PrefabPool("DialogIconTitleContent", ChildPath = "Image")]
		private AspectRatioFitter aspectRatioFitter;

		[PrefabPool("DialogIconTitleContent", ChildPath = "Text")]
		private Text text = null;

		public string Image { get; set; }

		public string Text {get; set;}

		protected override bool OnSetup(RectTransform parent) {
			tr.SetActive(true);
			tr.SetParent(parent, false);

			Sprite sprite = Resources.Load<Sprite>(Image);
			image.SetActive(sprite != null);

			if (sprite != null) {
				image.sprite = sprite;
				Rect rect = sprite.rect;
				// Keeps the sprite's proportions; for example, a 200 by 100 sprite gives an aspect
				// ratio of 2.
				aspectRatioFitter.aspectRatio = rect.width / rect.height;
			}
				

			text.SetText(Text);

			return true;
		}

		protected override void OnCleanup() {

		}
	}
}
