/*
 * Clears every active tile that matches this cube's color. OnBeforeExecute uses a temporary
 * ColorTile of TileColor to find the matching tiles, locks them and collects them into
 * TargetCells. OnExecuting then runs a timed show: AddMarker chores fly a laser to each target and
 * leave a mark in Marks, the cube's own cell is destroyed, and the targets are destroyed one by
 * one. If the match result calls for it, a bomb is deployed at the match origin. Marks is shared
 * by AddMarker, the destruction loop and OnCleanup, which despawns any marks still present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dest.Math;
using Melvezo;


namespace MT
{
	public class CubeBomb : Bomb,
		IResettableEntity<PointI>, IResettableEntity<PointI, TileColor>, IResettableEntity<PointI, TileColor, MatchTestResult>
	{
		/// <summary>
		/// Indexed by (int)TileColor in OnExecuting; only the first six color values have an entry.
		/// </summary>
		protected static readonly string[] TILE_COLOR_TO_CUBEFX = new string[] {
			"FX/Prefab/Fx_cube_change_red",
			"FX/Prefab/Fx_cube_change_green",
			"FX/Prefab/Fx_cube_change_yellow",
			"FX/Prefab/Fx_cube_change_blue",
			"FX/Prefab/Fx_cube_change_sky",
			"FX/Prefab/Fx_cube_change_magenta",
		};
		/// <summary>
		/// Indexed by (int)TileColor for the flash light color; the seventh entry, for None,
		/// repeats the red value.
		/// </summary>
		protected static readonly Color32[] TILE_COLOR_TO_COLOR = new Color32[] {
			new Color32(246, 18, 0, 255),		// Red
			new Color32(65, 255, 0, 255),		// Green
			new Color32(255, 213, 22, 255),		// Yellow
			new Color32(0, 90, 255, 255),		// Blue
			new Color32(0, 222, 255, 255),		// Sky
			new Color32(255, 67, 221, 255),		// Magenta
			new Color32(246, 18, 0, 255),		// None
		};

		[Injection] private TileCounter tileCounter;


		/// <summary>
		/// Only the three-argument Setup supplies a real result; the other overloads reset it to
		/// Fail, so no bomb is spawned at the end.
		/// </summary>
		private MatchTestResult result;

		/// <summary>
		/// Filled in enumeration order during OnBeforeExecute, without duplicates; the same order
		/// drives both the marker fan-out and the destruction loop.
		/// </summary>
		protected List<PointI> TargetCells = new List<PointI>();
		/// <summary>
		/// Keyed by target cell: AddMarker adds an entry, the destruction loop removes it, and
		/// OnCleanup despawns whatever remains.
		/// </summary>
		protected Dictionary<PointI, FXPlayer> Marks = new Dictionary<PointI, FXPlayer>();


		public TileColor TileColor { get; protected set; }

		public CubeBomb() : base()
		{
		}
		/// <summary>
		/// Every overload sets Cell, color and result between BeginSetup and EndSetup and starts
		/// the state machine in Execute. This one asks tileCounter for a color, passing the set of
		/// colors already held by cube bombs.
		/// </summary>
		public void Setup(PointI cell)
		{
			BeginSetup();
			Cell = cell;
			TileColor = PickRandomColor();
			result = MatchTestResult.Fail;
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}
		public void Setup(PointI cell, TileColor color)
		{
			BeginSetup();
			Cell = cell;
			TileColor = color;
			result = MatchTestResult.Fail;
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}
		public void Setup(PointI cell, TileColor color, MatchTestResult otherResult)
		{
			BeginSetup();
			Cell = cell;
			TileColor = color;
			result = otherResult;
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();
			foreach(var pair in Marks)
				pair.Value.Despawn(0);
			Marks.Clear();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			TargetCells.Clear();
			Lock(Cell);

			// The probe tile exists only so each tile can answer IsSameKindOfTarget for this
			// color. It is despawned right after the scan.
			var colorTile = ColorTile.Spawn(TileColor);
			foreach (var e in EntitySystem.Enumerable<Tile>())
			{
				if (e.IsActive() == false)
					continue;
				if (Grid.IsLocked(e.Cell, this))
					continue;
				if (e.IsSameKindOfTarget(colorTile) == false)
					continue;
				Lock(e.Cell);
				TargetCells.AddIfNotExist(e.Cell);
			}
			ColorTile.Despawn(colorTile);
		}
		protected override IEnumerator OnExecuting()
		{
			yield return Wait(Cell);
			var cubeTile = Grid.GetTile(Cell);
			cubeTile.View.SetActive(false);
			var cubePos = Coordinates.CellToWorld(Cell, 0f);


			// Play FX/SE
			new CubeTileLight().Setup(new CubeTileLight.Option() {
				Position = (Cell).ToVector2(),
				Delay = 0f, LifeTime = 3.8f, Range = new RangeI(3, 6)});
			SoundModule.PlaySound("CubeMatchBegin");
			TriggerBoomHaptic();

			// Markers are spread over at most 1.8 seconds, at most 0.15 s apart: 6 targets give
			// 0.15, and 20 targets give 0.09. With zero targets the division yields infinity, so
			// Min returns 0.15.
			var interval = Mathf.Min(1.8f / TargetCells.Count, 0.15f);
			FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_power_active_01", cubePos + new Vector3(0.02f, -0.06f), 10.0f, 0f, 1.2f, "2DRoot");
			yield return WaitFor.GameSeconds(0.2f);
			// Each AddMarker chore starts interval*i later, so the lasers go out in TargetCells
			// order while this coroutine waits 2.1 seconds.
			for (int i = 0; i < TargetCells.Count; i++)
				Chore.Execute(AddMarker, TargetCells[i], interval * i);
			yield return WaitFor.GameSeconds(1.9f + 0.2f);
			StageDirectorModule.PlayVoice("LetsGo", 0f, false, true, 0f);

			yield return WaitFor.GameSeconds(0.3f);
			new FlashTileLight().Setup(new FlashTileLight.Option() {
				Position = (Cell).ToVector2(),
				Color = TILE_COLOR_TO_COLOR[(int)TileColor],
				Range = new RangeI(3, 6), LifeTime = 1.5f, Delay = 0f, Intensity = 1.2f});
			FXPlayer.PlayOneShot(TILE_COLOR_TO_CUBEFX[(int)TileColor], cubePos, 1.0f, 0f, 1.2f, "2DRoot");

			yield return WaitFor.GameSeconds(0.5f);
			FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_change_01", cubePos, 2.0f, 0f, 1.2f, "2DRoot");


			NotifyBursted();
			DestroyTile(Cell, Tile.DestroyAnimation.None, true, false);
			// A bomb is spawned only when the supplied match succeeded, carries a bomb type, and
			// its origin is one of the targets.
			var spawnReserved = result.Success && result.BombType != BombType.None && TargetCells.Contains(result.Origin);
			
			var time = Time.time;
			var next = time;
			// next grows by half the interval per target, so targets fall twice as fast as they
			// were marked; with interval 0.15 they go 0.075 s apart. The first target does not
			// wait.
			foreach (var cell in TargetCells)
			{
				while (Time.time < next)
					yield return WaitFor.Update();

				FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_change_01", Coordinates.CellToWorld(cell, 0f), 2.0f, 0f, 1.2f, "2DRoot");
				if (Marks.ContainsKey(cell))
				{
					Marks[cell].Despawn(0f);
					Marks.Remove(cell);
				}

				var tile = Grid.GetTile(cell);
				if (tile != null)
					tile.Animator.StopAll();
				SoundModule.PlaySound("ElementMatch_comp");
				TriggerBoomHaptic();

				var isSpawnPos = (spawnReserved && result.Origin == cell);
				// At the spawn position the tile is removed with no animation and the third flag
				// is false. A bomb of result.BombType is then deployed there and the cell is
				// unlocked.
				DestroyTile(cell, isSpawnPos ? Tile.DestroyAnimation.None : Tile.DestroyAnimation.Fade, !isSpawnPos, false);
				if(isSpawnPos == true)
				{
					var bomb = BombTile.Spawn(result.BombType);
					bomb.Deploy(cell);
					Unlock(cell, false);
				}
				next += (interval * 0.5f);
			}
		}
		protected override void Despawn()
		{
			Despawn(this);
		}

		protected TileColor PickMostColor()
		{
			var runningColors = FindRunningColors();
			return tileCounter.PickMostColorByColorOrder(runningColors);
		}
		protected TileColor PickRandomColor()
		{
			var runningColors = FindRunningColors();
			return tileCounter.PickRandomColor(runningColors);
		}
		/// <summary>
		/// Laser flight time is 0.2 s plus 0.015 s per world unit, and the effect lives 0.5 s past
		/// arrival; a distance of 10 gives a 0.35 s flight. The mark is only added while Scouter is
		/// inactive. The target tile trembles until the destruction loop stops its animator.
		/// </summary>
		IEnumerator AddMarker(PointI cell, float delay)
		{
			yield return WaitFor.GameSeconds(delay);
			var fromPos = Coordinates.CellToWorld(Cell, 0f);
			var toPos = Coordinates.CellToWorld(cell, 0f);
			var dist = Vector3ex.Length(fromPos - toPos);
			var time = 0.2f;
			var interval = dist * 0.015f;
			var remain = 0.5f;
			var fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_cube_laser_01", fromPos, time + interval + remain, "2DRoot");
			if (fx != null)
				fx.Fx.FindChildByName<TrailRenderer>("main").Clear();
			var tracker = TimeTracker.Create(time + interval);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.Linear(tracker.IntervalRate01);
				if(fx != null)
					fx.SetPosition(Vector3.LerpUnclamped(fromPos, toPos, t));
				yield return WaitFor.Update();
			}
			if(fx != null)
				fx.SetPosition(toPos);
			if (Scouter.IsActive() == false)
			{
				var mark = FXPlayer.Spawn("FX/Prefab/Fx_cube_mark", Coordinates.CellToWorld(cell, 0f), "2DRoot");
				mark.Run();
				Marks.Add(cell, mark);
			}
			var tile = Grid.GetTile(cell);
			if (tile != null)
				tile.Animator.PlayTrembleInfinity();
		}

		/// <summary>
		/// Gathers the colors currently held by every CubeBomb and CombinedCubeBomb entity, with
		/// duplicates removed.
		/// </summary>
		HashSet<TileColor> FindRunningColors()
		{
			var r = new HashSet<TileColor>();
			foreach (var e in EntitySystem.Enumerable<CubeBomb>())
				r.Add(e.TileColor);
			foreach (var e in EntitySystem.Enumerable<CombinedCubeBomb>())
				r.Add(e.TileColor);
			return r;
		}
	}
}
