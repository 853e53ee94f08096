/*
 * List row for the mailbox. SetData stores a description and shows either the ad layout or the
 * mail layout. The mail layout holds the sender, text, time left, item count, heart, icon and up
 * to Pictures.Count sender images. Pop shortens the stored group of mails from the end and redraws
 * through SetData, and EnableButton switches every listed button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using Melvezo;
using MT.Common;

namespace MT
{
	public class ListViewMailboxComponent : ListViewItem, IViewData<ListViewMailboxDescription>
	{
		[SerializeField] public RectTransform MailLayout;
		[SerializeField] public RectTransform AdLayout;
		[SerializeField] public Text SenderName;
		[SerializeField] public Text Text;
		[SerializeField] public Text TimeLeftText;
		[SerializeField] public Text ItemCountText;
		[SerializeField] public Image Heart;
		[SerializeField] public Image MailIcon;
		[SerializeField] public List<Image> Pictures;
		[SerializeField] public List<Button> Buttons;

		private ListViewMailboxDescription data;

		public MailType MailType { get { return data.MailType; } }
		/// <summary>
		/// Returns null before any data is set.
		/// </summary>
		public Mail Mail { get { return data != null ? data.Mail : null; } }
		public List<long> MailIds { get { return data.MailIds; } }
		public List<long> SenderIds { get { return data.SenderIds; } }

		public void SetData(ListViewMailboxDescription item)
		{
			data = item;
			if (item == null)
				return;

			// Ad rows stop after swapping layouts, so the mail fields keep whatever was last set.
			MailLayout.SetActive(!item.IsAdItem);
			AdLayout.SetActive(item.IsAdItem);
			if (item.IsAdItem)
				return;

			SenderName.SetText(item.SenderName);
			Text.SetText(item.Text ?? string.Empty);
			TimeLeftText.SetText(item.TimeLeftText ?? string.Empty);
			// Three items show as x3; zero or fewer leaves the text empty.
			ItemCountText.SetText(0 < item.ItemCount ? "x" + item.ItemCount : string.Empty);

			Heart.transform.SetActive(item.MailType == MailType.Heart || item.MailType == MailType.HeartAsking);
			MailIcon.transform.SetActive(item.Icon != null);
			if (item.Icon != null)
				MailIcon.sprite = item.Icon;

			for (int i = 0; i < Pictures.Count; ++i)
			{
				// Picture slots beyond the sprite count are hidden, and all of them are hidden
				// when Sprites is null.
				var hasPicture = item.Sprites != null && i < item.Sprites.Count;
				Pictures[i].transform.SetActive(hasPicture);
				if (hasPicture)
					Pictures[i].sprite = item.Sprites[i];
			}
		}

		// 받은 하트 수만큼 뒤에서부터 메일을 덜어낸다
		public void Pop(int count)
		{
			// Removes the last count entries from ids, senders and sprites together and lowers
			// ItemCount by the same amount. With ids 1,2,3,4 and count 3, only 1 remains; a count
			// of 10 is cut to 4.
			count = Mathf.Min(count, data.MailIds.Count);
			data.MailIds.RemoveRange(data.MailIds.Count - count, count);
			data.SenderIds.RemoveRange(data.SenderIds.Count - count, count);
			if (data.Sprites != null)
				data.Sprites.RemoveRange(data.Sprites.Count - count, count);
			data.ItemCount -= count;
			SetData(data);
		}

		public void EnableButton(bool enable)
		{
			foreach (var button in Buttons)
				button.interactable = enable;
		}
	}
}
