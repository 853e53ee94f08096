/*
 * Drives the stage's orthographic camera. It fits the camera size and offset to the playable UI
 * area, plays a two-second zoom-in when the stage entrance begins, eases the camera between cells,
 * and shakes it when a bomb bursts. Every placement is worldPos minus offset, so moves and shakes
 * follow the latest layout. Layout changes go out through one reused Changed message. Its fields
 * persist between dispatches, so listeners keep the last scales even when a dispatch sets only the
 * margin and offset.
 */
using DG.Tweening;
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;
using System.Diagnostics;


namespace MT
{
	public class StageCameraController : ResettableEntity
	{
		public Camera Camera => camera;

		public Vector2 CellPos => Coordinates.WorldToCellPos(worldPos);

		/// <summary>
		/// These are the same scales the entrance zoom starts from, so an early dispatch matches
		/// that animation's first frame.
		/// </summary>
		protected override bool OnSetup()
		{
			changedMsg.CanvasScale = 1.0f;
			changedMsg.AreaScale = 0.86956525f;
			return true;
		}

		protected override void OnCleanup()
		{
		}

		[SceneObject("2DRoot/Camera")]
		Camera camera;

		[SceneObject("2DRoot/Camera")]
		Transform cameraTr;

		[SceneObject("UIRoot")]
		RectTransform uiRootTr;

		[SceneObject("UIRoot/StageCanvas/PlayableArea")]
		RectTransform playableAreaTr;

		[Injection]
		StageData stageData;

		/// <summary>
		/// Recomputes the layout, then over two seconds shrinks orthographicSize from 1.15 times
		/// cameraSize to cameraSize while canvas scale grows to END_CANVAS_SIZE. isUpdating is true
		/// during the loop so that UIRoot.Changed does not dispatch the final scales partway
		/// through. The loop reads cameraSize on every tick, so a layout change during the zoom is
		/// picked up.
		/// </summary>
		[Handler]
		IEnumerator Handler(StageEnterDirect.StageEnterBegin msg)
		{
			yield return WaitFor.Update();

			UpdateCameraSizeAndOffset();
			isUpdating = true;

			var tracker = TimeTracker.Create(2.0f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.Linear(tracker.IntervalRate01);
				camera.orthographicSize = Mathf.Lerp(cameraSize * START_STAGE_SIZE, cameraSize, t);

				changedMsg.Margin = margin;
				changedMsg.Offset = offsetCorrection;
				changedMsg.CanvasScale = Mathf.Lerp(1.0f, END_CANVAS_SIZE, t);
				changedMsg.AreaScale = Mathf.Lerp(0.86956525f, 1.0f, t);
				changedMsg.Dispatch();

				yield return WaitFor.Update();
			}

			isUpdating = false;
			
			// 효과 끝나고 정리
			camera.orthographicSize = cameraSize;

			changedMsg.Margin = margin;
			changedMsg.Offset = offsetCorrection;
			changedMsg.CanvasScale = END_CANVAS_SIZE;
			changedMsg.AreaScale = 1.0f;
			changedMsg.Dispatch();
		}

		
		static readonly Vector3[][] TREMBLE =
		{
			new []
			{
				new Vector3(0, 0),
				new Vector3(0.15f, 0),
				new Vector3(-0.15f, 0.15f),
				new Vector3(0.15f, -0.15f),
				new Vector3(-0.15f, -0),
				new Vector3(0.15f, 0.15f),
				new Vector3(-0.15f, -0.15f),
				new Vector3(0, 0),
			},
			new []
			{
				new Vector3(0, 0),
				new Vector3(0.15f, -0.15f),
				new Vector3(-0.15f, 0),
				new Vector3(0.15f, 0.15f),
				new Vector3(-0.15f, -0.15f),
				new Vector3(0.15f, 0),
				new Vector3(-0.15f, 0.15f),
				new Vector3(0, 0),
			},
			new []
			{
				new Vector3(0, 0),
				new Vector3(0.15f, 0.15f),
				new Vector3(-0.15f, -0.15f),
				new Vector3(0.15f, 0),
				new Vector3(-0.15f, 0.15f),
				new Vector3(0.15f, -0.15f),
				new Vector3(-0.15f, -0),
				new Vector3(0, 0),
			},
		};

