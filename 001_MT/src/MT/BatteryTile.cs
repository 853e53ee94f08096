/*
 * An invincible battery tile that sets its turned-on flag the first time a Wire.TurnOnBattery
 * message names its cell. It shows a looping light effect a little above its cell. WaitingEffect
 * starts the first loop, and LinkedEffect despawns the current loop and replaces it with a second,
 * rescaled one. Only one loop handle is kept, and OnCleanup despawns it so a reused tile starts
 * without one.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
	public class BatteryTile : Tile, IResettableEntity
	{
		private FXPlayer loop;
		/// <summary>
		/// This flag is set once per use by the handler and cleared again in Setup.
		/// </summary>
		private bool turnedOn;

		public BatteryTile() { }

		[PrefabPool("Stage/TileView", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		public void Setup()
		{
			BeginSetup();
			OnSetup();

			Cell = Coordinates.INVALID_CELL;

			SetHitCase(HitType.A);

			SetMoveType(MoveType.A);
			isInvincible = true;
			View.SetSprite("Tile/battery");
			View.SetSortingOrder(StageSortingOrder.Tile);
			Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);
			turnedOn = false;

			EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();
			if (loop != null) { loop.Despawn(0f); loop = null; }

			Fsm.Cleanup();
			// This returns the animator that Setup spawned to its pool.
			EntityPool<TileAnimator>.Despawn(ref Animator);
		}

		[Handler]
		private void Handler(Wire.TurnOnBattery msg)
		{
			// The handler reacts only to messages for this tile's own cell, and only while the
			// battery is still off.
			if (!turnedOn && msg.Cell == Cell)
			{
				turnedOn = true;
			}
		}
		public static BatteryTile Spawn()
		{
			return EntityPool<BatteryTile>.Spawn();
		}

		public static void Despawn(BatteryTile tile)
		{
			EntityPool<BatteryTile>.Despawn(tile);
		}

		// 自分と同じ塊となるかを返す
		public override bool IsSameKindOfTarget(Tile tile)
		{
			return tile is BatteryTile;
		}

		public override bool Deploy(PointI cell)
		{
			return base.Deploy(cell);
		}

		/// <summary>
		/// The offset is added in cell units before conversion to world space; for example, cell
		/// (2,3) becomes (2, 3.12).
		/// </summary>
		public void WaitingEffect(PointI cell)
		{
			//エフェクト生成
			loop = FXPlayer.Spawn("FX/Prefab/Fx_consent_light_01", Coordinates.CellToWorld(cell.ToVector2() + new Vector2(0f, BATTERY_FX_Y)), 0f, BATTERY_FX_SCALE, "2DRoot");
			loop.Run();						
		}

		public void LinkedEffect()
		{
			// 削除
			if (loop != null)
			{
				loop.Despawn(0f);
				loop = null;
			}

			//エフェクト生成
			loop = FXPlayer.Spawn("FX/Prefab/Fx_consent_light_02", Coordinates.CellToWorld(Cell.ToVector2() + new Vector2(0f, BATTERY_FX_Y)), 0f, BATTERY_FX_SCALE, "2DRoot");
			// Only the child named round_light_01 is rescaled on X and Z. If the effect or that
			// child is missing, the loop still runs at its prefab scale.
			if (loop.Fx != null)
			{
				Transform fxTransform = loop.Fx.Find("round_light_01");
				if (fxTransform)
				{
					fxTransform.SetLocalScaleX(BATTERY_FX_SCALE);
					fxTransform.SetLocalScaleZ(BATTERY_FX_SCALE);
				}
			}
			loop.Run();
		}
		/// <summary>
		/// This scale is shared by the effect spawn and the child rescale in LinkedEffect.
		/// </summary>
		private const float BATTERY_FX_SCALE = 1.23f;
		private const float BATTERY_FX_Y = 0.12f;
	}
}
