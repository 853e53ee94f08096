/*
 * A town menu button that opens the world map once story progress unlocks it. OnSetup wraps the
 * visibility check so the button can only show when IsWorldMapUnlocked is true. A click plays a
 * sound, reports the selection and starts WorldMapModule.Show. Show and Hide snap the anchored Y
 * to 20 or -140, and the animations slide between those two values.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MT.Common;
using MT.Model;

namespace MT
{
	public class WorldMapMenu : MenuEntity
	{
		[SceneObject("UIRoot/TownMenuCanvas/WorldMap")]
		public override RectTransform RectTr { get; protected set; }
		[SceneObject("UIRoot/TownMenuCanvas/WorldMap")]
		public override Button Button { get; protected set; }
		public override MenuType MenuType => MenuType.WorldMap;
		//----------------------------------------------------------------

		[Injection]
		WorldMapModule worldMapModule;
		
		const int WORLD_MAP_UNLOCK_CHAPTER = 2;
		const int WORLD_MAP_UNLOCK_EPISODE = 1;

		protected override bool OnSetup()
		{
			// A request to show is replaced by the unlock result, and a request to hide always
			// stays hidden.
			CheckVisibleCondition = (v) => v ? IsWorldMapUnlocked() : false;
			return base.OnSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();
		}

		//----------------------------------------------------------------
		[Handler("TownMenuCanvas/WorldMap", ChoreScheme.Single)]
		IEnumerator Handler(InputAssistant.Clicked msg)
		{
			if (!IsVisible) yield break;

			SoundModule.PlaySound("ButtonClick");
			SelectedMsg.Dispatch();

			// The world map is started as its own chore, so this handler ends without waiting for
			// it.
			Chore.Execute(worldMapModule.Show());
		}

		//----------------------------------------------------------------
		public static bool IsWorldMapUnlocked()
		{
			// The examples trace each case: area 3 unlocks; area 2 on day 2 unlocks; area 2 on day
			// 1 unlocks only after at least one day quest is completed; area 1 stays locked.
			if (WORLD_MAP_UNLOCK_CHAPTER < StoryStorage.CurrentAreaNumber) //지금이 2챕터 보다 높다면
			{
				return true;
			}
			else
			{
				if (StoryStorage.CurrentAreaNumber == WORLD_MAP_UNLOCK_CHAPTER) //정확히 2챕터면
				{
					if (WORLD_MAP_UNLOCK_EPISODE < StoryStorage.CurrentDayNumber) //지금 에피소드가 1에피소드 보다 높다면
					{
						return true;
					}
					else if (StoryStorage.CurrentDayNumber == WORLD_MAP_UNLOCK_EPISODE) //에피소드가 정확히 1에피소드면
					{
						return 0 < StoryStorage.CompletedDayQuests.Count; //일일 튜토리얼을 완료했나
					}
				}
			}
			return false;
		}
		//----------------------------------------------------------------
		protected override void Show()
		{
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
		}
		
		protected override void Hide()
		{
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);
		}

		protected override IEnumerator ShowAnimation()
		{
			var from = RectTr.anchoredPosition.OverrideY(-140f);
			var to = RectTr.anchoredPosition.OverrideY(20f);

			var interval = 0.3f;

			var tracker = TimeTracker.Create(interval, ClockType.UnityFrameTime);

			while (!tracker.IsIntervalOver)
			{
				// BackOut overshoots, which is why the interpolation is unclamped.
				var progress = Easing.BackOut(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, progress);
				yield return WaitFor.Update();
			}

			// Snaps to the target after the loop so the final position is exact.
			RectTr.anchoredPosition = to;
		}

		protected override IEnumerator HideAnimation()
		{
			var from = RectTr.anchoredPosition.OverrideY(20f);
			var to = RectTr.anchoredPosition.OverrideY(-140f);

			var interval = 0.15f;

			var tracker = TimeTracker.Create(interval, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				// Hiding is a linear 0.15-second slide.
				var progress = Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, progress);
				yield return WaitFor.Update();
			}

			// Snaps to the hidden position after the last frame.
			RectTr.anchoredPosition = to;
		}
	}
}
