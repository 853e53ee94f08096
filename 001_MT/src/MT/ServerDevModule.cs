/*
 * Development-only requests that forward item, stage and play-record changes to the server. After
 * a successful reply, the local server inventory is updated and then copied to the client
 * inventory, so both match what the server reports. Each handler first makes sure the player is
 * logged in.
 */
using System;
using System.Collections;

using Melvezo;
using UnityEngine;

namespace MT
{
	public class ServerDevModule : Module
	{
		#region Put

		[Melvezo.Injection]
		private ServerModule serverModule;

		[Melvezo.Injection]
		private InventoryModule inventory;

		#endregion

		#region Request

		public class DevAddItemReq : SuccessRequestBase
		{
			public MT.Common.ServerItem Item;
		}

		public class DevSetItemReq : SuccessRequestBase
		{
			public MT.Common.ServerItem Item;
		}

		public class DevSetStageReq : SuccessRequestBase
		{
			public int StageNumber;
		}

		public class DevResetPlayRecordReq : SuccessRequestBase
		{
		}

		#endregion

		#region Private

		[Melvezo.RequestHandler]
		private IEnumerator Handler(DevAddItemReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);
			var ptReq = new MT.Protocol.DevAddItemReq();
			ptReq.Item = req.Item;
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			// The server's TotalItems replace the server inventory, and copying afterwards keeps
			// the client inventory identical to it.
			inventory.Server.Set(ptReq.TotalItems);
			inventory.CopyServerToClient();
			req.ReplyResult(true);
		}


		[Melvezo.RequestHandler]
		private IEnumerator Handler(DevSetItemReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			// Non-stackable item types are refused locally, without a server call.
			if (!MT.Common.ServerItemTypeUtil.IsStackable(req.Item.Type))
			{
				yield return Exit.ReplyResult(req, false);
			}

			var ptReq = new MT.Protocol.DevSetItemReq();
			ptReq.Item = req.Item;
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			inventory.Server.Set(ptReq.TotalItems);
			inventory.CopyServerToClient();
			req.ReplyResult(true);
		}

		[Melvezo.RequestHandler]
		private IEnumerator Handler(DevSetStageReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);
			// Stage numbers below 1 are logged and refused before anything is sent.
			if (req.StageNumber <= 0)
			{
				Debug.LogError("ServerDevModule.Handler(): Invalid value: " + req.StageNumber);
				yield return Exit.ReplyResult(req, false);
			}

			var ptReq = new MT.Protocol.DevSetStageReq();
			ptReq.StageNumber = req.StageNumber;
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			// The stage comes from the request, because only the reply's success flag is read
			// here.
			inventory.Server.StageNumber = req.StageNumber;
			inventory.CopyServerToClient();

			req.ReplyResult(true);
		}

		[Melvezo.RequestHandler]
		private IEnumerator Handler(DevResetPlayRecordReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.DevResetPlayRecordReq();
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			// A play-record reset changes no local inventory, so nothing is copied.
			req.ReplyResult(true);
		}

		#endregion
	}
}
