/*
 * Holds two inventories, one set from server replies and one for the client, and
 * CopyServerToClient overwrites the client one from the server one. Costume items in a received
 * server list are added to the costume collection.
 */
using Melvezo;
using MT.Common;
using System;
using System.Collections.Generic;

namespace MT
{
	public class InventoryModule : Module
	{
		#region Member

		public Inventory Client = new Inventory();
		public Inventory Server = new Inventory();

		#endregion

		#region Public

		public override void OnRegistered()
		{
			Client.IsNotifyingEnabled = true;
		}

		public void CopyServerToClient()
		{
			Server.CopyTo(Client);
		}

		public void ReceiveCostumes(List<MT.Common.ServerItem> items)
		{
			// Saves at most once per call, and only if at least one costume item was in the list.
			bool requireSave = false;
			foreach (var item in items)
			{
				if (item.Type == MT.Common.ServerItemType.Costume)
				{
					var costume = MT.Common.CostumeItem.FromUniqueKey(item.Desc);
					MT.Model.CostumeStorage.CollectCostumes.Add(costume);
					requireSave = true;
				}
			}

			if (requireSave)
			{
				Melvezo.StorageModule.SaveNow<MT.Model.CostumeStorage>();
			}
		}

		#endregion
	}
}