		[Handler]
		void Handler(Bomb.Bursted msg)
		{
			// Cleaning up the running shake first keeps only one shake going; a new burst restarts
			// it with the new bomb's strength.
			Smart.Cleanup(ref shakeChore);
			shakeChore = Chore.Execute<Bomb>(ShakeChore, msg.Bomb);
		}

		[Handler]
		void Handler(UIRoot.Changed msg)
		{
			UpdateCameraSizeAndOffset();

			// StageEnterBegin 애니메이션 처리 전이면 업데이트 안함
			if (isUpdating == false)
			{
				changedMsg.Margin = margin;
				changedMsg.Offset = offsetCorrection;
				changedMsg.CanvasScale = END_CANVAS_SIZE;
				changedMsg.AreaScale = 1.0f;
				changedMsg.Dispatch();
			}
		}

		/// <summary>
		/// 현재 보는 위치를 강제 이동
		/// </summary>
		public void Set(Vector2 cell)
		{
			// This does not cancel moveChore, so a move that is still running overwrites worldPos
			// on its next tick.
			worldPos = Coordinates.CellToWorld(cell);
			cameraTr.SetLocalPositionXY(worldPos - offset);
		}

		/// <summary>
		/// 현재 보는 위치를 이동
		/// </summary>
		public void Move(PointI toCell, Vector2 toOffset, float interval)
		{
			Smart.Cleanup(ref moveChore);
			moveChore = Chore.Execute<PointI, Vector2, float>(MoveChore, toCell, toOffset, interval);
		}

		[Managed]
		Chore shakeChore;

		[Managed]
		Chore moveChore;

		/// <summary>
		/// Eases worldPos toward the target cell plus toOffset over interval seconds. Until the
		/// end, each tick dispatches a blended margin while the margin field still holds the old
		/// value. The new margin is stored only after the loop, and MoveCompleted is dispatched
		/// last.
		/// </summary>
		IEnumerator MoveChore(PointI toCell, Vector2 toOffset, float interval)
		{
			var from = worldPos;
			var to = Coordinates.CellToWorld(toCell.ToVector2() + toOffset);
			
			// 카메라의 마진값을 계산
			var newMargin = CalculateScreenMargin(new PointI(toCell.x, toCell.y));

			for (var tracker = TimeTracker.Create(interval, ClockType.UnityFrameTime); tracker.IsIntervalOver == false;)
			{
				var rate = tracker.IntervalRate01;
				worldPos = Vector3.LerpUnclamped(from, to, rate);
				cameraTr.SetLocalPositionXY(worldPos - offset);

				if (margin != newMargin)
				{
					changedMsg.Margin = Vector4.LerpUnclamped(margin, newMargin, rate);
					changedMsg.Offset = offsetCorrection;
					changedMsg.Dispatch();
				}

				yield return WaitFor.Update();
			}

			worldPos = to;
			cameraTr.SetLocalPositionXY(worldPos - offset);

			if (margin != newMargin)
			{
				margin = newMargin;
				changedMsg.Margin = margin;
				changedMsg.Offset = offsetCorrection;
				changedMsg.Dispatch();
			}

			yield return Exitable.Dispatch(new MoveCompleted());
		}

		/// <summary>
		/// Picks one of the three TREMBLE paths at random and offsets the camera along it for 0.3
		/// seconds, scaled per axis by bomb type. Bomb types not listed keep full strength.
		/// </summary>
		IEnumerator ShakeChore(Bomb bomb)
		{
			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
			var rndIdx = UnityEngine.Random.Range(0, TREMBLE.Length);
			var twinCount = TREMBLE[rndIdx].Length - 1;

			var tremMultiX = 1.0f;
			var tremMultiY = 1.0f;

			// 각 폭탄마다 가로 세로 진동 정도 다름
			switch (bomb)
			{
				case ButterflyBomb _:
					tremMultiX = 0.5f;
					tremMultiY = 0.5f;
					break;
				case VerticalBomb _:
					tremMultiX = 0.3f;
					break;
				case HorizontalBomb _:
					tremMultiY = 0.3f;
					break;
				case LargeRoundBomb _:
					tremMultiX = 1.5f;
					tremMultiY = 1.5f;
					break;
				// 진동이 없음
				case CubeBomb _:
				case HomingBomb _:
					tremMultiX = 0f;
					tremMultiY = 0f;
					break;
			}

			while (tracker.IsIntervalOver == false)
			{
				var rate = tracker.IntervalRate01;
				// With eight points, twinCount is 7. At rate 0.5 the index is ceil(3.5) = 4, so
				// the offset blends points 4 and 5 by the overall rate 0.5. The Min keeps index +
				// 1 inside the path when rate reaches 1.
				var index = Mathf.Min((int)Mathf.Ceil(twinCount * rate), twinCount - 1);
				var tremble = Vector3.LerpUnclamped(TREMBLE[rndIdx][index], TREMBLE[rndIdx][index + 1], rate);

				// 가로 세로 정도
				tremble.x = tremble.x * tremMultiX;
				tremble.y = tremble.y * tremMultiY;
				// Added on top of worldPos, so a shake during a move follows the moving camera.
				cameraTr.SetLocalPositionXY(worldPos - offset + tremble);

				yield return WaitFor.Update();
			}
		}

