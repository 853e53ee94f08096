/*
 * Counts bulbs being turned on toward a target taken from the objective info. Each bulb cell is
 * remembered so that a repeated TurnedOn message for the same cell is counted only once, and the
 * record is cleared on cleanup. Targets are the wire cells still switched off, taken from the
 * injected wire. Piece progress and piece count also come from the wire's current and initial cell
 * counts. A scene is complete when no unlit bulb remains in the current area.
 */
using System.Collections.Generic;
using static MT.AutoPlay;
using Melvezo;
using DG.Tweening;
using MT;

namespace MT
{
	public class BulbObjective : Objective
	{
		public BulbObjective()
		{
		}

		public int ObjectiveCount
		{
			get;
			private set;
		}

		public int CollectedCount
		{
			get;
			private set;
		}

		public override bool IsCompletedOnScene => GetSceneObjectiveCount(FindOptions.CurrentAreaOnly) == 0;

		[Injection]
		Wire wire;

		/// <summary>
		/// Cells of bulbs already counted; it is also used by GetSceneObjectiveCount to skip lit
		/// bulbs.
		/// </summary>
		HashSet<PointI> turnedOnBulbs = new();

		protected override bool OnSetup(ObjectiveInfo info)
		{
			ObjectiveCount = info.ObjectiveValue;
			CollectedCount = 0;

			return base.OnSetup(info);
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();
			turnedOnBulbs.Clear();
		}

		//
		// Objective.
		//
		public override List<List<PointI>> GetObjectiveTargets()
		{
			// The list is rebuilt on each call, with the wire's list as the single priority level.
			ObjectivePriorityList.Clear();
			ObjectivePriorityList.Add(wire.GetTurnedOffWiresList());
			return ObjectivePriorityList;
		}

		public override Dictionary<PointI, Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
		{
			return CalculateScoreWithObjectiveTargets(targetCells);
		}

		public override float GetPieceProgress()
		{
			// Fraction of wire cells no longer present; 4 of 10 remaining gives 0.6. The clamp
			// keeps the result within 0 to 1 even if the current count exceeds the initial one.
			return UnityEngine.Mathf.Clamp(1f - (float)wire.CurrentCellCount / (float)wire.InitialCellCount, 0f, 1f);
		}

		public override int GetPieceCount()
		{
			return wire.CurrentCellCount;
		}

		//
		// Handler & msg.
		//

		[Handler]
		void Handler(BulbTile.TurnedOn msg)
		{
			// HashSet.Add returns false for a cell already seen, so duplicates stop here before
			// the completion check.
			if (false == turnedOnBulbs.Add(msg.Cell))
			{
				return;
			}

			if (IsCompleted)
			{
				return;
			}

			CollectedCount++;

			UpdateObjective();

			if (ObjectiveCount == CollectedCount)
			{
				IsCompleted = true;
				DispatchCompleted();
			}

			DispatchChanged();
		}

		//
		// Method.
		//

		protected override void UpdateObjective()
		{
			RemainCount = ObjectiveCount - CollectedCount;
			Progress = (float)CollectedCount / (float)ObjectiveCount;
		}

		protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
		{
			var tiles = Grid.GetTiles<BulbTile>(true, options);
			int result = 0;

			foreach (var t in tiles)
				if (false == turnedOnBulbs.Contains(t.Cell))
					result++;

			return result;
		}
	}
}
