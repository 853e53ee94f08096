/*
 * Serializable data for one mailbox row, read and trimmed by ListViewMailboxComponent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MT.Common;

namespace MT
{
	[Serializable]
	public class ListViewMailboxDescription
	{
		[SerializeField] public MailType MailType;
		[SerializeField] public Mail Mail;
		[SerializeField] public string SenderName;
		[SerializeField] public string Text;
		[SerializeField] public string TimeLeftText;
		/// <summary>
		/// MailIds and SenderIds stay index-aligned; Pop trims both, and Sprites, by the same
		/// amount from the end.
		/// </summary>
		[SerializeField] public List<long> MailIds = new List<long>();
		[SerializeField] public List<long> SenderIds = new List<long>();
		[SerializeField] public List<Sprite> Sprites;
		[SerializeField] public int ItemCount;
		[SerializeField] public ServerItemType ItemType;
		[SerializeField] public Sprite Icon;
		/// <summary>
		/// When true, the row shows only the ad layout and skips the mail fields.
		/// </summary>
		[SerializeField] public bool IsAdItem;
	}
}
