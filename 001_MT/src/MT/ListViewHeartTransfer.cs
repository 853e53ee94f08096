/*
 * List view of heart-transfer rows that answers checkbox queries over every row's friend slots and
 * pushes check and picture changes to its components. A slot may be checked only when
 * HeartTransfer.GetChargeRemainTime reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using Random = UnityEngine.Random;

namespace MT
{
	public class ListViewHeartTransfer : UIWidgets.ListViewCustom<ListViewHeartTransferComponent, ListViewHeartTransferDescription>
	{
		private bool isInited = false;

		public override void Init()
		{
			// The base setup runs at most once, however often Init is called.
			if (isInited)
				return;
			isInited = true;

			base.Init();
		}

		public List<long> GetCheckedIdList()
		{
			List<long> idList = new List<long>();
			foreach (var v in DataSource)
				foreach (var vv in v.Friends)
					if (vv.IsChecked)
						idList.Add(vv.Id);
			return idList;
		}

		public override void Clear()
		{
			foreach (var v in components)
				v.Clear();

			base.Clear();
		}

		/// <summary>
		/// Slots still cooling down are ignored, so this is true only while a ready slot is
		/// unchecked.
		/// </summary>
		public bool AnyNonChecked()
		{
			foreach (var v in DataSource)
				foreach (var vv in v.Friends)
					if (IsCheckEnable(vv.LastTransferTime) && !vv.IsChecked)
						return true;
			return false;
		}

		public void CheckAll(bool check)
		{
			foreach (var v in DataSource)
				foreach (var vv in v.Friends)
					if (IsCheckEnable(vv.LastTransferTime))
						vv.IsChecked = check;

			// The data is changed first, then the components redraw from it.
			foreach (var v in components)
				v.UpdateChecked();
		}

		public void UpdateImage(string npsn, Texture2D tex)
		{
			foreach (var v in DataSource)
				foreach (var vv in v.Friends)
					if (vv.Npsn == npsn)
						vv.Picture = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);

			foreach (var v in components)
				v.UpdateImage(npsn);
		}

		private bool IsCheckEnable(System.DateTime lastTime)
		{
			return HeartTransfer.GetChargeRemainTime(lastTime) == 0;
		}
	}
}
