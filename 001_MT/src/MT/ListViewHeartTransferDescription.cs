/*
 * Plain data for the heart-transfer list: one friend entry with its checkbox state, and one row
 * grouping such entries.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MT
{
	public class HeartTransferFriendSlot
	{
		public long Id;
		public string Npsn;
		public Sprite Picture;
		public string Name;
		public int Level;
		public System.DateTime LastTransferTime;
		public bool IsInitialized;
		/// <summary>
		/// Set by CollectFriendList and CheckAll; read by GetCheckedIdList.
		/// </summary>
		public bool IsChecked;
	}

	public class ListViewHeartTransferDescription
	{
		public List<HeartTransferFriendSlot> Friends = new List<HeartTransferFriendSlot>();

		public void Clear()
		{
			Friends.Clear();
		}
	}
}