		public class Initialized : MessageBase
		{
		}

		public class Changed : MessageBase
		{
			public Vector4 Margin;
			public Vector2 Offset;

			public float CanvasScale;
			public float AreaScale;
		}

		public class MoveCompleted : MessageBase
		{
		}

		// 카메라 사이즈와 오프셋 계산
		void UpdateCameraSizeAndOffset()
		{
			// Fits this reference size into the PlayableArea bounds measured in UIRoot space. A
			// wider area is fitted by height, otherwise by width. Example: a 2000 by 1152 area
			// under a UIRoot 1440 tall gives scale 100, adjustAspect 1.25 and cameraSize 1152 /
			// 100 / 2 * 1.25 = 7.2.
			var aspect = new Vector2(14.08f, 11.52f);

			// UI가 차지하는 영역
			var areaRect = RectTransformUtility.CalculateRelativeRectTransformBounds(uiRootTr, playableAreaTr);

			var areaAspect = aspect.x / aspect.y;
			var uiAspect = areaRect.size.x / areaRect.size.y;

			var scale = uiAspect > areaAspect ? areaRect.size.y / aspect.y : areaRect.size.x / aspect.x;
			var adjustAspect = uiRootTr.rect.size.y / areaRect.size.y;

			cameraSize = areaRect.size.y / scale / 2 * adjustAspect;
			camera.orthographicSize = cameraSize;

			if (uiAspect > areaAspect)
			{
				// In that example the surplus width is 20 - 14.08 = 5.92, and half of it, -2.96,
				// is capped at -14.08 * 0.08 = -1.1264. When the area is not wider,
				// offsetCorrection keeps its previous value.
				var areaOffsetX = (areaRect.size.x / scale) - aspect.x;
				offsetCorrection = new Vector2(Mathf.Max(areaOffsetX * -0.5f, -aspect.x * 0.08f), 0);
			}

			offset = new Vector3(areaRect.center.x / scale + offsetCorrection.x, areaRect.center.y / scale);
			cameraTr.SetLocalPositionXY(worldPos - offset);
			
			// Uses the Origin of the last scene, so Scenes must be non-empty whenever the layout
			// is computed.
			margin = CalculateScreenMargin(stageData.Scenes[stageData.Scenes.Count - 1].Origin);
			changedMsg.Margin = margin;
			changedMsg.Offset = offsetCorrection;
			changedMsg.Dispatch();
		}

		Vector4 CalculateScreenMargin(PointI cell)
		{
			return new Vector4(FRAME_MARGIN_SMALL, FRAME_MARGIN_SMALL, FRAME_MARGIN_SMALL, FRAME_MARGIN_SMALL);
		}

		readonly Changed changedMsg = new Changed();

		// 중심게임 타일들에 대한 마진값 보정 (카메라의 프로젝션 관련 값)
		const float FRAME_MARGIN_SMALL = 20;
		const float FRAME_MARGIN_BIG = 60;

		const float START_STAGE_SIZE = 1.15f;
		const float END_CANVAS_SIZE = 1.06f;
		
		Vector3 worldPos;
		Vector3 offset;
		Vector4 margin;
		Vector2 offsetCorrection;

		float cameraSize;

		bool isUpdating;
	}
}
