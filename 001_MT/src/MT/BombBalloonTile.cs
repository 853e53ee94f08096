/*
 * A balloon tile that is taken from a pool and carries a level, like the plain balloon, and spawns
 * a BalloonBomb at its cell when its destruction ends. Setup resets all per-use state. Hit and
 * level-down effects are played at the cell. The level-down effect clears its own handle on
 * cleanup, so OnCleanup only drops the reference.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
	public class BombBalloonTile : LevelTile, IResettableEntity<int>, IBombSpawnable
	{
		/* レベルダウン演出用FXの再生時間 */
		private readonly float CHANGE_FX_TIME = 1f;

		// 演出用FX
		private FXPlayer changeFx;

		public BombBalloonTile() { }

		[PrefabPool("Tile/BombBalloonTile", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		public void Setup(int level)
		{
			BeginSetup();
			OnSetup();

			// Cell resets to the invalid marker so the reused tile carries no old position.
			Cell = Coordinates.INVALID_CELL;

			SetHitCase(HitType.E);

			SetMoveType(MoveType.A);

			SetTapTremble(true);        //GroupDestroyCooking でタップ被爆時の処理を行うか

			//SE設定。alias名。デフォルトの値を使うなら設定不要。
			SetTapSound("BalloonTap");
			SetDestroySound("BalloonBombDestroy");
			SetHitSound("BalloonDestroy");      //爆心地以外の被爆SE（ボム被爆等）

			// 初期レベル設定
			Level = level;
			// This runs after Level is set so the sprite shows the starting level.
			UpdateLevelSprite();

			View.SetSortingOrder(StageSortingOrder.Tile);
			Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);


			FixedDestoryAnimation = DestroyAnimation.Manual;      //Update側で被爆アニメーションを個別に再生する

			EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();

			changeFx = null;        //演出用のFXは消されているはずで、despawnしない
		}

		/// <summary>
		/// The default level is 1, and the level is passed to this type's pool.
		/// </summary>
		public static BombBalloonTile Spawn(int level = 1)
		{
			return EntityPool<BombBalloonTile>.Spawn(level);
		}

		public static void Despawn(BombBalloonTile tile)
		{
			EntityPool<BombBalloonTile>.Despawn(tile);
		}

		// 自分と同じ塊となるかを返す
		public override bool IsSameKindOfTarget(Tile tile)
		{
			return tile is BombBalloonTile;
		}

		// 被爆開始したときに呼ばれる関数
		protected override void OnDestroyedBegin()
		{
			FXPlayer.PlayOneShot("FX/Prefab/Fx_balloon_hit_02", Coordinates.CellToWorld(Cell), 1f, 0f, 1.2f, "2DRoot");
		}

		protected override void OnDestroyedEnd()
		{
			// The bomb spawns only at the end of destruction, using the cell the tile still holds
			// at that point.
			Bomb<BalloonBomb>.Spawn(this, Cell);
		}


		// レベルダウンしたときの演出
		protected override void OnLevelDown()
		{
			PlayChangeFx(Coordinates.CellToWorld(Cell));
		}


		// レベルダウン演出の再生
		private void PlayChangeFx(Vector3 vec, string parent = "2DRoot")
		{
			// When the effect cleans up, its action nulls changeFx, so the field tracks only a
			// living effect.
			changeFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_balloon_ribbon_hit_02", vec, CHANGE_FX_TIME, 0f, 1.2f, parent);
			if (changeFx != null)
			{
				changeFx.SetActionOnCleanup(() =>
				{
					changeFx = null;
				});
			}
		}
	}
}
