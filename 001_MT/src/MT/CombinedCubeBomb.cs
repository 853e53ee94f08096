/*
 * Runs a cube bomb combined with the bomb at another cell. The cube takes in its partner and marks
 * every active, unlocked tile that matches its colour. Each marked tile is replaced with a bomb of
 * the combined type, except overlay tiles, which are just destroyed. After a fixed wait, the cube
 * bursts and the marked cells are destroyed one after another. OnBeforeExecute collects and locks
 * the targets. OnExecuting then plays the charge-up, schedules one AddMarker coroutine per target
 * and runs the burst, despawning the marks that AddMarker stored in Marks as it goes.
 */
using Dest.Math;
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

namespace MT
{
	public class CombinedCubeBomb : CubeBomb, IResettableEntity<PointI, PointI, BombType>
	{
		[Injection]
		private StageData stageData;

		private PointI other;
		private BombType combinedBombType;

		public void Setup(PointI cell, PointI otherCell, BombType bombType)
		{
			BeginSetup();

			Cell = cell;
			other = otherCell;
			combinedBombType = bombType;
			// The colour comes from PickMostColor and decides which tiles become targets.
			TileColor = PickMostColor();

			Fsm.Setup(this, State.Execute);

			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			// 깨지는 타일을 놔두고 폭탄으로 점령하는 것을 방지
			AddDestroyableUsedBomb(Cell);
			AddDestroyableUsedBomb(other);

			// 선택된 폭탄이 깨질 때까지 대상에 넣으면 안됨
			Lock(Cell);
			Lock(other);

			TargetCells.Clear();

			// A temporary colour tile of the cube's colour serves only as the comparison for
			// IsSameKindOfTarget, and it is despawned after the scan.
			ColorTile colorTile = ColorTile.Spawn(TileColor);

			foreach (var tile in EntitySystem.Enumerable<Tile>())
			{
				if (!tile.IsActive() || Grid.IsLocked(tile.Cell, this) || !tile.IsSameKindOfTarget(colorTile))
					continue;

				// Locking each target keeps it out of other bombs' reach during the long animation
				// below.
				Lock(tile.Cell);
				TargetCells.AddIfNotExist(tile.Cell);
			}

			ColorTile.Despawn(colorTile);
		}

		protected override IEnumerator OnExecuting()		
		{
			BombTile cubeTile = Grid.GetTile(Cell, false) as BombTile;
			// The null-conditional calls allow for either tile being gone already.
			cubeTile?.SetLevel(1);
			cubeTile?.View.SetActive(false);

			BombTile otherTile = Grid.GetTile(other, false) as BombTile;
			otherTile?.SetLevel(1);

			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false, false);

			Vector3 cubePos = Coordinates.CellToWorld(Cell);

			// 큐브 점멸선
			{
				new CubeTileLight().Setup(new CubeTileLight.Option
				{
					Position = Cell.ToVector2(),
					Delay = 0.0f,
					LifeTime = 3.8f,
					Range = new RangeI(3, 6)
				});
			}

			SoundModule.PlaySound("CubeMatchBegin");

			TriggerBoomHaptic();

			{
				var fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_power_active_01", cubePos + new Vector3(0.03f, -0.06f), 10.0f, 0.0f, 0.8f);

				TimeTracker timer = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
				while (!timer.IsIntervalOver)
				{
					float t = Easing.QuadOut(timer.IntervalRate01);
					if (fx != null)
						fx.SetScale(Mathf.LerpUnclamped(1.0f, 1.2f, t));

					yield return WaitFor.Update();
				}

				if (fx != null)
					fx.SetScale(1.3f);
			}

			// 마크 표시
			float interval = Mathf.Min(1.8f / TargetCells.Count, 0.15f);
			for (int i = 0; i < TargetCells.Count; i++)
				Chore.Execute<PointI, float>((cell, delay) => AddMarker(cell, delay), TargetCells[i], interval * i);

			// This fixed wait is the same whatever the target count, and it comes before the burst
			// phase.
			yield return WaitFor.GameSeconds(2.1f);

			StageDirectorModule.PlayVoice("LetsGo");
			yield return WaitFor.GameSeconds(0.3f);
            new FlashTileLight().Setup(new FlashTileLight.Option
			{
			    Position = Cell.ToVector2(),
                Color = TILE_COLOR_TO_COLOR[(int)TileColor],
			    Range = new RangeI(3, 6),
                LifeTime = 1.5f,
                Delay = 0.0f,
                Intensity = 1.2f
            });
			FXPlayer.PlayOneShot(TILE_COLOR_TO_CUBEFX[(int)TileColor], cubePos, 1.0f, 0.0f, 1.2f);
			yield return WaitFor.GameSeconds(0.5f);

			FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_change_01", cubePos, 2.0f, 0.0f, 1.2f);
			NotifyBursted();
			DestroyTile(Cell, Tile.DestroyAnimation.None, true, false);

			// Destructions are paced by Time.time at half the marker interval, for example 0.045 s
			// apart for 20 targets. A cell waits only when its slot has not come yet.
			float timeToken = Time.time;
			float nextTime = timeToken;
			foreach (var cell in TargetCells)
			{
				while (Time.time < nextTime)
					yield return WaitFor.Update();

				// Removes the mark that AddMarker left on the cell, so it does not outlive the
				// tile.
				if (Marks.ContainsKey(cell))
				{
					Marks[cell].Despawn();
					Marks.Remove(cell);
				}

				Tile tile = Grid.GetTile(cell, false);
				// Stops the tremble that AddMarker started, before the fade.
				tile?.Animator.StopAll();

				SoundModule.PlaySound("ElementMatch_comp");

				TriggerBoomHaptic();

				DestroyTile(cell, Tile.DestroyAnimation.Fade, true, true);
				nextTime += interval * 0.5f;
			}
		}

		protected override void Despawn()
		{
			Bomb<CombinedCubeBomb>.Despawn(this);
		}

		/// <summary>
		/// Flies a laser effect from the cube to one target, then replaces that tile with a bomb
		/// and marks it. Travel takes 0.2 s plus 0.015 s per world unit, so 10 units take 0.35 s,
		/// and the effect lives 0.5 s beyond that.
		/// </summary>
		private IEnumerator AddMarker(PointI cell, float delay)
		{
			yield return WaitFor.GameSeconds(delay);

			Vector3 fromPos = Coordinates.CellToWorld(Cell);
			Vector3 toPos = Coordinates.CellToWorld(cell);

			float dist = (fromPos - toPos).Length();
			float time = 0.2f;
			float interval = dist * 0.015f;
			float remain = 0.5f;

			var fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_laser_01", fromPos, time + interval + remain);
			// Clearing the trail points makes the trail start at fromPos.
			if (fx != null)
				fx.Fx.FindChildByName<TrailRenderer>("main").Clear();

			TimeTracker timer = TimeTracker.Create(time + interval, ClockType.UnityFrameTime);
			while (!timer.IsIntervalOver)
			{
				float t = Easing.Linear(timer.IntervalRate01);
				if (fx != null)
					fx.SetPosition(Vector3.LerpUnclamped(fromPos, toPos, t));

				yield return WaitFor.Update();
			}

			if (fx != null)
				fx.SetPosition(toPos);

			Tile tile = Grid.GetTile(cell, false);

			if (tile == null)
			{
				Debug.LogFormat("타일이 없으면 안된다 {0}", cell);
				yield break;
			}
			// Overlay tiles are destroyed without a bomb and dropped from TargetCells, so the
			// burst loop skips them.
			if (tile is OverlayTile)
			{
				DestroyTile(cell, Tile.DestroyAnimation.Fade, false, false);
				TargetCells.Remove(cell);
				yield break;
			}

			FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_change_01", Coordinates.CellToWorld(cell), 2.0f, 0.0f, 1.2f, "2DRoot");

			DestroyTile(cell, Tile.DestroyAnimation.Fade, false, false);
			yield return Wait(cell);

			// A coin toss picks the line direction. The field stays Horizontal or Vertical, so
			// every later marker tosses again.
			if (combinedBombType == BombType.Horizontal || combinedBombType == BombType.Vertical)
				combinedBombType = RandomEx.CoinToss() ? BombType.Horizontal : BombType.Vertical;

			BombTile bombTile = BombTile.Spawn(combinedBombType);
			HapticModule.TriggerHaptic(HapticType.DeployBomb);
			bombTile.Deploy(cell);
			yield return Wait(cell);

			// Marks are skipped while Scouter is active, and the ContainsKey check in the burst
			// loop handles their absence.
			if (!Scouter.IsActive())
			{
				FXPlayer markFx = FXPlayer.Spawn("FX/Prefab/Fx_cube_mark", Coordinates.CellToWorld(cell), "2DRoot");
				markFx.Run();
				Marks.Add(cell, markFx);
			}

			bombTile.Animator.PlayTrembleInfinity();
		}
	}
}
