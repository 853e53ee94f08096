/*
 * Builds an ice overlay that covers one contained tile at a given level, taken from and returned
 * to an entity pool. Spawn hands the level and contained tile to the pool, and those arguments
 * match Setup's (int, Tile) pair. Setup then sets hit, move, sound and sprite state before
 * starting the state machine in Unplaced. Each Update pins the contained tile's view position to
 * the ice, and the two queries test which color tile lies beneath.
 */
using Melvezo;
using UnityEngine;
using JetBrains.Annotations;

namespace MT
{
	// 얼음타일
	public class IceTile : ContainableLevelOverlayTile, IResettableEntity<int, Tile>
	{
		// Component
		[PrefabPool("Stage/ObstacleIce", ChildPath = "Sprite/Lv1")]
		private Transform level1Sprite;
		[PrefabPool("Stage/ObstacleIce", ChildPath = "Sprite/Lv2")]
		private Transform level2Sprite;

		public IceTile()
		{
		}

		[PrefabPool("Stage/ObstacleIce", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		/// <summary>
		/// Cell starts invalid because the tile is not yet deployed; the contained tile may be null
		/// and is stored as given.
		/// </summary>
		public void Setup(int level, [CanBeNull] Tile tile)
		{
			BeginSetup();
			OnSetup();

			Cell = Coordinates.INVALID_CELL;

			SetHitCase(HitType.B);
			SetMoveType(MoveType.B);
			IsContentMatchable = true;
			SetTapTremble(true);
			SetTapSound("IceTap");
			SetDestroySound("IceBreak");
			SetHitSound("IceBreak");

			Level = level;
			UpdateLevelSprite();

			View.SetSortingOrder(StageSortingOrder.OverlayGroup1);

			ContainTileRaw = tile;

			Animator = EntityPool<TileAnimator>.Spawn<Tile>(this);

			Fsm.Setup(this, State.Unplaced);
			FragmentName.Add("IceTileLv1Fragment");
			FragmentName.Add("IceTileLv1Fragment"); // lv2
			FragmentName.Add("IceTileLv1Fragment"); // lv3

			EndSetup();
		}

		public override void Update()
		{
			base.Update();

			// The sync stops once the ice is Destroying, and the contained tile keeps the position
			// it was last given.
			if (ContainTileRaw != null && GetCurrentState() != State.Destroying)
			{
				// 위치 동기화
				ContainTileRaw.ViewPositionRaw = ViewPositionRaw;
			}
		}

		public static IceTile Spawn(Tile tile, int level = 1)
		{
			return EntityPool<IceTile>.Spawn<int, Tile>(level, tile);
		}

		public static void Despawn(IceTile tile)
		{
			EntityPool<IceTile>.Despawn(tile);
		}

		public bool ContainsColorTile()
		{
			var targetTile = GetContainTile(false, true);

			return targetTile is ColorTile;
		}

		public bool ContainsColorTile(TileColor c)
		{
			// A contained tile that is not a ColorTile becomes null through the as-cast, so the
			// result is false and no exception is thrown.
			var colorTile = GetContainTile(false, true) as ColorTile;

			return colorTile != null && colorTile.TileColor == c;
		}
	}
}
