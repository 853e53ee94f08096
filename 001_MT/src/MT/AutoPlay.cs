/*
 * Picks and sends one automatic move per call by scoring every candidate the advise data offers.
 * PlayOnce hands the advise map to GetBestPlay, which scores each bomb as a burst in place and
 * each allowed swap direction, and keeps the highest. Every scoring pass first calls
 * ClearParameters to reset the shared cell collections and score totals. It then fills those
 * collections with the cells the move touches and hits, and runs objective, adjust and destroy
 * scoring before ApplyStateWeight blends the totals using stage progress. The winner goes out as a
 * PlayTurn message, while scene and active-area messages keep the progress and center state
 * current.
 */
using Melvezo;
using MT.Common;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
	/// <summary>
	/// Holds scratch state shared by all scoring methods, so one scoring pass must finish before
	/// the next begins.
	/// </summary>
	public class AutoPlay : ResettableEntity
	{
		/// <summary>
		/// Carries the chosen move; a Zero PlayDirection means the bomb at TargetCell is burst in
		/// place rather than swapped.
		/// </summary>
		public class PlayTurn : MessageBase
		{
			public PointI TargetCell;
			public PointI PlayDirection;
			public bool Logging;
		}

		/// <summary>
		/// Progress is the mean of each objective's progress, with each capped at 1; Turn and
		/// MaxActionCount come from the stage's action count and the stage data.
		/// </summary>
		public class CurrentProgress : MessageBase
		{
			public float Progress;
			public int Turn;
			public int MaxActionCount;
		}

		/// <summary>
		/// Per-cell classification returned by Objective.GetScoreCells: Objective cells add
		/// distance-weighted points, Destory cells join destroyCells, and None adds nothing beyond
		/// the muffler and coffee per-entry counts.
		/// </summary>
		public enum Score
		{
			None,
			Objective,
			Destory
		}

		[Injection] Grid grid;
		[Injection] Gravity gravity;
		[Injection] StageData stageData;

		/// <summary>
		/// Single message instances whose fields are overwritten before each dispatch.
		/// </summary>
		PlayTurn playTurnMsg = new PlayTurn();
		CurrentProgress currentProgressMsg = new CurrentProgress();

		/// <summary>
		/// workCells holds the cells the move itself occupies (the swapped pair or the matched
		/// tiles), targetCells the cells it hits, and destroyCells the set of every cell counted as
		/// destroyed; all three are valid only within one scoring pass.
		/// </summary>
		List<PointI> workCells = new List<PointI>();
		List<PointI> targetCells = new List<PointI>();
		HashSet<PointI> destroyCells = new HashSet<PointI>();

		/// <summary>
		/// Base weights: a hit objective cell is worth three times a destroyed tile before distance
		/// and progress weighting.
		/// </summary>
		const float OBJECTIVE_SCORE = 3;
		const float DESTROY_SCORE = 1;

		Muffler muffler;
		CoffeeChecker coffeeChecker;
		Judge judge;

		// 전체 목표 진행도
		float stageProgress = 0;
		/// <summary>
		/// Compared with the last scene index in CheckSceneProgress to decide how Color and Bomb
		/// objectives count.
		/// </summary>
		int sceneIndex = 0;

		/// <summary>
		/// Running totals for the current candidate, zeroed by ClearParameters and read by
		/// ApplyStateWeight.
		/// </summary>
		float objectiveScore = 0;
		float adjustScore = 0;
		float tileDestroyScore = 0;
		/// <summary>
		/// Center of the active area and its distance to the top-left corner, used to normalise
		/// distances in GetObjectiveCellPoint.
		/// </summary>
		PointI sceneCenterCell = PointI.Zero;
		float farthestFromCenter = 0;

		/// <summary>
		/// Objective cells farther from the center score more: at the center a cell gives 3, and at
		/// corner distance it gives 3 * (1 + 0.5 * 1) = 4.5.
		/// </summary>
		const float DISTANCE_SCORE_ADD = 0.5f;

		const float MUFFLER_HIT_SCORE = 3;
		const float COFFEE_HIT_SCORE = 3;
		const float DYE_BOTTLE_HIT_SCORE = 10;
		const float ICECREAM_PATH_SCORE = 3;
		const float IRON_PATH_SCORE = 3;
		const float LOCKED_BOMB_HIT_SCORE = 3;

		/// <summary>
		/// Special spawn types checked on each non-basic generator to build bombSpawnPath.
		/// </summary>
		readonly SpawnTile[] bombSpawnTiles = new SpawnTile[] { SpawnTile.Horizontal, SpawnTile.Homing, SpawnTile.Vertical, SpawnTile.Round, SpawnTile.Cube };

		const float SPAWN_PATH_SCORE = 1;
		/// <summary>
		/// Cells along the gravity path below special generators, built lazily on first use and
		/// cleared in OnCleanup; objectiveSpawnPaths is keyed by objective key.
		/// </summary>
		HashSet<PointI> bombSpawnPath = new HashSet<PointI>();
		Dictionary<string, HashSet<PointI>> objectiveSpawnPaths = new Dictionary<string, HashSet<PointI>>();
		bool isSpawnPathInitialized = false;

		/// <summary>
		/// Reused query whose TargetCell supplies the extra cell a homing bomb would fly to.
		/// </summary>
		ButterflyControlTower.TargetQuery qry = new ButterflyControlTower.TargetQuery();

		/// <summary>
		/// Deduplicates iron wire cells across all iron tiles so each cell scores at most once.
		/// </summary>
		HashSet<PointI> tempSet = new HashSet<PointI>();

		protected override bool OnSetup()
		{
			sceneIndex = 0;
			return true;
		}

		/// <summary>
		/// Resets scoring scratch and spawn paths, and drops the cached muffler and judge so they
		/// are fetched again from the stage domain.
		/// </summary>
		protected override void OnCleanup()
		{
			ClearParameters();
			bombSpawnPath.Clear();
			objectiveSpawnPaths.Clear();
			isSpawnPathInitialized = false;
			muffler = null;
			judge = null;
		}

		[Handler]
		void Handler(StageDirectorModule.SceneIndexChanged msg)
		{
			sceneIndex = msg.SceneIndex;
		}

		[Handler]
		void Handler(Grid.ActiveAreaChanged msg)
		{
			// A new active area moves the center cell and the distance normaliser used for
			// objective scoring.
			UpdateCenterCenterCell();
		}

		/// <summary>
		/// Returns false, and plays nothing, when auto play is off or no advise entries exist;
		/// otherwise it sends progress, then picks and plays exactly one move.
		/// </summary>
		public bool PlayOnce(Dictionary<PointI, AdviseInfo> adviseInfos)
		{
			if (!MT.Model.ScouterOptions.EnableAutoPlay || adviseInfos.Count < 1) return false;

			DispatchCurrentProgress();

			PointI cell, dir;
			bool log = MT.Model.ScouterOptions.AutoPlayLogging;
			GetBestPlay(adviseInfos, out cell, out dir, log);

			Play(cell, dir, log);

			return true;
		}

		/// <summary>
		/// Bombs are scored twice: once as an in-place burst and again for each swap. A swap
		/// direction qualifies only when both cells are swappable and either the match test
		/// succeeds or the tile is a bomb. A candidate wins only with a strictly higher score, so
		/// ties keep the earlier one in enumeration order. If nothing scores above -1, Zero cell
		/// and Zero direction are returned.
		/// </summary>
		void GetBestPlay(Dictionary<PointI, AdviseInfo> adviseInfos, out PointI cell, out PointI dir, bool log = false)
		{
			cell = PointI.Zero;
			dir = PointI.Zero;

			float highScore = -1;

			// Progress must be refreshed before any candidate is weighted, because
			// ApplyStateWeight reads stageProgress.
			CheckSceneProgress();

			if (log) Debug.LogFormat("@@@@@ 진척도 {0} @@@@@", stageProgress);

			// The judge is fetched lazily from the stage domain and cached until OnCleanup.
			if (judge == null)
			{
				var stageDomain = GameSystem.FindModule<DomainModule<StageDomain>>();
				judge = stageDomain.Domain.Judge;
			}

			foreach (var pair in adviseInfos)
			{
				var tile = grid.GetTile(pair.Key);
				if (tile == null) continue;

				if (pair.Value.IsBomb)
				{
					var bombScore = CalculateBurstScore(pair.Key, log);

					if (log) Debug.LogFormat("%%Burst%% 위치 {0},{1} 점수 {2} 최대:{3}", cell.x, cell.y, bombScore, highScore);
					if (highScore < bombScore)
					{
						highScore = bombScore;
						cell = pair.Key;
						dir = PointI.Zero;
					}
				}

				// The source cell must be swappable before any of the four neighbours is tried.
				if (!judge.IsSwapable(pair.Key)) continue;

				// 위
				if (judge.IsSwapable(pair.Key + PointI.Top) && (pair.Value.Top.Success || pair.Value.IsBomb))
				{
					var score = CalculateSwapScore(pair.Key, PointI.Top, pair.Value.Top, log);

					if (log) Debug.LogFormat("%%Swap%% 위치 {0},{1} DIR 0, -1 점수 {2} 최대:{3}", cell.x, cell.y, score, highScore);
					if (highScore < score)
					{
						highScore = score;
						cell = pair.Key;
						dir = PointI.Top;
					}
				}

				// 아래
				if (judge.IsSwapable(pair.Key + PointI.Bottom) && (pair.Value.Bottom.Success || pair.Value.IsBomb))
				{
					var score = CalculateSwapScore(pair.Key, PointI.Bottom, pair.Value.Bottom, log);

					if (log) Debug.LogFormat("%%Swap%% 위치 {0},{1} DIR 0, 1 점수 {2} 최대:{3}", cell.x, cell.y, score, highScore);
					if (highScore < score)
					{
						highScore = score;
						cell = pair.Key;
						dir = PointI.Bottom;
					}
				}

				// 오른쪽
				if (judge.IsSwapable(pair.Key + PointI.Right) && (pair.Value.Right.Success || pair.Value.IsBomb))
				{
					var score = CalculateSwapScore(pair.Key, PointI.Right, pair.Value.Right, log);

					if (log) Debug.LogFormat("%%Swap%% 위치 {0},{1} DIR 1, 0 점수 {2} 최대:{3}", cell.x, cell.y, score, highScore);
					if (highScore < score)
					{
						highScore = score;
						cell = pair.Key;
						dir = PointI.Right;
					}
				}

				// 왼쪽
				if (judge.IsSwapable(pair.Key + PointI.Left) && (pair.Value.Left.Success || pair.Value.IsBomb))
				{
					var score = CalculateSwapScore(pair.Key, PointI.Left, pair.Value.Left, log);

					if (log) Debug.LogFormat("%%Swap%% 위치 {0},{1} DIR -1, 0 점수 {2} 최대:{3}", cell.x, cell.y, score, highScore);
					if (highScore < score)
					{
						highScore = score;
						cell = pair.Key;
						dir = PointI.Left;
					}
				}
			}
		}

		/// <summary>
		/// Chooses between three cases. If both tiles are bombs, a combination is scored. If one
		/// tile is a bomb, that bomb fires, aimed at the other cell. Otherwise the matched tiles
		/// are scored. Only the match case sets a spawn type, so bomb swaps never receive the
		/// bomb-creation bonus. For a bomb pair, workCells stays empty and dt stays Match.
		/// </summary>
		float CalculateSwapScore(PointI cell, PointI dir, MatchTestResult match, bool log = false)
		{
			ClearParameters();

			var tile = grid.GetTile(cell);
			var other = grid.GetTile(cell + dir);
			var bombTile = tile as BombTile;
			var other2BombTile = other as BombTile;

			DestroyType dt = DestroyType.Match;
			BombType bombSpawnType = BombType.None;

			if (bombTile != null && other2BombTile != null)
			{
				// 폭탄 조합
				GetBombCombineTargetCells(cell, cell + dir, log);
			}
			else if (bombTile != null)
			{
				// 폭발
				workCells.Add(cell);
				workCells.Add(cell + dir);
				// Passing the swap partner as otherCell makes GetHitTargetCells aim the effect at
				// the partner cell; for example, a Round bomb at (2,3) swapped right takes its
				// area around (3,3).
				GetHitTargetCells(bombTile.BombType, cell, cell + dir, log);
				dt = DestroyType.Bomb;
			}
			else if (other2BombTile != null)
			{
				// 폭발
				workCells.Add(cell + dir);
				workCells.Add(cell);
				GetHitTargetCells(other2BombTile.BombType, cell + dir, cell, log);
				dt = DestroyType.Bomb;
			}
			else
			{
				// 매치
				match.GetTiles(targetCells);
				workCells.AddRange(targetCells);
				bombSpawnType = match.BombType;
				if (log) Debug.LogFormat("매치 {0}", bombSpawnType);
			}

			// destroyCells starts from the hit cells; CalculateObjectiveScore may add more before
			// CalculateDestroyScore sums them.
			destroyCells.AddRange(targetCells);

			// 목표 점수 계산
			CalculateObjectiveScore(dt);

			// 조정 계산
			CalculateAdjustScore(dt, cell, dir);

			// 날린 타일 계산
			CalculateDestroyScore();

			return ApplyStateWeight(bombSpawnType);
		}

		/// <summary>
		/// A burst uses PointI.MinusOne as otherCell, so the effect is centered on the bomb's own
		/// cell, and no spawn type is credited.
		/// </summary>
		float CalculateBurstScore(PointI cell, bool log = false)
		{
			ClearParameters();

			var tile = grid.GetTile(cell);
			var bombTile = tile as BombTile;

			workCells.Add(cell);
			GetHitTargetCells(bombTile.BombType, cell, PointI.MinusOne, log);

			destroyCells.AddRange(targetCells);

			// 목표 점수 계산
			CalculateObjectiveScore(DestroyType.Bomb);

			// 조정 계산
			CalculateAdjustScore(DestroyType.Bomb, cell, PointI.Zero);

			// 날린 타일 계산
			CalculateDestroyScore();

			return ApplyStateWeight(BombType.None);
		}

		/// <summary>
		/// Adds the cells a two-bomb combination would hit to targetCells. The branches test pairs
		/// in priority order: Cube pairs, then Homing, then Round, then line bombs. A later branch
		/// therefore only sees pairs that earlier branches did not take, so Round with Homing goes
		/// to the Homing branch.
		/// </summary>
		void GetBombCombineTargetCells(PointI targetCell, PointI otherCell, bool log = false)
		{
			var tile = grid.GetTile(targetCell);
			var other = grid.GetTile(otherCell);
			var bombTile = tile as BombTile;
			var other2BombTile = other as BombTile;
			// 이동 시키는 기준이 항상 tile
			var bombType1 = bombTile.BombType;
			var bombType2 = other2BombTile.BombType;

			// Two cubes hit every active tile standing on an active cell.
			if (bombType1 == BombType.Cube && bombType2 == BombType.Cube)
			{
				// 미러볼이랑 미러볼
				if (log) Debug.Log("미러 미러");
				foreach (var t in EntitySystem.Enumerable<Tile>())
				{
					if (t.IsActive() && grid.IsActive(t.Cell))
					{
						targetCells.Add(t.Cell);
					}
				}
			}
			else if (bombType1 == BombType.Cube || bombType2 == BombType.Cube)
			{
				// 미러볼이랑 폭탄 하나
				if (log) Debug.Log("미러 한개");

				// 가장 많은 블록을 찾는다
				var dic = new Dictionary<TileColor, int>();
				// Counts color tiles per color to find the most common color.
				foreach (var i in EntitySystem.Enumerable<ColorTile>())
				{
					if (dic.ContainsKey(i.TileColor))
					{
						dic[i.TileColor]++;
						continue;
					}
					dic.Add(i.TileColor, 1);
				}

				// The partner bomb's effect is chosen by priority: Homing, then Round, then both
				// line directions.
				var targetType = new List<BombType>();
				if (bombType1 == BombType.Homing || bombType2 == BombType.Homing)
				{
					targetType.Add(BombType.Homing);
				}
				else if (bombType1 == BombType.Round || bombType2 == BombType.Round)
				{
					targetType.Add(BombType.Round);
				}
				else if (bombType1 == BombType.Horizontal || bombType1 == BombType.Vertical || bombType2 == BombType.Horizontal || bombType2 == BombType.Vertical)
				{
					targetType.Add(BombType.Horizontal);
					targetType.Add(BombType.Vertical);
				}

				// 그 색깔 블록을 날린다
				var targetColor = dic.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;

				int i2 = 0;
				foreach (var cbomb in EntitySystem.Enumerable<ColorTile>())
				{
					if (cbomb != null && !cbomb.IsActive()) continue;
					if (grid.IsLocked(cbomb.Cell, this) || cbomb.TileColor != targetColor) continue;
					GetHitTargetCells(targetType[i2], cbomb.Cell, PointI.MinusOne);
				}
			}
			else if (bombType1 == BombType.Homing && bombType2 == BombType.Homing)
			{
				// 유도랑 유도
				if (log) Debug.Log("호밍 호밍");
				// The partner cell and the homing offsets are hit, skipping the last SEQUENCE
				// entry because the loop stops at Length - 1. Up to three query targets are then
				// added, each locked before the next query, and all three are unlocked afterwards.
				targetCells.AddIfNotExist(otherCell);

				for (int i = 0; i < MultiHomingBomb.SEQUENCE.Length - 1; i++)
				{
					var seqs = MultiHomingBomb.SEQUENCE[i];
					foreach (var seq in seqs)
					{
						var target = otherCell + seq;
						if (!stageData.IsBlocked(target) && grid.IsActive(target)) targetCells.AddIfNotExist(target);
					}
				}

				var cell1 = Coordinates.INVALID_CELL;
				var cell2 = Coordinates.INVALID_CELL;
				var cell3 = Coordinates.INVALID_CELL;
				if (qry.Query(null))
				{
					cell1 = qry.TargetCell;
					grid.Lock(cell1, this, true);
					targetCells.AddIfNotExist(cell1);
				}
				if (qry.Query(null))
				{
					cell2 = qry.TargetCell;
					grid.Lock(cell2, this, true);
					targetCells.AddIfNotExist(cell2);
				}
				if (qry.Query(null))
				{
					cell3 = qry.TargetCell;
					grid.Lock(cell3, this, true);
					targetCells.AddIfNotExist(cell3);
				}

				grid.Unlock(cell1, this, true);
				grid.Unlock(cell2, this, true);
				grid.Unlock(cell3, this, true);
			}
			else if (bombType1 == BombType.Homing || bombType2 == BombType.Homing)
			{
				// 유도랑 폭탄 하나
				if (log) Debug.Log("호밍 한개");
				// One homing flight carries the partner's effect to the query target, with
				// priority Round, then Horizontal, then Vertical.
				targetCells.AddIfNotExist(otherCell);
				for (int i = 0; i < HomingBomb.SEQUENCE.Length - 1; i++)
				{
					var seqs = HomingBomb.SEQUENCE[i];
					foreach (var seq in seqs)
					{
						var target = otherCell + seq;
						if (!stageData.IsBlocked(target) && grid.IsActive(target)) targetCells.AddIfNotExist(target);
					}
				}
				// 아직 아무 폭탄이나 막 날리는 식이라 그냥 여기서 처리함.
				if (qry.Query(null))
				{
					var cell = qry.TargetCell;
					if (bombType1 == BombType.Round || bombType2 == BombType.Round)
					{
						GetHitTargetCells(BombType.Round, cell, PointI.MinusOne);
					}
					else if (bombType1 == BombType.Horizontal || bombType2 == BombType.Horizontal)
					{
						GetHitTargetCells(BombType.Horizontal, cell, PointI.MinusOne);
					}
					else if (bombType1 == BombType.Vertical || bombType2 == BombType.Vertical)
					{
						GetHitTargetCells(BombType.Vertical, cell, PointI.MinusOne);
					}
				}

			}
			else if (bombType1 == BombType.Round && bombType2 == BombType.Round)
			{
				// 폭탄이랑 폭탄
				if (log) Debug.Log("폭탄 폭탄");
				// Two Round areas are hit: one at the partner cell and one five steps in the Top
				// direction from it.
				GetHitTargetCells(BombType.Round, otherCell, PointI.MinusOne);
				GetHitTargetCells(BombType.Round, otherCell + PointI.Top * 5, PointI.MinusOne);
			}
			else if (bombType1 == BombType.Round || bombType2 == BombType.Round)
			{
				// 폭탄이랑 폭탄 하나
				if (log) Debug.Log("폭탄 한개");
				// A Round bomb with a line bomb clears three rows and three columns through the
				// partner cell and its neighbours; a Round bomb paired with a Homing bomb or a
				// Cube never reaches here.
				if (bombType1 == BombType.Horizontal || bombType2 == BombType.Horizontal || bombType1 == BombType.Vertical || bombType2 == BombType.Vertical)
				{
					GetHitTargetCells(BombType.Horizontal, otherCell + PointI.Top, PointI.MinusOne);
					GetHitTargetCells(BombType.Horizontal, otherCell, PointI.MinusOne);
					GetHitTargetCells(BombType.Horizontal, otherCell + PointI.Bottom, PointI.MinusOne);

					GetHitTargetCells(BombType.Vertical, otherCell + PointI.Right, PointI.MinusOne);
					GetHitTargetCells(BombType.Vertical, otherCell, PointI.MinusOne);
					GetHitTargetCells(BombType.Vertical, otherCell + PointI.Left, PointI.MinusOne);
				}
			}
			else if ((bombType1 == BombType.Horizontal || bombType1 == BombType.Vertical))
			{
				// 가로세로 + 가로세로
				if (bombType2 == BombType.Horizontal || bombType2 == BombType.Vertical)
				{
					// Two line bombs hit the cross-bomb points plus a full row and a full column
					// through the partner cell.
					if (log) Debug.Log("십자");
					targetCells.AddIfNotExist(otherCell);
					foreach (var a in CrossBomb.BOOMPOINT)
					{
						var target = otherCell + a;
						if (!stageData.IsBlocked(target) && grid.IsActive(target)) targetCells.AddIfNotExist(target);
					}
					GetHitTargetCells(BombType.Horizontal, otherCell, PointI.MinusOne);
					GetHitTargetCells(BombType.Vertical, otherCell, PointI.MinusOne);
				}
			}
		}

		/// <summary>
		/// Bonus for the bomb a match would create: Cube 35, Round 15, line or Homing bombs 10,
		/// otherwise 0.
		/// </summary>
		int BombSpawnScore(BombType t)
		{
			switch (t)
			{
				case BombType.Cube: return 35;
				case BombType.Round: return 15;
				case BombType.Homing:
				case BombType.Horizontal:
				case BombType.Vertical: return 10;
				default: return 0;
			}
		}

		/// <summary>
		/// Sums distance-weighted points for cells classified as Objective by every unfinished
		/// objective. A Muffler or Coffee objective also adds 3 for each classified entry of any
		/// kind; for example, 4 entries add 12 to adjustScore.
		/// </summary>
		void CalculateObjectiveScore(DestroyType type)
		{
			// 목표를 부셔야 함
			foreach (var objective in EntitySystem.Enumerable<Objective>())
			{
				if (objective.IsCompletedOnScene || objective.IsCompleted) continue;

				var scoreCells = objective.GetScoreCells(workCells, targetCells, type);
				foreach (var cell in scoreCells)
				{
					if (cell.Value == Score.Objective)
					{
						objectiveScore += GetObjectiveCellPoint(cell.Key);
					}
					else if (cell.Value == Score.Destory)
					{
						destroyCells.Add(cell.Key);
					}
				}
				if (objective.Info.ObjectiveType == ObjectiveType.Muffler)
				{
					adjustScore += scoreCells.Count * MUFFLER_HIT_SCORE;
				}
				else if (objective.Info.ObjectiveType == ObjectiveType.Coffee)
				{
					adjustScore += scoreCells.Count * COFFEE_HIT_SCORE;
				}
			}
		}

		void Play(PointI cell, PointI dir, bool log = false)
		{
			if (log) Debug.LogFormat("!!!!! PLAY !!!!! {0} {1}", cell, dir);
			playTurnMsg.TargetCell = cell;
			playTurnMsg.PlayDirection = dir;
			playTurnMsg.Logging = log;
			playTurnMsg.Dispatch();
		}

		/// <summary>
		/// Adds a single bomb's hit cells to targetCells, aimed at otherCell unless that is
		/// PointI.MinusOne. Blocked and inactive cells are skipped, and AddIfNotExist keeps the
		/// list free of duplicates. Round and Homing use their SEQUENCE offsets except the last
		/// entry. A Cube collects the tiles of the same kind as the tile at otherCell, but only
		/// when that tile is a ColorTile.
		/// </summary>
		void GetHitTargetCells(BombType bombType, PointI bombCell, PointI otherCell, bool log = false)
		{
			var target = bombCell;
			if (otherCell != PointI.MinusOne) target = otherCell;
			if (bombType == BombType.Cube)
			{
				if (log) Debug.Log("미러볼");
				var cellTile = grid.GetTile(otherCell);
				var cBomb = cellTile as ColorTile;
				if (cBomb != null)
				{
					foreach (var t in EntitySystem.Enumerable<Tile>())
					{
						if (!t.IsActive()) continue;
						if (t.IsSameKindOfTarget(cellTile) && grid.IsActive(t.Cell))
						{
							targetCells.AddIfNotExist(t.Cell);
						}
					}
				}
			}
			else if (bombType == BombType.Round)
			{
				if (log) Debug.Log("폭탄");
				for (int i = 0; i < RoundBomb.SEQUENCE.Length - 1; i++)
				{
					var seqs = RoundBomb.SEQUENCE[i];
					foreach (var seq in seqs)
					{
						var t = target + seq;
						if (!stageData.IsBlocked(t) && grid.IsActive(t)) targetCells.AddIfNotExist(t);
					}
				}
			}
			else if (bombType == BombType.Vertical)
			{
				if (log) Debug.Log("세로");
				// A Vertical bomb hits the whole column at target.x across the stage height, and a
				// Horizontal bomb the whole row at target.y.
				for (int i = 0; i < stageData.Size.y; i++)
				{
					var t = new PointI(target.x, i);
					if (!stageData.IsBlocked(t) && grid.IsActive(t)) targetCells.AddIfNotExist(t);
				}
			}
			else if (bombType == BombType.Horizontal)
			{
				if (log) Debug.Log("가로");
				for (int i = 0; i < stageData.Size.x; i++)
				{
					var t = new PointI(i, target.y);
					if (!stageData.IsBlocked(t) && grid.IsActive(t)) targetCells.AddIfNotExist(t);
				}
			}
			else if (bombType == BombType.Homing)
			{
				if (log) Debug.Log("유도");
				targetCells.AddIfNotExist(target);
				for (int i = 0; i < HomingBomb.SEQUENCE.Length - 1; i++)
				{
					var seqs = HomingBomb.SEQUENCE[i];
					foreach (var seq in seqs)
					{
						var t = target + seq;
						if (!stageData.IsBlocked(t) && grid.IsActive(t)) targetCells.AddIfNotExist(t);
					}
				}
				// 아직 아무 폭탄이나 막 날리는 식이라 그냥 여기서 처리함.
				if (qry.Query(null))
				{
					targetCells.AddIfNotExist(qry.TargetCell);
				}
			}
		}

		/// <summary>
		/// Blends the totals by stageProgress p. Objectives are multiplied by 4p² + 1, tile
		/// destruction by 1 - 0.9p and adjust points by 1 - 0.5p. For example, at p = 0.5 these
		/// factors are 2, 0.55 and 0.75. A Homing spawn gives 10 * (0.7 + 0.25) = 9.5. An
		/// untargeted Round spawn gives 15 * 0.625 = 9.375. A Round spawn the bomb objective wants
		/// gives 15 + 3 = 18.
		/// </summary>
		float ApplyStateWeight(BombType bombSpawnType)
		{
			float score = 0;

			// 목표는 진척도가 올라갈 수록 더 보내야함.
			score += objectiveScore * (Mathf.Pow(stageProgress, 2) * 4 + 1);

			// If several unfinished Bomb objectives exist, the last one enumerated is used.
			BombObjective bombObjective = null;
			foreach (var t in EntitySystem.Enumerable<Objective>())
			{
				if (!t.IsCompletedOnScene && !t.IsCompleted
					&& t.Info.ObjectiveType == ObjectiveType.Bomb)
				{
					bombObjective = t as BombObjective;
				}
			}

			// 폭탄 생성도 마찬가지임.
			float so = BombSpawnScore(bombSpawnType);

			if (bombSpawnType == BombType.Homing)
			{
				// 유도 폭탄
				so *= 0.7f + Mathf.Pow(stageProgress, 2);
				if (bombObjective != null && bombObjective.IsTargetBomb(bombSpawnType))
				{
					so += 3;
				}
			}
			else if (bombSpawnType != BombType.None)
			{
				if (bombObjective != null && bombObjective.IsTargetBomb(bombSpawnType))
				{
					so += 3;
				}
				else
				{
					so *= 1f - stageProgress * 0.75f;
				}
			}

			score += so;

			// 타일 파괴는 진척도가 올라가면 별로 중요하지 않음.
			score += tileDestroyScore * (1 - stageProgress * 0.9f);

			score += adjustScore * (1 - stageProgress * 0.5f);

			return score;
		}

		/// <summary>
		/// Averages the objectives' scene progress and clamps it to [0, 1]. On any scene but the
		/// last, Color and Bomb objectives count as 1. For example, a Color objective plus another
		/// at 0.4 gives (1 + 0.4) / 2 = 0.7.
		/// </summary>
		void CheckSceneProgress()
		{
			// 씬 진척도는, (개별 오브젝트별 진척도의 합) / (총 오브젝트 개수)
			float temp = 0;
			foreach (var objective in EntitySystem.Enumerable<Objective>())
			{
				if (stageData.Scenes.Count - 1 != sceneIndex)
				{
					// 씬 당 등장하는 오브젝트가 만약 한 종류일 경우
					// 해당 오브젝트가 씬 당 진행도가 아니라
					// 씬 마다 진행도 달성으로 체크됨.
					if (objective as ColorObjective != null || objective as BombObjective != null)
					{
						temp += 1;
						continue;
					}
				}
				temp += objective.GetCurrentSceneProgress();
			}

			temp /= EntitySystem.Count<Objective>();

			stageProgress = Mathf.Clamp(temp, 0, 1);
		}

		/// <summary>
		/// For an area with Left 0, Right 9, Top 0 and Bottom 9, the center is (4, 4) and the
		/// corner distance is √32, about 5.66.
		/// </summary>
		void UpdateCenterCenterCell()
		{
			int y = grid.ActiveArea.Left + (int)Mathf.Round((grid.ActiveArea.Right - 1 - grid.ActiveArea.Left) / 2.0f);
			int x = grid.ActiveArea.Top + (int)Mathf.Round((grid.ActiveArea.Bottom - 1 - grid.ActiveArea.Top) / 2.0f);
			sceneCenterCell = new PointI(y, x);
			farthestFromCenter = Vector2.Distance(sceneCenterCell.ToVector2(), new Vector2(grid.ActiveArea.Left, grid.ActiveArea.Top));
		}

		/// <summary>
		/// The distance from the center is divided by the corner distance, so cells at corner
		/// distance get the full 0.5 bonus.
		/// </summary>
		float GetObjectiveCellPoint(PointI cell)
		{
			float distance = Vector2.Distance(sceneCenterCell.ToVector2(), cell.ToVector2()) / farthestFromCenter;
			return OBJECTIVE_SCORE * (1 + DISTANCE_SCORE_ADD * distance);
		}

		/// <summary>
		/// Every cell in destroyCells that holds a tile adds DESTROY_SCORE; GetDestroyCellPoint may
		/// also raise adjustScore as a side effect.
		/// </summary>
		void CalculateDestroyScore()
		{
			// 파괴한 칸에 대한 점수를 합산한다.
			foreach (var cell in destroyCells)
			{
				tileDestroyScore += GetDestroyCellPoint(cell);
			}
		}

		float GetDestroyCellPoint(PointI cell)
		{
			// 타일 계산.
			var tile = grid.GetTile(cell);
			if (tile == null) return 0;

			float score = DESTROY_SCORE;

			// 돌의 주위에 있는 칸을 터트리면 점수를 준다.
			if (tile as OverlayTile != null)
			{
				if (stageData.IsBlocked(cell + PointI.Top)) adjustScore++;
				if (stageData.IsBlocked(cell + PointI.Bottom)) adjustScore++;
				if (stageData.IsBlocked(cell + PointI.Right)) adjustScore++;
				if (stageData.IsBlocked(cell + PointI.Left)) adjustScore++;
			}

			return score;
		}

		/// <summary>
		/// Adds situational bonuses to adjustScore. Muffler and coffee hits count only when no
		/// objective of that type exists, since CalculateObjectiveScore already weights those.
		/// Other bonuses come from dye bottles, ice cream travel, iron wire cells, covered bombs
		/// and spawn-path cells. The lookups on the stage domain are cached in fields after the
		/// first call.
		/// </summary>
		void CalculateAdjustScore(DestroyType destroyType, PointI cell, PointI dir)
		{
			var objs = EntitySystem.GetContainer<Objective>();
			if (muffler == null)
			{
				var stageDomain = GameSystem.FindModule<DomainModule<StageDomain>>();
				muffler = stageDomain.Domain.Muffler;
			}
			if (muffler != null && muffler.IsActive)
			{
				bool isMuffler = false;
				foreach (var i in objs)
				{
					if (i.Info.ObjectiveType == ObjectiveType.Muffler)
					{
						isMuffler = true;
						break;
					}
				}
				if (!isMuffler)
				{
					var mufflerHitCells = muffler.GetHitCells(workCells, targetCells, destroyType);
					adjustScore += mufflerHitCells.Count * MUFFLER_HIT_SCORE;
				}
			}
			if (coffeeChecker == null)
			{
				var stageDomain = GameSystem.FindModule<DomainModule<StageDomain>>();
				coffeeChecker = stageDomain.Domain.CoffeeChecker;
			}
			if (coffeeChecker != null && coffeeChecker.IsActive)
			{
				bool isCoffee = false;
				foreach (var i in objs)
				{
					if (i.Info.ObjectiveType == ObjectiveType.Coffee)
					{
						isCoffee = true;
						break;
					}
				}
				if (!isCoffee)
				{
					var coffeeHitCells = coffeeChecker.GetHitCellsCount(workCells, targetCells, destroyType);
					adjustScore += coffeeHitCells * COFFEE_HIT_SCORE;
				}
			}

			// On a match, each bottle orthogonally next to any move cell adds 10 once; on a bomb
			// move, each bottle inside the hit cells adds 10.
			var dyeBottles = grid.GetTiles<DyeBottleTile>();
			foreach (var t in dyeBottles)
			{
				if (destroyType == DestroyType.Match)
				{
					foreach (var c in workCells)
					{
						if (c + PointI.Top == t.Cell || c + PointI.Bottom == t.Cell || c + PointI.Right == t.Cell || c + PointI.Left == t.Cell)
						{
							adjustScore += DYE_BOTTLE_HIT_SCORE;
							break;
						}
					}
				}

				if (destroyType == DestroyType.Bomb && targetCells.Contains(t.Cell))
				{
					adjustScore += DYE_BOTTLE_HIT_SCORE;
				}
			}

			// dir 이 zero 일 경우 폭탄 터프리믹스
			// dir 이 0이 아닐 경우 오른쪽으로 스왑 , 왼쪽으로 스왑
			if (dir != PointI.Zero)
			{
				// Only swaps reach this, since a burst passes Zero. With path counts of 5 from
				// cell and 3 from cell + dir, this adds (5 - 3) * 3 = 6; a negative difference
				// lowers the score.
				var iceCream = grid.GetTile<IcecreamTile>(cell + dir);
				if (iceCream != null)
				{
					var otherToVent = iceCream.GetPathCountToVent(cell + dir);
					var cellToVent = iceCream.GetPathCountToVent(cell);
					adjustScore += (cellToVent - otherToVent) * ICECREAM_PATH_SCORE;
				}
			}

			// Each turned-off wire cell adds 3 if hit, and tempSet stops a cell shared by several
			// irons from scoring twice.
			var irons = grid.GetTiles<IronTile>();
			if (irons != null)
			{
				tempSet.Clear();
				foreach (var t in irons)
				{
					var iron = t as IronTile;
					if (iron != null)
					{
						foreach (var a in iron.GetAllTurnedOffWirePathCell())
						{
							if (tempSet.Add(a) && targetCells.Contains(a))
							{
								adjustScore += IRON_PATH_SCORE;
							}
						}
					}
				}
			}

			// Only overlays that hold a bomb count. Each move cell and each destroyed cell whose
			// tile could break the overlay from the side adds 3. In a match, move cells are also
			// in destroyCells, so they count twice.
			var coveredBombs = grid.GetTiles<ContainableOverlayTile>();
			foreach (var t in coveredBombs)
			{
				var ct = t as ContainableOverlayTile;
				if (ct != null)
				{
					if (ct.GetContainTile() as BombTile == null) continue;
					foreach (var c in workCells)
					{
						var tile = grid.GetTile(c);
						if (tile == null) continue;
						if (ct.IsDestroyableBySideTile(tile, c, destroyType, this))
						{
							adjustScore += LOCKED_BOMB_HIT_SCORE;
						}
					}

					foreach(var c in destroyCells)
					{
						var tile = grid.GetTile(c);
						if (tile == null) continue;
						if(ct.IsDestroyableBySideTile(tile, c, destroyType, this))
						{
							adjustScore += LOCKED_BOMB_HIT_SCORE;
						}
					}
				}
			}

			if (!isSpawnPathInitialized)
			{
				InitializeSpawnPaths();
			}

			// Each move cell on the bomb spawn path adds 1. It adds 1 more per objective path
			// whose key belongs to an unfinished objective, checking only the first such objective
			// per key.
			foreach (var c in workCells)
			{
				if (bombSpawnPath.Contains(c))
				{
					adjustScore += SPAWN_PATH_SCORE;
				}
				foreach (var pair in objectiveSpawnPaths)
				{
					foreach (var obj in objs)
					{
						if (!obj.IsCompletedOnScene && !obj.IsCompleted && obj.Info.ObjectiveKey() == pair.Key)
						{
							if (pair.Value.Contains(c))
							{
								adjustScore += SPAWN_PATH_SCORE;
							}
							break;
						}
					}
				}
			}

			// Hit cells score the same way but without stopping at the first objective, so several
			// unfinished objectives sharing a key each add 1.
			foreach (var c in targetCells)
			{
				if (bombSpawnPath.Contains(c))
				{
					adjustScore += SPAWN_PATH_SCORE;
				}
				foreach (var pair in objectiveSpawnPaths)
				{
					foreach (var obj in objs)
					{
						if (!obj.IsCompletedOnScene && !obj.IsCompleted && obj.Info.ObjectiveKey() == pair.Key && pair.Value.Contains(c))
						{
							adjustScore += SPAWN_PATH_SCORE;
						}
					}
				}
			}
		}

		/// <summary>
		/// Must run at the start of each scoring pass, because every scoring method only adds to
		/// these collections and totals.
		/// </summary>
		void ClearParameters()
		{
			workCells.Clear();
			targetCells.Clear();
			destroyCells.Clear();
			tempSet.Clear();

			objectiveScore = 0;
			adjustScore = 0;
			tileDestroyScore = 0;
		}

		/// <summary>
		/// Basic generators are skipped. A generator adds its path to bombSpawnPath for each
		/// special type it spawns, and the set ignores repeats. Objective sets are created by
		/// position during the first generator's pass, so objective keys must be distinct, since
		/// Dictionary.Add throws on a repeated key.
		/// </summary>
		void InitializeSpawnPaths()
		{
			if (isSpawnPathInitialized) return;

			foreach (var gen in EntitySystem.Enumerable<Generator>())
			{
				// 기본 스포너 제외
				if (gen as BasicGenerator != null) continue;

				foreach (var type in bombSpawnTiles)
				{
					if (gen.IsSpawn(type))
					{
						AddSpawnPath(gen.Cell, ref bombSpawnPath);
					}
				}

				int i = 0;
				foreach (var obj in EntitySystem.Enumerable<Objective>())
				{
					if (objectiveSpawnPaths.Count <= i) objectiveSpawnPaths.Add(obj.Info.ObjectiveKey(), new HashSet<PointI>());

					var set = objectiveSpawnPaths[obj.Info.ObjectiveKey()];
					if (obj.IsObjectiveSpawnGenerator(gen))
					{
						AddSpawnPath(gen.Cell, ref set);
					}
					i++;
				}
			}
		}

		/// <summary>
		/// Follows gravity from the generator cell and adds each cell until it reaches a blocked
		/// one; the start cell is added even when it is blocked.
		/// </summary>
		void AddSpawnPath(PointI cell, ref HashSet<PointI> set)
		{
			set.Add(cell);
			// 갈 수 있는 칸들을 모두 등록.
			var temp = cell;
			while (true)
			{
				if (stageData.IsBlocked(temp)) break;
				set.Add(temp);
				temp = temp + gravity.GetGravityDir(temp);
			}
		}

		/// <summary>
		/// Each objective's progress is capped at 1 before averaging; for example, 1.3 and 0.4 give
		/// (1 + 0.4) / 2 = 0.7.
		/// </summary>
		void DispatchCurrentProgress()
		{
			var stageDomain = GameSystem.FindModule<DomainModule<StageDomain>>();
			currentProgressMsg.Turn = stageDomain.Domain.Stage.ActionCount;
			currentProgressMsg.MaxActionCount = stageData.MaxActionCount;

			float allProgress = 0;
			foreach (var t in EntitySystem.Enumerable<Objective>()) allProgress += Mathf.Min(t.Progress, 1);
			currentProgressMsg.Progress = allProgress / EntitySystem.Count<Objective>();
			currentProgressMsg.Dispatch();
		}
	}
}
