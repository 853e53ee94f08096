/*
 * One list row that spawns a pooled friend prefab into a slot transform for each of the row's
 * friends and returns those prefabs to the pool on Clear.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
	public class ListViewHeartTransferComponent : UIWidgets.ListViewItem, UIWidgets.IViewData<ListViewHeartTransferDescription>
	{
		[SerializeField]
		public List<RectTransform> Slots;

		private List<FriendComponent> friends = new List<FriendComponent>();

		public void SetData(ListViewHeartTransferDescription item)
		{
			Clear();

			if (null != item)
			{
				int i = 0;
				foreach (var v in item.Friends)
				{
					// Friend i goes into Slots[i], so Slots needs one entry per friend in a row;
					// CollectFriendList makes rows of up to six.
					var go = PrefabPool.Spawn("Town/Friend", Slots[i].transform);
					go.SetActive(true);
					go.transform.localScale = Vector3.one;
					friends.Add(go.GetComponent<FriendComponent>());
					friends[i].Setup(v);

					++i;
				}
			}
		}

		public void Clear()
		{
			// Children are detached from the slots before the friend objects are despawned.
			foreach (var v in Slots)
				v.transform.DetachChildren();

			foreach (var v in friends)
			{
				v.Clear();
				PrefabPool.Despawn(v.gameObject);
			}
			friends.Clear();
		}

		public void UpdateChecked()
		{
			foreach (var v in friends)
				v.UpdateChecked();
		}

		public void UpdateImage(string npsn)
		{
			foreach (var v in friends)
				v.UpdateImage(npsn);
		}
	}
}
