/*
 * An invincible bulb tile that lights once when a wire path to it is completed. On Deploy it asks
 * Wire for the paths from its cell into wirePaths. Each Wire.WireTurnedOn message is checked
 * against those paths. The first path that contains the message's cell and that Wire reports as
 * connected turns the bulb on, starts the TurnOn coroutine and dispatches TurnedOn with the bulb's
 * cell. TurnOn plays sound and effects, swaps the sprites and sets up the bulb light. OnCleanup
 * clears the paths and releases the light so the tile can be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
	public class BulbTile : Tile, IResettableEntity
	{
		public class TurnedOn : MessageBase
		{
			public PointI Cell;
		}

		/*直接指定されるSpriteRenderer*/
		[PrefabPool("Stage/BulbTile", ChildPath = "Sprite/On")]
		private Transform onSprite;
		[PrefabPool("Stage/BulbTile", ChildPath = "Sprite/Off")]
		private Transform offSprite;

		[Injection]
		private Wire wire;

		private bool bulbOn;
		private FXPlayer light;
		/// <summary>
		/// This single message instance is reused for every dispatch from this tile.
		/// </summary>
		TurnedOn turnedOn = new TurnedOn();
		/// <summary>
		/// Wire.FindPath fills this in Deploy. OnCleanup clears the inner lists as well as the
		/// outer one.
		/// </summary>
		List<List<PointI>> wirePaths = new List<List<PointI>>();
		BulbTileLight bulbTileLight = new BulbTileLight();

		public BulbTile() { }

		[PrefabPool("Stage/BulbTile", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		public void Setup()
		{
			BeginSetup();
			OnSetup();

			Cell = Coordinates.INVALID_CELL;

			SetHitCase(HitType.A);

			SetMoveType(MoveType.A);
			isInvincible = true;
			SetTapSound("BulbTap");

			MultiSpriteTileView multiSpriteTileView = View as MultiSpriteTileView;
			if (multiSpriteTileView)
			{
				multiSpriteTileView.ApplyNormal();
			}

			// The flag is reset before UpdateSprite so a reused bulb shows as off.
			bulbOn = false;
			UpdateSprite();

			Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);

			EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();
			Fsm.Cleanup();
			EntityPool<TileAnimator>.Despawn(ref Animator);
			foreach (List<PointI> list in wirePaths)
			{
				list.Clear();
			}
			wirePaths.Clear();
			if (light != null) { light.Despawn(0); light = null; }
			bulbTileLight.Cleanup();
		}

		[Handler]
		private void Handler(Wire.WireTurnedOn msg)
		{
			// bulbOn is set before the coroutine does anything, so later messages are ignored even
			// while TurnOn is still waiting.
			if (bulbOn) return;
			foreach (List<PointI> pathWay in wirePaths)
			{
				if (pathWay.Contains(msg.Cell) && wire.CheckWireSetConnected(pathWay))
				{
					bulbOn = true;
					Chore.Execute(TurnOn);
					turnedOn.Cell = Cell;
					turnedOn.Dispatch();
					break;
				}
			}
		}

		public static new BulbTile Spawn()
		{
			return EntityPool<BulbTile>.Spawn();
		}

		public static new void Despawn(BulbTile tile)
		{
			EntityPool<BulbTile>.Despawn(tile);
		}

		// 自分と同じ塊となるかを返す
		public override bool IsSameKindOfTarget(Tile tile)
		{
			return tile is BulbTile;
		}

		public override bool Deploy(PointI cell)
		{
			// Paths are looked up only after the base placement succeeds, so they are computed
			// from the bulb's real cell.
			if (!base.Deploy(cell)) return false;

			UpdatePaths();
			return true;
		}

		// 見た目更新
		private void UpdateSprite()
		{
			onSprite.SetActive(bulbOn);
			offSprite.SetActive(!bulbOn);
		}


		// 演出
		IEnumerator TurnOn()
		{
			// The sound and burst effect come after 0.3 s and the sprite switch after another 0.4
			// s, 0.7 s in game time in all.
			yield return WaitFor.GameSeconds(0.3f);
			SoundModule.PlaySound("BulbActive", 1f);
			FXPlayer.PlayOneShot("FX/Prefab/Fx_bulb_active_01", Coordinates.CellToWorld(Cell), 3f, 0f, 1.3f, "2DRoot");
			yield return WaitFor.GameSeconds(0.4f);
			onSprite.SetActive(true);
			offSprite.SetActive(false);
			// The looping light effect is skipped while Scouter is active, but bulbTileLight is
			// set up either way.
			if (!Scouter.IsActive())
			{
				light = FXPlayer.Spawn("FX/Prefab/Fx_bulb_light_01", Coordinates.CellToWorld(Cell), "2DRoot");
				light.SetScale(1.3f);
				light.Run();
			}
			bulbTileLight.Setup(new BulbTileLight.Option()
			{
				Position = Cell.ToVector2(),
				Color = new Color(1f, 0.75f, 0.2f, 1f),
				Range = new RangeI(1, 5),
			});
		}

		void UpdatePaths()
		{
			wire.FindPath(Cell, ref wirePaths);

			// With an empty list the handler's loop finds no path, so this bulb can never light.
			if (wirePaths.Count == 0)
			{
				Debug.LogError("배터리로 이어지는 경로가 하나도 없습니다!");
			}
		}
	}
}
