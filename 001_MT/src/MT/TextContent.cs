/*
 * Dialog content block that shows one localized string. OnSetup activates the pooled transform,
 * attaches it to the given parent, sets the text and caps the layout size, which defaults to 400
 * by 200.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
	public class TextContent : DialogContent
	{
		/// <summary>
		/// All three fields name the same pool entry, and OnSetup uses them with no null checks.
		/// </summary>
		[PrefabPool("DialogTextContent")]
		RectTransform tr;

		[PrefabPool("DialogTextContent")]
		Text text;

		[PrefabPool("DialogTextContent")]
		LayoutOption option;

        public TextContent()
        {
            MaxWidth = 400f;
            MaxHeight = 200f;
        }

        public string Text { get; set; }

		public float MaxWidth
		{
			get;
			set;
		}

		public float MaxHeight
		{
			get;
			set;
		}

		#region DialogContent

		protected override bool OnSetup(RectTransform parent)
		{
			tr.SetActive( true );
			// Passing false keeps the local layout values instead of the world position.
			tr.SetParent( parent, false );

            TextExForLocalize.SetText(text, Text);

            option.SetMaxSize( MaxWidth, MaxHeight );

			return true;
		}

		protected override void OnCleanup()
		{
        }
        #endregion 
    }
}
