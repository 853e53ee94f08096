/*
 * Builds a pin overlay covering one contained tile, pooled like the ice overlay but with two level
 * sprites and their renderers. Setup sets hit, move and sound settings, shows the sprites for the
 * current level, fixes their draw order, stores the contained tile and starts the state machine in
 * Unplaced. Spawn and Despawn go through the entity pool, and taps are passed on to the contained
 * tile's animator.
 */
using Melvezo;
using UnityEngine;
using JetBrains.Annotations;

namespace MT
{
	// 핀타일
	public class PinTile : ContainableLevelOverlayTile, IResettableEntity<int, Tile>
	{
		// Component
		[PrefabPool("Stage/ObstaclePin", ChildPath = "Sprite/Lv1")]
		private Transform level1Sprite;
		/// <summary>
		/// This is the same child as level1Sprite, fetched as its SpriteRenderer so SetSortingOrder
		/// can change its draw order.
		/// </summary>
		[PrefabPool("Stage/ObstaclePin", ChildPath = "Sprite/Lv1")]
		private SpriteRenderer level1Renderer;

		[PrefabPool("Stage/ObstaclePin", ChildPath = "Sprite/Lv2")]
		private Transform level2Sprite;
		[PrefabPool("Stage/ObstaclePin", ChildPath = "Sprite/Lv2")]
		private SpriteRenderer level2Renderer;

		public PinTile()
		{
		}

		[PrefabPool("Stage/ObstaclePin", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		public void Setup(int level, [CanBeNull] Tile tile)
		{
			BeginSetup();
			OnSetup();

			Cell = Coordinates.INVALID_CELL;

			SetHitCase(HitType.B);
			SetMoveType(MoveType.A);
			IsContentMatchable = true;
			SetTapTremble(true);
			SetTapSound("PinTap");
			SetDestroySound("PinDestroy");
			SetHitSound("PinDestroy");

			Level = level;
			UpdateLevelSprite();
			SetSortingOrder();

			ContainTileRaw = tile;

			Animator = EntityPool<TileAnimator>.Spawn<Tile>(this);

			Fsm.Setup(this, State.Unplaced);
			FragmentName.Add("PinTileLv1Fragment");	// lv1
			FragmentName.Add("PinTileLv1Fragment");	// lv2

			EndSetup();
		}

		public static PinTile Spawn(Tile tile, int level = 1)
		{
			return EntityPool<PinTile>.Spawn<int, Tile>(level, tile);
		}

		public static void Despawn(PinTile pinTile)
		{
			EntityPool<PinTile>.Despawn(pinTile);
		}

		/// <summary>
		/// Level 2 or more shows both sprites, level 1 only the first, and level 0 or below hides
		/// both.
		/// </summary>
		protected override void UpdateLevelSprite()
		{
			level1Sprite.SetActive(Level > 0); 
			level2Sprite.SetActive(Level > 1); 
		}

		/// <summary>
		/// The tremble plays on the contained tile, not on the pin; with no contained tile, a tap
		/// shows no tremble here.
		/// </summary>
		protected override void OnPlayTap()
		{
			if(ContainTileRaw != null)
				ContainTileRaw.Animator.PlayTapTremble(true);
		}

		/// <summary>
		/// The higher order on the lv2 renderer makes Unity draw it above lv1 when both are active.
		/// </summary>
		private void SetSortingOrder()
		{
			level1Renderer.sortingOrder = 21;	// internal order
			level2Renderer.sortingOrder = 22;
		}
	}
}
