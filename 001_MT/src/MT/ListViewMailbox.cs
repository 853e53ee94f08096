/*
 * Mailbox list view that can fade out and remove a mail row, toggle row buttons, and find the
 * first shown mail that carries an infinite-heart attachment.
 */
using System.Collections;
using Melvezo;
using MT.Common;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class ListViewMailbox : UIWidgets.ListViewCustom<ListViewMailboxComponent, ListViewMailboxDescription>
    {
        private bool isInited = false;
        private const float CLEAR_ANIMATION_DURATION = 0.7f;
        private const float SCROLL_ANIMATION_DURATION = 0.3f;

        public override void Init()
        {
            if (isInited)
                return;
            isInited = true;

            base.Init();
        }

		public void EnableAllButtons(bool enable)
		{
			foreach (ListViewMailboxComponent item in components)
				item.EnableButton(enable);
		}

		public IEnumerator RemoveItemWithAnimation(int index)
		{
			var target = GetItemComponent(index);
			// An index with no component returns at once, without removing the item.
			if (target == null)
				yield break;

			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.CubicOut,
				CanvasGroup = target.CanvasGroup,
				AlphaFrom = 1,
				AlphaTo = 0,
				Duration = CLEAR_ANIMATION_DURATION
			});

			// Alpha is restored to 1 before Remove, so the component is not left transparent if it
			// later shows another item.
			target.CanvasGroup.alpha = 1;
			Remove(index);
			new MailBoxDialog.ContentCountChanged().Dispatch();
		}

		public int FindFirstInfinityHeart()
		{
			// Only existing components are searched; int.MinValue is returned when none has an
			// InfiniteHeart attachment.
			foreach (ListViewMailboxComponent item in components)
			{
				if (null != item.Mail)
				{
					foreach (ServerItem serverItem in item.Mail.Attachments)
					{
						if (ServerItemType.InfiniteHeart == serverItem.Type)
							return item.Index;
					}
				}
			}
			return int.MinValue;
		}
	}
}
