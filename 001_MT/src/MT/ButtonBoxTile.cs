/*
 * A 2x2 tile whose Level counts the buttons it still holds, starting at 8 by default. The view is
 * a multi-sprite view whose parts are toggled by the level. BUTTON_FLY_OFFSET is exposed as public
 * data with one offset for each of the eight buttons.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
	public class ButtonBoxTile : ExtendedTile, IResettableEntity<int>
	{
		/* 버튼 퍼질 때, 각 버튼 움직임 */
		public static readonly Vector3[] BUTTON_FLY_OFFSET = new Vector3[]
		{
			new Vector3(0.3f, 0.7f),
			new Vector3(-0.5f, 0.6f),
			new Vector3(0.7f, 0.5f),
			new Vector3(-0.2f, 0.3f),
			new Vector3(-0.5f, 0f),
			new Vector3(0.5f, 0),
			new Vector3(-0.4f, -0.4f),
			new Vector3(0.4f, -0.4f)
		};

		public ButtonBoxTile() { }

		[PrefabPool("Tile/ButtonBoxTile", "2DRoot/Stage")]
		public override TileView View { get; protected set; }

		public void Setup(int level)
		{
			BeginSetup();
			OnSetup();

			Cell = Coordinates.INVALID_CELL;

			SetHitCase(HitType.D);

			SetTapTremble(true);        //GroupDestroyCooking でタップ被爆時の処理を行うか

			//SE設定。alias名。デフォルトの値を使うなら設定不要。
			SetTapSound("ButtonboxTap");
			SetDestroySound("ButtonboxDestroy");
			SetHitSound("ButtonboxDestroy");    //爆心地以外の被爆SE（ボム被爆等）

			Level = level;
			UpdateLevelSprite();

			View.SetSortingOrder(StageSortingOrder.Tile);
			// The box covers a 2x2 block of cells instead of one.
			Size = new PointI(2, 2);
			FadeDelay = 0.5f;
			Animator = EntityPool<TileAnimator>.Spawn(this);
			Fsm.Setup(this, State.Unplaced);

			EndSetup();
		}

		/// <summary>
		/// The default of 8 equals the number of entries in BUTTON_FLY_OFFSET.
		/// </summary>
		public static new ButtonBoxTile Spawn(int level = 8)
		{
			return EntityPool<ButtonBoxTile>.Spawn(level);
		}

		public static new void Despawn(ButtonBoxTile tile)
		{
			EntityPool<ButtonBoxTile>.Despawn(tile);
		}

		// 自分と同じ塊となるかを返す
		public override bool IsSameKindOfTarget(Tile tile)
		{
			return tile is ButtonBoxTile;
		}

		/// <summary>
		/// The count of remaining buttons is simply the current Level.
		/// </summary>
		public int GetRemainButton()
		{
			return Level;
		}

		// レベル更新に伴う見た目の変化
		protected override void UpdateLevelSprite()
		{
			// A view of any other type gets no visual change. For a fresh box ToggleActive
			// receives 8.
			MultiSpriteTileView multiSpriteView = View as MultiSpriteTileView;
			if (multiSpriteView != null)
			{
				multiSpriteView.ToggleActive(Level);
			}
		}
	}
}
