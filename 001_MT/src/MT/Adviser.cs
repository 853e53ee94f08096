/*
 * Works out which board cells have a swap that would make a match, and after a delay highlights
 * one suggested move. Tile, shuffle and area messages only mark cells dirty. UdpateAdviseInfo then
 * re-tests the dirty cells and every cell already known to be matchable, doing trial swaps on the
 * grid and undoing them. StartAdvise runs AdviseChore, which picks one result and animates its
 * tiles and the background. StopAdvise undoes all of that. Advice only starts when the adviser is
 * active, the stage is stable, at least one matchable cell is stored and actions remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
	public class Adviser : ResettableEntity
	{
		public bool IsActive { get; private set; }

		[Injection] StageData	stageData	= null;
		[Injection] Grid		grid		= null;
		[Injection] MatchTester	tester		= null;
		[Injection] Background	background	= null;

		[Managed] Chore			adviseChore	= null;
		
		/// <summary>
		/// Cells to re-test on the next UdpateAdviseInfo; the set is emptied once they are
		/// processed.
		/// </summary>
		HashSet<PointI>					dirtyCells		= new HashSet<PointI>();
		/// <summary>
		/// Holds only cells with a successful direction or a non-cube bomb; its keys are exposed by
		/// GetMatchableCells.
		/// </summary>
		Dictionary<PointI, AdviseInfo>	adviseInfos		= new Dictionary<PointI, AdviseInfo>();
		/// <summary>
		/// Reused buffer of cells to highlight, filled by MatchTestResult.GetTiles or with a single
		/// bomb cell.
		/// </summary>
		List<PointI>					cells			= new List<PointI>();
		List<PointI>					tempCells		= new List<PointI>();
		/// <summary>
		/// Every tile given a recommend animation, kept so StopAdvise can stop each one.
		/// </summary>
		List<Tile>						recommendTiles	= new List<Tile>();

		bool		isStageStable	= false;
		/// <summary>
		/// Starts positive so StartAdvise is not blocked before the first ActionCountChanged
		/// message arrives.
		/// </summary>
		int			currentActionCount = 99;
		AutoPlay	autoPlay	= null;

		/// <summary>
		/// The 17 offsets are the origin plus every cell within Manhattan distance 3, except the
		/// eight cells one or two steps away in a straight line.
		/// </summary>
		static readonly PointI[] CHECK_CELLS =
		{
			new PointI(0, 0),

			new PointI(0, -3),
			new PointI(-1, -2), new PointI(1, -2),
			new PointI(-2, -1), new PointI(-1, -1), new PointI(1, -1), new PointI(2, -1),
			new PointI(-3, 0), new PointI(3, 0),
			new PointI(-2, 1), new PointI(-1, 1), new PointI(1, 1), new PointI(2, 1),
			new PointI(-1, 2), new PointI(1, 2),
			new PointI(0, 3)
		};


		protected override bool OnSetup()
		{
			// Created once here and reused; StartAdvise executes it and StopAdvise cancels it.
			adviseChore = Chore.Create(AdviseChore);
			autoPlay = EntityPool<AutoPlay>.Spawn();
			SetActive(false, true);
			return true;
		}

		protected override void OnCleanup()
		{
			EntityPool<AutoPlay>.Despawn(autoPlay);
			autoPlay = null;
			dirtyCells.Clear();
			adviseInfos.Clear();
		}

		[Handler]
		void Handler(Stage.Stabled msg)
		{
			isStageStable = true;
		}

		[Handler]
		void Handler(Stage.Unstabled msg)
		{
			// A shown recommendation is removed as soon as tiles start moving.
			isStageStable = false;

			if (IsActive)
			{
				StopAdvise();
			}
		}

		[Handler]
		void Handler(Tile.Deployed msg)
		{
			// Passing the tile's size marks the neighbours of every cell a multi-cell tile covers.
			AddDirtyCell(msg.Cell, msg.Tile.GetSize());
		}

		[Handler]
		void Handler(Tile.Swapped msg)
		{
			AddDirtyCell(msg.Cell, msg.Tile.GetSize());
		}

		[Handler]
		void Handler(Tile.Destroyed msg)
		{
			AddDirtyCell(msg.Cell, msg.Tile.GetSize());
		}

		[Handler]
		void Handler(Tile.Exiled msg)
		{
			AddDirtyCell(msg.Cell, msg.Tile.GetSize());
		}

		[Handler]
		void Handler(Tile.BeginDrop msg)
		{
			AddDirtyCell(msg.Cell);
		}

		[Handler]
		void Handler(Tile.Dropped msg)
		{
			AddDirtyCell(msg.Cell);
		}

		[Handler]
		void Handler(Muffler.Destroyed msg)
		{
			AddDirtyCell(msg.Cell);
			// Unlike the other tile messages, this one recomputes advice immediately instead of
			// only marking cells.
			UdpateAdviseInfo();
		}

		[Handler]
		void Handler(Judge.Shuffled msg)
		{
			// Every grid cell becomes dirty; stale adviseInfos entries are also re-tested by
			// UdpateAdviseInfo, because it re-adds their keys.
			dirtyCells.Clear();

			for (int x = 0; x < grid.Size.x; ++x)
			{
				for (int y = 0; y < grid.Size.y; ++y)
				{
					dirtyCells.Add(new PointI(x, y));
				}
			}
		}

		[Handler]
		void Handler(Stage.ActionCountChanged msg)
		{
			// Remaining actions; at zero or below StartAdvise does nothing.
			currentActionCount = msg.MaxActionCount - msg.ActionCount;
		}
		
		[Handler]
		void Handler(Grid.ActiveAreaChanged msg)
		{
			if (IsActive)
			{
				StopAdvise();
			}

			// All results are dropped and only the new area is marked, e.g. LT (2,3) with size
			// (4,5) marks x 2..5 and y 3..7.
			adviseInfos.Clear();
			dirtyCells.Clear();

			var lt = msg.ActiveArea.LT;
			for (int x = 0; x < msg.ActiveArea.Size.x; ++x)
			{
				for (int y = 0; y < msg.ActiveArea.Size.y; ++y)
				{
					var offset = new PointI(x, y);
					dirtyCells.Add(lt + offset);
				}
			}
		}

		[Handler]
		void Handler(StageTutorial.RecommendBegin msg)
		{
			// Deactivating first stops any current advice before the tutorial's own highlight is
			// shown.
			SetActive(false);

			tempCells.Clear();

			foreach (var cell in msg.Cells)
			{
				Tile tile = grid.GetTile(cell.Key, false);
				if (tile != null)
				{
					tile.Animator.PlayRecommend(cell.Value);
					recommendTiles.Add(tile);
				}

				// Each key plus its direction value is added to the background highlight once,
				// even when several keys give the same cell.
				var cell2 = cell.Key + cell.Value;
				if (!tempCells.Contains(cell2))
				{
					tempCells.Add(cell2);
				}
			}

			background.StartRecommend(tempCells);
		}

		[Handler]
		void Handler(StageTutorial.RecommendEnd msg)
		{
			SetActive(true, msg.StartAdvise);
		}

		[Handler]
		void Handler(StageTutorial.TutorialDelayBegin msg)
		{
			SetActive(false);
		}

		[Handler]
		void Handler(StageTutorial.TutorialDelayEnd msg)
		{
			SetActive(true, msg.StartAdvise);
		}

		[Handler]
		void Handler(StageFinishDirect.StageClearProcessing msg)
		{
			SetActive(false);
		}

		[RequestHandler(FlowControl.Step.ActiveAdviser)]
		void Handler(FlowControl.FlowControlRequest req)
		{
			// The autoplay option replaces the visual advice; the request is replied to in either
			// case.
			if (MT.Model.ScouterOptions.EnableAutoPlay)
			{
				AutoPlay();
			}
			else
			{
				StartAdvise();
			}

			req.Reply();
		}

		[Handler]
		void Handler(Stage.ClearReserved msg)
		{
			SetActive(false);
		}

		IEnumerator AdviseChore()
		{
			// Nothing is chosen until the delay ends, so a Cancel during the wait shows nothing.
			yield return WaitFor.GameSeconds(MT.Model.StageOptions.AdviseDelay);

			PointI cell = PointI.Zero;
			PointI dir = PointI.Zero;
			var bestResult = new MatchTestResult();
			PointI bombCell = PointI.MinusOne;

			foreach (var pair in adviseInfos)
			{
				if (pair.Value.IsBomb)
				{
					if (bombCell == PointI.MinusOne)
					{
						bombCell = pair.Key;
					}
					else if (IsBetterBomb(bombCell, pair.Key))
					{
						bombCell = pair.Key;
					}
				}

				// Once a bomb has been seen, later entries are only bomb candidates; a successful
				// result from earlier entries still wins at the check below.
				if (bombCell != PointI.MinusOne)
				{
					continue;
				}

				// Directions are compared in the order Top, Right, Bottom, Left, and equal results
				// are decided by a coin toss.
				if (IsBetterResult(bestResult, pair.Value.Top))
				{
					cell = pair.Key;
					dir = PointI.Top;
					bestResult = pair.Value.Top;
				}

				if (IsBetterResult(bestResult, pair.Value.Right))
				{
					cell = pair.Key;
					dir = PointI.Right;
					bestResult = pair.Value.Right;
				}

				if (IsBetterResult(bestResult, pair.Value.Bottom))
				{
					cell = pair.Key;
					dir = PointI.Bottom;
					bestResult = pair.Value.Bottom;
				}

				if (IsBetterResult(bestResult, pair.Value.Left))
				{
					cell = pair.Key;
					dir = PointI.Left;
					bestResult = pair.Value.Left;
				}
			}

			if (bestResult.Success)
			{
				bestResult.GetTiles(cells);

				Tile tile = grid.GetTile(cell, false);
				if (tile != null)
				{
					tile.Animator.PlayRecommend(dir);
					recommendTiles.Add(tile);
				}

				var dirCell = cell + dir;
				foreach (var a in cells)
				{
					tile = grid.GetTile(a, false);
					if (tile != null)
					{
						// The cell the suggested tile would move into gets no static highlight;
						// the moving tile already shows the direction.
						if (a != dirCell)
						{
							tile.Animator.PlayRecommend(PointI.Zero);
							recommendTiles.Add(tile);
						}
					}
				}

				background.StartRecommend(cells);
			}
			else if (bombCell != PointI.MinusOne)
			{
				cells.Clear();
				cells.Add(bombCell);

				var tile = grid.GetTile(bombCell, false);
				// Highlighted only if that cell still holds a BombTile.
				if (tile is BombTile)
				{
					tile.Animator.PlayRecommend(PointI.Zero);
					recommendTiles.Add(tile);
					background.StartRecommend(cells);
				}
			}
			else
			{
				Debug.Log("Advise Fail...");
			}
		}

		bool IsBetterResult(MatchTestResult prev, MatchTestResult next)
		{
			// A positive Compare means next is better; zero means a random pick.
			int cmp = prev.Compare(next);
			if(cmp == 0)
			{
				return RandomEx.CoinToss ();
			}

			return cmp > 0;
		}

		bool IsBetterBomb(PointI prev, PointI next)
		{
			// Positions are ignored, so each later bomb replaces the current one with even odds.
			return RandomEx.CoinToss ();
		}

		public void SetActive(bool active, bool startAdvise = true)
		{
			// Repeating the current state does nothing, so advice is not restarted or stopped
			// twice.
			if (IsActive == active)
			{
				return;
			}

			IsActive = active;

			if (IsActive)
			{
				if (isStageStable)
				{
					// Activation shows advice only if the stage is already stable and the caller
					// asks for it.
					if(startAdvise)
					{
						StartAdvise();
					}
				}
			}
			else
			{
				StopAdvise();
			}
		}

		public Dictionary<PointI, AdviseInfo>.KeyCollection GetMatchableCells()
		{
			// The live key collection, so it reflects later updates to adviseInfos.
			return adviseInfos.Keys;
		}

		public class AdviseInfoUpdated : MessageBase
		{
		}
		
		AdviseInfoUpdated adviseInfoUpdatedMsg = new AdviseInfoUpdated();

		public bool UdpateAdviseInfo()
		{
			// Previously matchable cells are re-tested because changes elsewhere may have broken
			// their moves.
			foreach (var pair in adviseInfos)
			{
				dirtyCells.Add(pair.Key);
			}
			
			adviseInfos.Clear();
			
			foreach(var cell in dirtyCells)
			{
				UpdateCell(cell);
			}
			dirtyCells.Clear();

			// Dispatched on every call, even when nothing changed; the return value tells whether
			// any move exists.
			adviseInfoUpdatedMsg.Dispatch(null);

			return adviseInfos.Count > 0;
		}

		public void StartAdvise()
		{
			if (IsActive == false || isStageStable == false)
			{
				return;
			}

			if (adviseInfos.Count > 0 && currentActionCount > 0)
			{
				adviseChore.Execute();
			}
		}

		public void AutoPlay()
		{
			autoPlay.PlayOnce(adviseInfos);
		}

		public void StopAdvise()
		{
			// The chore is cancelled first so it cannot add highlights after they are cleared.
			adviseChore.Cancel();
			background.StopRecommend();

			foreach (Tile tile in recommendTiles)
			{
				// Tiles that are no longer active are skipped but still removed from the list.
				if (tile.IsActive())
				{
					tile.Animator.StopRecommend();
				}
			}

			recommendTiles.Clear();
		}

		void AddDirtyCell(PointI cell)
		{
			AddDirtyCell(cell, new PointI(1, 1));
		}

		void AddDirtyCell(PointI cell, PointI size)
		{
			// No tile at the cell means no neighbour is marked, for instance a size (2,1) tile at
			// (4,4) marks around (4,4) and (5,4) only if a tile sits at (4,4).
			Tile origin = grid.GetTile(cell, false);
			if (origin == null)
			{
				return;
			}

			for (int x = 0; x < size.x; ++x)
			{
				for (int y = 0; y < size.y; ++y)
				{
					var target = cell + new PointI(x, y);
					foreach (var offset in CHECK_CELLS)
					{
						var checkCell = target + offset;
						if (grid.IsInside(checkCell) == false)
						{
							continue;
						}

						Tile checker = grid.GetTile(checkCell, false);
						if (checker == null)
						{
							continue;
						}

						// Only neighbours of the same kind as the origin tile can be affected, so
						// other tiles stay clean.
						if (origin.IsSameKindOfTarget(checker) == false)
						{
							continue;
						}

						dirtyCells.Add(checkCell);
					}
				}
			}
		}

		void UpdateCell(PointI cell)
		{
			Tile tile = grid.GetTile(cell, false);
			if (tile == null || tile.IsSwapable() == false)
			{
				return;
			}

			var info = new AdviseInfo();

			var bomb = tile as BombTile;
			info.IsBomb = (bomb != null);
			if (info.IsBomb)
			{
				// A cube bomb is stored as a normal entry with per-direction results; any other
				// bomb is kept with IsBomb set and no tests.
				if (bomb.BombType == BombType.Cube)
				{
					info.IsBomb = false;
					info.Top = CubeTest(cell.NextTop);
					info.Right = CubeTest(cell.NextRight);
					info.Bottom = CubeTest(cell.NextBottom);
					info.Left = CubeTest(cell.NextLeft);
				}
			}
			else
			{
				info.Top = Test(cell, cell.NextTop);
				info.Right = Test(cell, cell.NextRight);
				info.Bottom = Test(cell, cell.NextBottom);
				info.Left = Test(cell, cell.NextLeft);
			}

			if (info.IsBomb ||
				info.Top.Success ||
				info.Right.Success ||
				info.Bottom.Success ||
				info.Left.Success)
			{
				adviseInfos.Add(cell, info);
			}
		}

		MatchTestResult Test(PointI cell, PointI to)
		{
			if (grid.IsActive(to) == false || stageData.IsBlocked(to))
			{
				return new MatchTestResult();
			}

			Tile sideTile = grid.GetTile(to, false);
			if (sideTile != null && sideTile.IsSwapable() == false)
			{
				return new MatchTestResult();
			}

			// Trial swap: the match test runs with the tile in its new place, and the second swap
			// restores the board before returning.
			grid.Swap(cell, to);

			var result = tester.MatchTest(to, false);

			grid.Swap(cell, to);

			return result;
		}

		MatchTestResult CubeTest(PointI to)
		{
			var result = new MatchTestResult();

			if (grid.IsActive(to) == false || stageData.IsBlocked(to))
			{
				return result;
			}

			Tile tile = grid.GetTile(to, false);
			if (tile != null && tile.IsSwapable() == false)
			{
				return result;
			}

			// A cube succeeds toward any colour or bomb tile; an empty active cell fails because a
			// null tile matches neither type.
			if (tile is ColorTile || tile is BombTile)
			{
				result.Origin = to;
				result.Success = true;
				result.IsBombTile = true;
			}

			return result;
		}
	}
}
