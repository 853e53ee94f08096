/*
 * Drives a side panel showing tailoring-class progress. Setup hides the panel, sets the level and
 * reward buttons, and starts a once-per-second countdown. ShowTween and HideTween slide the panel
 * in and out. AddCount animates the fill and marker up by one level, then commits it through
 * SetLevel. DisplayRewarded bursts open a reward box and lays out pooled icons and a title, and
 * Clear releases these along with the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;
using MT;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class TailoringClassProgress : MonoBehaviour
	{
		[SerializeField]
		public RectTransform RectTr;

		[SerializeField]
		public RectTransform Step1;

		[SerializeField]
		public RectTransform Step2;

		[SerializeField]
		public RectTransform Step3;

		[SerializeField]
		public Image Fill;

		[SerializeField]
		public RectTransform Marker;

		[SerializeField]
		public Image MarkerEnd;

		[SerializeField]
		public Image Chalk;

		[SerializeField]
		public Text Time;

		[SerializeField]
		public Button Reward1;

		[SerializeField]
		public Button Reward2;

		[SerializeField]
		public Button Reward3;

		private const float BASE_POS_X = -24f;

		private const float BASE_POS_Y = 0f;

		private const float MARKER_TOP = 166f;

		private const float MARKER_BOTTOM = -146f;

		private const float TWEENING_TIME = 0.5f;

		/// <summary>
		/// Torso stage 0 to 3, derived from level in SetLevel.
		/// </summary>
		private int step;

		private int level;

		/// <summary>
		/// Stage number given to Setup; ShowTooltip offsets it to the stage at which a reward is
		/// reached.
		/// </summary>
		private int currentStage;

		/// <summary>
		/// Fill fraction, normally level / 12; SetActive re-applies it when the panel is shown.
		/// </summary>
		private float progress;

		/// <summary>
		/// Set by HideTween and cleared by ShowTween; while set, ShowTooltip does nothing.
		/// </summary>
		private bool isHiding;

		private Chore timerChore;

		private GameObject rewardTitle;

		private FXPlayer starLight;

		private Transform happyEasterTag;

		/// <summary>
		/// Icons spawned by DisplayRewarded; they stay alive until Clear releases them.
		/// </summary>
		private List<GameObject> rewardPrefabs = new List<GameObject>();

		public void Setup(int lev, int firstStage)
		{
			SetActive(false);
			happyEasterTag = RectTr.transform.FindChildByPath<Transform>("HappyEasterTag");
			TailorClassEventModule module = GetModule();
			// The tag shows only when the module exists and its event id is one of the two listed.
			happyEasterTag.SetActive(module != null && (module.TailorClassEventId == "tailorClassEvent021" || module.TailorClassEventId == "tailorClassEvent023"));
			SetLevel(lev);
			UpdateTooltipButtons();
			// Must be set before any tooltip is shown, because ShowTooltip's stage arithmetic
			// reads it.
			currentStage = firstStage;
			timerChore = Chore.Execute(TimerChore);
		}

		public void Clear()
		{
			Smart.Cleanup(ref timerChore);
			Smart.Cleanup(ref rewardPrefabs);
			Smart.Cleanup(ref rewardTitle);
			if (starLight != null)
			{
				starLight.Despawn(0f);
				starLight = null;
			}
		}

		public void SetLevel(int lev)
		{
			level = lev;
			// Thresholds 2, 6 and 12 match the reward levels used in AddCount and DisplayRewarded;
			// for example, level 5 gives step 1 and level 12 or higher gives step 3.
			if (level < 2)
			{
				step = 0;
			}
			else if (level < 6)
			{
				step = 1;
			}
			else if (level < 12)
			{
				step = 2;
			}
			else
			{
				step = 3;
			}
			UpdateAll();
		}

		public void ShowTween()
		{
			// Starts off-screen at x = 326 and slides to the base X over 0.5 seconds. The timer is
			// not restarted here; only Setup starts it.
			RectTr.anchoredPosition = new Vector2(326f, 0f);
			SetActive(true);
			isHiding = false;
			Chore.Execute(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.CubicOut,
				RectTr = RectTr,
				AnchoredPositionFrom = new Vector2(326f, 0f),
				AnchoredPositionTo = new Vector2(GetBasePosToX(), 0f),
				Duration = 0.5f
			});
		}

		public void HideTween()
		{
			isHiding = true;
			Chore.Execute(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.CubicIn,
				RectTr = RectTr,
				AnchoredPositionFrom = new Vector2(GetBasePosToX(), 0f),
				AnchoredPositionTo = new Vector2(326f, 0f),
				Duration = 0.5f
			});
			// Stops the countdown, so Time keeps its last text until Setup runs again.
			Smart.Cleanup(ref timerChore);
		}

		public void ShowTooltip(int index)
		{
			if (isHiding)
			{
				return;
			}
			Button rewardButton = GetRewardButton(index);
			if (rewardButton == null)
			{
				return;
			}
			// The reward row is looked up by the 1-based button index.
			EventRewardDB.Item item = EventRewardDB.Get(string.Empty, "tailorClassEvent", index);
			RewardBubble.Show(new RewardBubble.Option
			{
				RewardItems = item.ServerItems,
				Style = RewardBubble.Style.Upper,
				TipDir = RewardBubble.TipDir.Left,
				Position = rewardButton.transform.position + new Vector3(0.015f, 0.015f),
				Scale = 1f,
				Text = string.Format(I18N.GetText("desc_clothMeasurementLevel_1"), currentStage - level - 1 + ((index != 1) ? ((index != 2) ? 12 : 6) : 2))
			});
		}

		/// <summary>
		/// Takes one second. The progress sound is restarted whenever it stops, and progress eases
		/// with QuadOut from level/12 to (level+1)/12.
		/// </summary>
		public IEnumerator AddCount()
		{
			TimeTracker tracker = TimeTracker.Create(1f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				if (!SoundModule.IsPlaying("QuestProgress"))
				{
					SoundModule.PlaySound("QuestProgress");
				}
				float time = Easing.QuadOut(tracker.IntervalRate01);
				progress = ((float)level + time) / 12f;
				Fill.fillAmount = progress;
				// Marker Y spans -146 to 166. Progress 0.5 (level 6) gives -146 + 0.5 * 312 = 10.
				// Mathf.Lerp clamps progress, so levels above 12 keep the marker at the top.
				Marker.anchoredPosition = new Vector2(0f, Mathf.Lerp(MARKER_BOTTOM, MARKER_TOP, progress));
				yield return WaitFor.Update();
			}
			SoundModule.PlaySound("QuestProgressEnd");
			// Every torso animator is stopped before SetLevel swaps which torso is active.
			EnableTorsoAnimation(flag: false);
			// SetLevel snaps fill and marker to the exact new value and updates the torso. The
			// reward buttons are not touched here.
			SetLevel(level + 1);
			// On reaching a reward threshold, the new torso animates and the caller waits 2 extra
			// seconds.
			if (level == 2 || level == 6 || level == 12)
			{
				EnableTorsoAnimation(flag: true);
				yield return WaitFor.GameSeconds(2f);
			}
			yield return WaitFor.GameSeconds(0.5f);
		}

		/// <summary>
		/// Enables or disables all three torso animators together, whether or not their objects are
		/// active.
		/// </summary>
		public void EnableTorsoAnimation(bool flag)
		{
			Step1.GetComponent<Animator>().enabled = flag;
			Step2.GetComponent<Animator>().enabled = flag;
			Step3.GetComponent<Animator>().enabled = flag;
		}

		public IEnumerator DisplayRewarded(EventRewardDB.Item rewards, int rewardLevel, Text tapMessageText)
		{
			// Costume rewards get their own dialog first, and the box animation waits for it to
			// finish.
			if (rewards.CostumeItems != null && 0 < rewards.CostumeItems.Count)
			{
				yield return LimitedCostumeModule.CostumeRewardDialogChore(rewards.CostumeItems);
			}
			// Level 2 opens Reward1 and level 6 opens Reward2; any other level opens Reward3.
			Button rewardBox = ((rewardLevel == 2) ? Reward1 : ((rewardLevel == 6) ? Reward2 : Reward3));
			rewardBox.SetActive(false);
			FXPlayer fXPlayer = FXPlayer.PlayOneShot("FX/Prefab/Fx_cut_gift_explosion_01", RTPosToEffPos(rewardBox.transform.position), 1f, 0f, 260f, "UIRoot/DialogCanvas");
			if (fXPlayer != null)
			{
				// When the effect spawns, its position is then set directly to the box's UI
				// position.
				fXPlayer.Fx.transform.position = rewardBox.transform.position;
			}
			SoundModule.PlaySound("Boost2");
			yield return WaitFor.GameSeconds(0.1f);
			Vector3 centerPos = Vector3.zero;
			// Kept in starLight so that Clear can despawn it later.
			starLight = FXPlayer.Spawn("FX/Prefab/Fx_result_star_light", RTPosToEffPos(centerPos), 0f, 70f, "UIRoot/DialogCanvas");
			starLight.Fx.SetActive(true);
			Vector3 startPos = rewardBox.transform.position;
			Vector3 startScale = new Vector3(0.5f, 0.5f);
			float startAlpha = 0.7f;
			List<TweenAnimation.Data> tweenList = new List<TweenAnimation.Data>();
			// First pass: icons fly from the box into a centred row 0.18 apart, each starting 0.13
			// s after the one before. With three items, x ends at -0.18, 0 and 0.18.
			for (int i = 0; i < rewards.ServerItems.Count; i++)
			{
				ServerItem serverItem = rewards.ServerItems[i];
				int count = rewards.ServerItems.Count;
				GameObject rewardPrefab = GetRewardPrefab(serverItem.Type, serverItem.Count);
				rewardPrefabs.Add(rewardPrefab);
				rewardPrefab.transform.position = startPos;
				rewardPrefab.transform.SetLocalScaleXY(startScale);
				rewardPrefab.GetComponent<CanvasGroup>().alpha = 0f;
				tweenList.Add(new TweenAnimation.Data
				{
					AnimType = (TweenAnimation.AnimationType.GlobalPosition | TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha),
					EasingFunc = Easing.CubicOut,
					EasingFuncX = Easing.CubicOut,
					EasingFuncY = Easing.SineIn,
					Tr = rewardPrefab.transform,
					CanvasGroup = rewardPrefab.GetComponent<CanvasGroup>(),
					GlobalPositionFrom = startPos,
					GlobalPositionTo = new Vector3((float)(1 - count) * 0.09f + 0.18f * (float)i + centerPos.x, centerPos.y),
					ScaleFrom = startScale,
					ScaleTo = Vector3.one,
					AlphaFrom = startAlpha,
					AlphaTo = 1f,
					Duration = 0.7f,
					Delay = (float)i * 0.13f,
					FuncOnEnd = delegate
					{
						SoundModule.PlaySound("ElementFall");
					}
				});
			}
			// Waits until all fly-in tweens end, then reuses the list for the second pass.
			yield return Chore.Execute(TweenAnimation.Play, tweenList);
			yield return WaitFor.GameSeconds(0.3f);
			tweenList.Clear();
			// Second pass: widens the row to a spacing of 0.4 (three items land at -0.4, 0, 0.4)
			// while each icon's count label fades in.
			for (int j = 0; j < rewardPrefabs.Count; j++)
			{
				GameObject rewardPrefab2 = rewardPrefabs[j];
				CanvasGroup textAlpha = rewardPrefab2.transform.FindChildByPath<CanvasGroup>("Text");
				textAlpha.alpha = 0f;
				tweenList.Add(new TweenAnimation.Data
				{
					AnimType = (TweenAnimation.AnimationType.GlobalPosition | TweenAnimation.AnimationType.Alpha),
					EasingFunc = Easing.Linear,
					EasingFuncX = Easing.CubicOut,
					EasingFuncY = Easing.Linear,
					Tr = rewardPrefab2.transform,
					CanvasGroup = textAlpha,
					GlobalPositionFrom = rewardPrefab2.transform.position,
					GlobalPositionTo = new Vector3((float)(1 - rewardPrefabs.Count) * 0.2f + 0.4f * (float)j + centerPos.x, centerPos.y),
					AlphaFrom = 0f,
					AlphaTo = 1f,
					Duration = 0.5f
				});
			}
			// The tap message is optional; a destroyed or null Text is skipped.
			if ((bool)tapMessageText)
			{
				tapMessageText.color = tapMessageText.color.OverrideAlpha(0f);
				tapMessageText.SetActive(true);
				tweenList.Add(new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					Text = tapMessageText,
					AlphaFrom = 0f,
					AlphaTo = 1f,
					Duration = 0.5f
				});
			}
			// The title drops from 0.7 to 0.45 above centre while fading in, together with the
			// labels.
			rewardTitle = PrefabPool.Spawn("UI/TailorClassRewardTitle", "UIRoot/DialogCanvas");
			CanvasGroup titleCanvas = rewardTitle.GetComponent<CanvasGroup>();
			titleCanvas.alpha = 0f;
			rewardTitle.transform.position = centerPos + Vector3.up * 0.7f;
			rewardTitle.SetActive(value: true);
			tweenList.Add(new TweenAnimation.Data
			{
				AnimType = (TweenAnimation.AnimationType.GlobalPosition | TweenAnimation.AnimationType.Alpha),
				EasingFunc = Easing.Linear,
				EasingFuncX = Easing.Linear,
				EasingFuncY = Easing.CubicOut,
				Tr = rewardTitle.transform,
				CanvasGroup = titleCanvas,
				GlobalPositionFrom = centerPos + Vector3.up * 0.7f,
				GlobalPositionTo = centerPos + Vector3.up * 0.45f,
				AlphaFrom = 0f,
				AlphaTo = 1f,
				Duration = 0.5f
			});
			SoundModule.PlaySound("CherryCount");
			yield return Chore.Execute(TweenAnimation.Play, tweenList);
		}

		/// <summary>
		/// Projects the UI camera's world origin and unit-right point through the viewport into the
		/// 2D camera's world. The distance between them is the size of one UI unit in effect space,
		/// and rtPos is scaled by it. If one UI unit covers 2.5 units, (0.2, 0.1) becomes (0.5,
		/// 0.25).
		/// </summary>
		private Vector3 RTPosToEffPos(Vector3 rtPos)
		{
			Camera component = GameObject.Find("UIRoot/Camera").GetComponent<Camera>();
			Camera component2 = GameObject.Find("2DRoot/Camera").GetComponent<Camera>();
			Vector3 viewportPoint = component.WorldToViewportPoint(Vector3.zero);
			Vector3 vector = component2.ViewportToWorldPoint(viewportPoint);
			viewportPoint = component.WorldToViewportPoint(Vector3.right);
			Vector3 vector2 = component2.ViewportToWorldPoint(viewportPoint);
			return rtPos * Vector3.Distance(vector, vector2);
		}

		private GameObject GetRewardPrefab(ServerItemType itemType, int count)
		{
			GameObject gameObject = PrefabPool.Spawn("UI/TailorClassRewardIcon", "UIRoot/DialogCanvas");
			// Shows only the child icon matching itemType; a type outside these eight shows none.
			gameObject.transform.FindChildByPath<Image>("InfinityHeart").SetActive(itemType == ServerItemType.InfiniteHeart);
			gameObject.transform.FindChildByPath<Image>("EventTicket").SetActive(itemType == ServerItemType.EventTicket);
			gameObject.transform.FindChildByPath<Image>("RNB").SetActive(itemType == ServerItemType.BoosterRocketAndButterfly);
			gameObject.transform.FindChildByPath<Image>("Bomb").SetActive(itemType == ServerItemType.BoosterBomb);
			gameObject.transform.FindChildByPath<Image>("Eraser").SetActive(itemType == ServerItemType.Eraser);
			gameObject.transform.FindChildByPath<Image>("InfiniteRNB").SetActive(itemType == ServerItemType.InfiniteBoosterRocketAndButterfly);
			gameObject.transform.FindChildByPath<Image>("InfiniteBomb").SetActive(itemType == ServerItemType.InfiniteBoosterBomb);
			gameObject.transform.FindChildByPath<Image>("InfiniteCube").SetActive(itemType == ServerItemType.InfiniteBoosterCube);
			Text text = gameObject.transform.FindChildByPath<Text>("Text");
			// For time-limited types, count is read as minutes, so 60 is shown as a one-hour span;
			// other types show "x" plus the count.
			text.SetText(ServerItemTypeUtil.IsTimeLimited(itemType) ? I18N.GetLocalizedTimeSpanShort(TimeSpan.FromMinutes(count)) : ("x" + count));
			CanvasGroup component = gameObject.transform.FindChildByPath<CanvasGroup>("Text");
			component.alpha = 0f;
			return gameObject;
		}

		private void UpdateAll()
		{
			UpdateTorso();
			UpdateMarker();
		}

		private void UpdateTorso()
		{
			Step1.SetActive(step == 1);
			Step2.SetActive(step == 2);
			Step3.SetActive(step == 3);
		}

		private void UpdateMarker()
		{
			// Level 12 fills the bar completely; for example, level 3 gives 0.25.
			progress = (float)level / 12f;
			Fill.fillAmount = progress;
			Marker.anchoredPosition = new Vector2(0f, Mathf.Lerp(MARKER_BOTTOM, MARKER_TOP, progress));
		}

		private void UpdateTooltipButtons()
		{
			// Each button stays visible only until its torso step is reached; for example, step 2
			// hides Reward1 and Reward2.
			Reward1.SetActive(step < 1);
			Reward2.SetActive(step < 2);
			Reward3.SetActive(step < 3);
		}

		private Button GetRewardButton(int index)
		{
			// Indexes 1 to 3 map to the three buttons; any other index returns null, which
			// ShowTooltip treats as no tooltip.
			return index switch
			{
				1 => Reward1, 
				2 => Reward2, 
				3 => Reward3, 
				_ => null, 
			};
		}

		private void SetActive(bool active)
		{
			base.transform.SetActive(active);
			if (active)
			{
				Fill.fillAmount = progress;
			}
		}

		private IEnumerator TimerChore()
		{
			TailorClassEventModule module = GetModule();
			// The module is fetched once. The loop ends when it is missing or its remaining-time
			// text is empty, and the last text stays on screen.
			while (true)
			{
				if (module == null)
				{
					yield break;
				}
				string handle = module.GetCurrentEventRemainTime();
				if (handle.IsNullOrEmpty())
				{
					yield break;
				}
				Time.SetText(handle);
				yield return WaitFor.GameSeconds(1f);
			}
		}

		private float GetBasePosToX()
		{
			// The base X of -24 shifts 40 further left when the SafeAreaHelper check returns true.
			// Both tweens use this value, so the panel slides back out from the same spot it slid
			// in to.
			return -24f - (float)(SafeAreaHelper.IsIphoneX() ? 40 : 0);
		}

		private TailorClassEventModule GetModule()
		{
			return GameSystem.FindModule<TailorClassEventModule>();
		}
	}
}
