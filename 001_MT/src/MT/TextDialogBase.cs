/*
 * Abstract base for dialogs made of a title and body text. After base setup it finds the TitleText
 * and ContentText children, hides the title when it is null or empty or sets it otherwise, and
 * always sets the content.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Melvezo;


namespace MT
{
	public abstract class TextDialogBase : Dialog
	{
		public string Title { get; protected set;}

		public string Content { get; protected set; }

        /// <summary>
        /// Each element is kept both as a transform, used to show or hide it, and as a Text, used
        /// to set its string, and both are found under the same child name.
        /// </summary>
        protected RectTransform TitleTr;
        protected Text TitleText;
        protected RectTransform ContentTr;
        protected Text ContentText;

		protected TextDialogBase()
		{
		}

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            this.TitleTr = Tr.FindChildByName<RectTransform>("TitleText");
            TitleText = Tr.FindChildByName<Text>("TitleText");
            this.ContentTr = Tr.FindChildByName<RectTransform>("ContentText");
            ContentText = Tr.FindChildByName<Text>("ContentText");

            // An empty title hides the whole title element instead of leaving a blank line.
            if (Title.IsNullOrEmpty() == true)
            {                
                this.TitleTr.SetActive(false);
            }
            else
            {
                this.TitleTr.SetActive(true);
                TextExForLocalize.SetText(this.TitleText, this.Title);
            }            

            // Content is set even when empty, with no check.
            TextExForLocalize.SetText(this.ContentText, this.Content);            

            return true;
        }
	}
}
