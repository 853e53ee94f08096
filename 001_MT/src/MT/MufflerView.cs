/*
 * Pooled view for one segment of a muffler path at a cell. Its from and to values are neighbour
 * direction offsets, with Zero marking an end of the path. OnSetup activates the view and chooses
 * a sprite and rotation from these two directions. Destroy runs a 0.3 second shrink-and-slide
 * animation at most once at a time, then hides the view and dispatches Destroyed with the cell.
 * OnCleanup restores the sprite transform and the tile sorting order.
 */
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
	public class MufflerView : ResettableEntity<PointI, PointI, PointI>
	{
		public class Destroyed : MessageBase
		{
			public PointI Cell;
		}

		/// <summary>
		/// A single message instance is reused, with its Cell overwritten before each dispatch.
		/// </summary>
		Destroyed destroyedMsg = new();

		[Managed]
		Chore destroyingChore;

		public Vector2 Position
		{
			get => Coordinates.WorldToCellPos(PositionRaw);
			set => PositionRaw = Coordinates.CellToWorld(value, PositionRaw.z);
		}

		public Vector3 PositionRaw
		{
			get => tr.localPosition;
			set => tr.localPosition = value;
		}

		PointI from;

		PointI to;

		PointI cell;

		[PrefabPool("Stage/TileView", "2DRoot/Stage")]
		TileView view;

		[PrefabPool("Stage/TileView", "2DRoot/Stage")]
		Transform tr;

		[PrefabPool("Stage/TileView", ChildPath = "Sprite")]
		Transform spriteTr;

		[PrefabPool("Stage/TileView", ChildPath = "Sprite")]
		SpriteRenderer spriteRenderer;

		protected override bool OnSetup(PointI cell_, PointI from_, PointI to_)
		{
			if (from_ == to_)
				Debug.LogError("로직 오류, MufflerView 의 From/To 가 같게 설정되어있음");

			tr.SetActive(true);
			spriteRenderer.SetSortingOrder(StageSortingOrder.Muffler);

			cell = cell_;
			from = from_;
			to = to_;

			SetMufflerSprite();
			return true;
		}

		protected override void OnCleanup()
		{
			spriteRenderer.SetSortingOrder(StageSortingOrder.Tile);
			spriteTr.localPosition = Vector3.zero;
			spriteTr.localScale = Vector3.one;
			spriteTr.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Returns false while an animation is already running; the chore clears its own field when
		/// it ends, which allows a later call.
		/// </summary>
		public bool Destroy()
		{
			if (null != destroyingChore)
				return false;

			destroyingChore = Chore.Execute(DestroyingChore);

			return true;
		}

		/// <summary>
		/// Clearing the outgoing direction turns this segment into an end piece, and the sprite is
		/// chosen again.
		/// </summary>
		public void ChangeToTailSprite()
		{
			to = PointI.Zero;
			SetMufflerSprite();
		}

		IEnumerator DestroyingChore()
		{
			if (PointI.Zero == from)
				SoundModule.PlaySound("MufflerDisappear");
			else
				SoundModule.PlaySound("MufflerWork");

			var tracker = TimeTracker.Create(0.30f);
			// The target is half the world distance toward the cell at cell plus from, so the
			// sprite slides halfway toward the previous segment. With from equal to Zero it stays
			// in place.
			Vector3 targetPos = (Coordinates.CellToWorld(cell + from, 0) - Coordinates.CellToWorld(cell, 0)) * 0.5f;
			// An end segment shrinks to nothing; any other segment keeps its x scale and collapses
			// on y.
			Vector3 targetScale = new((PointI.Zero == from) ? 0 : 1, 0, 1);
			while (false == tracker.IsIntervalOver)
			{
				// CubicOut front-loads the motion, and LerpUnclamped follows whatever the eased
				// value returns.
				var t = Easing.CubicOut(tracker.IntervalRate01);
				spriteTr.localScale = Vector3.LerpUnclamped(Vector3.one, targetScale, t);
				spriteTr.localPosition = Vector3.LerpUnclamped(Vector3.zero, targetPos, t);
				yield return WaitFor.Update();
			}

			tr.SetActive(false);
			destroyedMsg.Cell = cell;
			destroyedMsg.Dispatch();
			destroyingChore = null;
		}

		/// <summary>
		/// The transform is reset first because Rotate adds to the current rotation, so calling
		/// this again would otherwise stack angles.
		/// </summary>
		private void SetMufflerSprite()
		{
			spriteTr.localRotation = Quaternion.identity;
			spriteTr.localPosition = Vector3.zero;
			spriteTr.localScale = Vector3.one;
			spriteRenderer.color = UnityEngine.Color.white;

			bool fromStart = from == PointI.Zero;
			bool toStart = to == PointI.Zero;

			if (fromStart && toStart)
			{
				view.SetSprite("Tile/muffler_start_only");
			}
			else if (fromStart)
			{
				view.SetSprite("Tile/muffler_start");
				// Rotations are about the Z axis; a direction not listed here keeps the unrotated
				// sprite.
				if (to == PointI.Top) spriteTr.Rotate(Vector3.forward, 180f);
				else if (to == PointI.Right) spriteTr.Rotate(Vector3.forward, 90f);
				else if (to == PointI.Left) spriteTr.Rotate(Vector3.forward, 270f);
			}
			else if (toStart)
			{
				view.SetSprite("Tile/muffler_end");
				if (from == PointI.Bottom) spriteTr.Rotate(Vector3.forward, 180f);
				else if (from == PointI.Right) spriteTr.Rotate(Vector3.forward, 270f);
				else if (from == PointI.Left) spriteTr.Rotate(Vector3.forward, 90f);
			}
			else
			{
				bool hasTop = from == PointI.Top || to == PointI.Top;
				bool hasBottom = from == PointI.Bottom || to == PointI.Bottom;
				bool hasRight = from == PointI.Right || to == PointI.Right;
				bool hasLeft = from == PointI.Left || to == PointI.Left;

				// Opposite directions give the straight piece, turned 90 degrees for the
				// horizontal case; any other pair uses the curb.
				if (hasTop && hasBottom)
				{
					view.SetSprite("Tile/muffler_straight");
				}
				else if (hasLeft && hasRight)
				{
					view.SetSprite("Tile/muffler_straight");
					spriteTr.Rotate(Vector3.forward, 90f);
				}
				else
				{
					view.SetSprite("Tile/muffler_curb");
					// The curb rotation depends on the pair: Top with Left is 90 degrees, Top with
					// anything else 0, Bottom with Left 180, and Bottom with anything else 270.
					if (hasTop)
					{
						if (hasLeft)
							spriteTr.Rotate(Vector3.forward, 90f);
					}
					else if (hasBottom)
					{
						if (hasLeft)
							spriteTr.Rotate(Vector3.forward, 180f);
						else
							spriteTr.Rotate(Vector3.forward, 270f);
					}
				}
			}
		}
	}
}
