/*
 * Counts player turns from Judge messages and reports where each turn starts and ends. A swap, a
 * bomb combination or a burst ends any running turn with StartNextTurn, then starts the next turn
 * and increments CurrentTurn. A Stabled message, handled with last priority, ends the running turn
 * as Stable. The TurnStart and TurnEnd objects and their point lists are reused, so receivers must
 * copy them to keep them.
 */
using System.Collections.Generic;

using Melvezo;

namespace MT
{
	public class TurnCounter : ResettableEntity
	{
		public enum TurnEndType
		{
			Stable,
			StartNextTurn,
		}
		
		public enum TurnStartType
		{
			Swap,
			CombineBomb,
			Burst,
		}
		
		public int CurrentTurn { get; private set; }

		private bool isTurnStarted = false;

		private TurnStart turnStart = new TurnStart();
		
		private TurnEnd turnEnd = new TurnEnd();



		protected override bool OnSetup()
		{
			CurrentTurn = 0;
			isTurnStarted = false;
			
			turnStart.TriggerPointList = new List<PointI>();
			turnEnd.TriggerPointList = new List<PointI>();
			return true;
		}

		protected override void OnCleanup()
		{
			turnStart.TriggerPointList.Clear();
			turnEnd.TriggerPointList.Clear();
		}
		

		[Handler]
		private void Handler(Judge.Swapped msg)
		{
			// Dev-mode swaps neither start nor end a turn.
			if (msg.IsDevMode)
			{
				return;
			}
			
			if (isTurnStarted)
			{
				turnEnd.TriggerPointList.Clear();
				// Points are added To first, then From.
				turnEnd.TriggerPointList.Add(msg.To);
				turnEnd.TriggerPointList.Add(msg.From);
				EndTurn(TurnEndType.StartNextTurn);
			}

			turnStart.TriggerPointList.Clear();
			turnStart.TriggerPointList.Add(msg.To);
			turnStart.TriggerPointList.Add(msg.From);
			StartTurn(TurnStartType.Swap);
		}

		[Handler]
		private void Handler(Judge.CombineBomb msg)
		{
			if (isTurnStarted)
			{
				turnEnd.TriggerPointList.Clear();
				turnEnd.TriggerPointList.Add(msg.Tile.Cell);
				turnEnd.TriggerPointList.Add(msg.Other.Cell);
				EndTurn(TurnEndType.StartNextTurn);
			}
			
			turnStart.TriggerPointList.Clear();
			turnStart.TriggerPointList.Add(msg.Tile.Cell);
			turnStart.TriggerPointList.Add(msg.Other.Cell);
			StartTurn(TurnStartType.CombineBomb);
		}

		[Handler]
		private void Handler(Judge.Burst msg)
		{
			if (isTurnStarted)
			{
				turnEnd.TriggerPointList.Clear();
				turnEnd.TriggerPointList.Add(msg.Pos);
				EndTurn(TurnEndType.StartNextTurn);
			}

			turnStart.TriggerPointList.Clear();
			turnStart.TriggerPointList.Add(msg.Pos);
			StartTurn(TurnStartType.Burst);
		}

		/// <summary>
		/// The end point list is emptied because settling has no trigger cell.
		/// </summary>
		[Handler(HandlerPriority.Last)]
		private void Handler(Stage.Stabled msg)
		{
			turnEnd.TriggerPointList.Clear();
			EndTurn(TurnEndType.Stable);
		}

		private void StartTurn(TurnStartType turnStartType)
		{
			isTurnStarted = true;
			// CurrentTurn is 0 after setup, so the first turn is 1.
			CurrentTurn++;
			turnStart.TurnStartType = turnStartType;
			turnStart.Dispatch();
		}

		private void EndTurn(TurnEndType turnEndType)
		{
			// Ending with no turn running sends nothing, so repeated Stabled messages produce one
			// TurnEnd per turn.
			if (!isTurnStarted)
			{
				return;
			}
			isTurnStarted = false;
			turnEnd.TurnEndType = turnEndType;
			turnEnd.Dispatch();
		}

		public class TurnStart : MessageBase
		{
			public TurnStartType TurnStartType;
			public List<PointI> TriggerPointList;
		}

		public class TurnEnd : MessageBase
		{
			public TurnEndType TurnEndType;
			public List<PointI> TriggerPointList;
		}
	}
}
