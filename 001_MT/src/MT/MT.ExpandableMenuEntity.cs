/*
 * A base menu button that groups several MenuSlotEntity children: the top-ranked displayable one
 * sits in MainSlot, and the button can expand to place the others into numbered Slots or contract
 * back. Setup finds the slot transforms and forces the contracted layout, and the group is visible
 * only while at least one entity is displayable. While shown, contracted and idle with two or more
 * displayable entities, Update accumulates time and, past TownOptions.GroupMenuSwapTime, runs
 * SwapChore to rotate the next entity into the main slot. Expand and Contract share IsExpanded,
 * swapTime, expandingChore and swapChore, and each cancels both running chores before starting its
 * own. RefreshSlotVisible re-sorts the entities and reassigns their parents whenever the layout
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Melvezo;
using MT.Model;

namespace MT
{
	public abstract class ExpandableMenuEntity : MenuEntity
	{
		public abstract Transform ExpandedImage { get; protected set; }
		public abstract Transform FoldedImage { get; protected set; }

		/// <summary>
		/// Order is significant: SortSlotEntities rearranges it by priority, displayability and
		/// swap rotation. The entities are owned here and cleaned up in OnCleanup.
		/// </summary>
		protected List<MenuSlotEntity> SlotEntities = new List<MenuSlotEntity>();

		/// <summary>
		/// X position of the folded button; the expanded position is ShowX minus the x of the last
		/// slot that holds a child.
		/// </summary>
		protected abstract float ShowX { get; }

		public bool IsExpanded { get; protected set; }
		protected RectTransform MainSlot;
		protected List<RectTransform> Slots = new List<RectTransform>();
		/// <summary>
		/// Scratch list of the first child of each filled slot, rebuilt at the start of every
		/// expand or contract animation.
		/// </summary>
		List<RectTransform> tempList = new List<RectTransform>();

		[Managed]
		Chore expandingChore;

		protected override bool OnSetup()
		{
			FindSlots();
			// Forced and instant, so the contracted layout is applied even though IsExpanded is
			// already false.
			Contract(true, true);

			CheckVisibleCondition = value =>
			{
				return value && 0 < GetDisplayableCount();
			};

			return base.OnSetup();
		}

		public override void Update()
		{
			base.Update();

			// Auto-swapping needs the Show state and at least two displayable entities to rotate
			// between.
			if (Fsm.CurrentState != State.Show || GetDisplayableCount() <= 1)
				return;

			// The swap timer does not advance while expanded or while any swap or expand animation
			// is running.
			if (this.IsExpanded || (swapChore != null && swapChore.IsExecuting) || (expandingChore != null && expandingChore.IsExecuting))
				return;

			// swapTime counts seconds of idle shown frames, and Expand, Contract, Contracted and
			// RefreshSlotVisible all reset it.
			swapTime += Time.deltaTime;
			if (TownOptions.GroupMenuSwapTime < swapTime)
			{
				swapTime = 0f;
				Smart.Cleanup(ref swapChore);
				swapChore = Chore.Execute(SwapChore);
			}
		}

		protected override void OnCleanup()
		{
			Contract(true, true);

			CheckVisibleCondition = null;
			MainSlot = null;
			// Slot entities are cleaned up before the list is cleared, so a later Setup starts
			// from an empty group.
			foreach (var e in SlotEntities)
				e.Cleanup();
			SlotEntities.Clear();
			Slots.Clear();
			tempList.Clear();

			base.OnCleanup();
		}

		[FSM]
		void Hiding(BeginState e)
		{
			// Entering Hiding contracts instantly but without force, so it does nothing when
			// already contracted.
			Contract(true);
		}

		[Handler("TownMenuCanvas/ExpandButton")]
		void Handler(InputAssistant.PointerDown msg)
		{
			// Every subclass listens on the same handler path, so the press is matched to this
			// menu by checking that the pressed object's grandparent is its RectTr.
			if (Fsm.CurrentState == State.Show && msg.GameObject.transform.parent.parent.RectTransform() == RectTr)
			{
				// Presses are ignored while a swap animation runs.
				if (swapChore != null && swapChore.IsExecuting)
					return;

				if (IsExpanded)
					Contract();
				else
					Expand();
			}
		}

		[Handler]
		void Handler(MenuEntity.Hidden msg)
		{
			// Hidden messages carry the hidden menu's type as a filter, and only this menu's own
			// type triggers the instant contract.
			if(MenuType == (msg.Filter as MenuType?))
			{
				Contract(true);
			}
		}

		[Handler]
		void Handler(MenuSlotEntity.RefreshVisibleCall msg)
		{
			// Only calls from this group's own entities matter. If RefreshVisible reports false
			// while the group stays visible, slots are reassigned directly and the group is forced
			// back to the contracted layout.
			if (SlotEntities.Contains(msg.Menu))
			{
				var refreshed = RefreshVisible(false);
				if (refreshed == false && IsVisible)
				{
					RefreshSlotVisible();
					Contract(true, true);
				}
			}
		}

		[Handler("TownCanvas/TownPanel")]
		void Handler_PointerDown(InputAssistant.PointerDown msg)
		{
			// Any press on the town panel contracts the group; it is a no-op when already
			// contracted.
			Contract();
		}

		public void AddSlotEntity(MenuSlotEntity e)
		{
			if (e == null)
				return;

			// A new entity starts hidden and enabled; RefreshSlotVisible later decides its
			// visibility and parent.
			e.Setup();
			SlotEntities.Add(e);
			e.SetVisible(false);
			e.SetEnable(true);
		}

		/// <summary>
		/// Null arguments are skipped, so one to five entities can be added per call.
		/// </summary>
		public void AddSlotEntities(MenuSlotEntity e1, MenuSlotEntity e2 = null, MenuSlotEntity e3 = null, MenuSlotEntity e4 = null, MenuSlotEntity e5 = null)
		{
			AddSlotEntity(e1);
			AddSlotEntity(e2);
			AddSlotEntity(e3);
			AddSlotEntity(e4);
			AddSlotEntity(e5);
		}

		protected void Expand(bool instant = false, bool force = false)
		{
			// Without force, repeated calls do nothing; Contract mirrors this.
			if (IsExpanded && force == false)
				return;

			IsExpanded = true;
			swapTime = 0f;
			// Both chores are cancelled so that only one animation moves RectTr at a time.
			if (expandingChore != null && expandingChore.IsExecuting)
			{
				expandingChore.Cancel();
				expandingChore = null;
			}
			if (swapChore != null && swapChore.IsExecuting)
			{
				swapChore.Cancel();
				swapChore = null;
			}

			if (instant)
			{
				// The instant path refreshes the slots first so the expanded x is measured from
				// filled slots.
				Expanded(true);
			}
			else
			{
				expandingChore = Chore.Execute(Expanding);
			}
		}

		protected void Contract(bool instant = false, bool force = false)
		{
			if (IsExpanded == false && force == false)
				return;

			IsExpanded = false;
			swapTime = 0f;
			if (expandingChore != null && expandingChore.IsExecuting)
			{
				expandingChore.Cancel();
				expandingChore = null;
			}
			if (swapChore != null && swapChore.IsExecuting)
			{
				swapChore.Cancel();
				swapChore = null;
			}

			if (instant)
			{
				Contracted();
			}
			else
			{
				expandingChore = Chore.Execute(Contracting);
			}
		}

		protected void Expanded(bool refresh = false)
		{
			if (refresh)
				RefreshSlotVisible();
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(GetExpendedX());
			this.ExpandedImage.SetActive(true);
			this.FoldedImage.SetActive(false);
		}

		protected void Contracted()
		{
			this.ExpandedImage.SetActive(false);
			this.FoldedImage.SetActive(true);
			// IsExpanded is already false here, so the refresh hides every entity except the one
			// in MainSlot.
			RefreshSlotVisible();
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);
			swapTime = 0f;
		}

		protected IEnumerator Expanding()
		{
			// Slots must be filled before measuring, because the loop below counts only slots that
			// already hold a child.
			RefreshSlotVisible();
			RefreshEnable();
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);

			tempList.Clear();
			var tween = new List<TweenAnimation.Data>();

			float finX = 0f;
			int count = 0;
			// finX ends as the x of the last filled slot and count as the number of filled slots.
			foreach (var slot in Slots)
			{
				var trs = slot.FindChilds<RectTransform>();
				if (0 < trs.Count)
				{
					count++;
					finX = slot.anchoredPosition.x;
					tempList.Add(trs[0]);
				}
			}

			// With 3 filled slots the group slides for 0.35 s while the icons pop in at delays 0,
			// 0.05 and 0.1 s, each over 0.15 s, so all finish by 0.25 s.
			float totalTweenTime = 0.2f + 0.05f * count;
			tween.Add(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.QuartOut,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX - finX),
				Duration = totalTweenTime
			});
			for (int i = 0; i < tempList.Count; ++i)
			{
				var tr = tempList[i];
				tr.SetLocalScaleXY(Vector3.zero);
				tween.Add(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					Tr = tr,
					EasingFunc = Easing.QuadIn,
					ScaleFrom = Vector3.zero,
					ScaleTo = Vector3.one,
					Delay = i * 0.05f,
					Duration = 0.15f
				});
			}
			yield return TweenAnimation.Play(tween);

			Expanded();
			// Visibility is re-checked once the expanded layout is in place.
			yield return Exitable.Action(() => { this.RefreshVisible(false); });
		}

		protected IEnumerator Contracting()
		{
			// Contracting starts from the expanded position and swaps to the folded image before
			// the tween.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(GetExpendedX());
			ExpandedImage.SetActive(false);
			FoldedImage.SetActive(true);
			RefreshEnable();

			tempList.Clear();
			var tween = new List<TweenAnimation.Data>();

			float finX = 0f;
			int count = 0;
			foreach (var slot in Slots)
			{
				var trs = slot.FindChilds<RectTransform>();
				if (0 < trs.Count)
				{
					count++;
					finX = slot.anchoredPosition.x;
					tempList.Add(trs[0]);
				}
			}

			// The slide shortens by only 0.025 s per slot, and icons shrink in reverse order: with
			// 3 slots the delays are 0.1, 0.05 and 0 s, so the last icon goes first.
			float totalTweenTime = 0.2f + 0.025f * count;
			tween.Add(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.QuadIn,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX - finX),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX),
				Duration = totalTweenTime
			});
			for (int i = 0; i < tempList.Count; ++i)
			{
				var tr = tempList[i];
				tr.SetLocalScaleXY(Vector3.one);
				tween.Add(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					Tr = tr,
					EasingFunc = Easing.QuadOut,
					ScaleFrom = Vector3.one,
					ScaleTo = Vector3.zero,
					Delay = (tempList.Count - 1 - i) * 0.05f,
					Duration = 0.15f
				});
			}
			yield return TweenAnimation.Play(tween);
			
			// Extra entities are hidden only after the tween, so their icons stay visible while
			// shrinking.
			Contracted();
			yield return Exitable.Action(() => { this.RefreshVisible(false); });
		}

		protected override void OnRefreshVisible()
		{
			RefreshSlotVisible();
		}

		protected override void OnRefreshEnable()
		{
			// The button is disabled while an expand or contract animation runs, and every slot
			// entity then copies the button's enabled state.
			if (expandingChore != null && expandingChore.IsExecuting)
			{
				Button.enabled = false;
			}

			foreach (var se in SlotEntities)
			{
				se.SetEnable(Button.enabled);
			}
		}

		int GetDisplayableCount()
		{
			int count = 0;
			foreach(var se in SlotEntities)
			{
				if (se.IsDisplayable())
					count++;
			}
			return count;
		}

		void FindSlots()
		{
			// Only Slots/1 to Slots/5 are looked up and missing ones are skipped, so an index in
			// Slots can differ from the child's name.
			MainSlot = RectTr.FindChildByPath<RectTransform>("MainSlot");
			for (int i = 1; i <= 5; ++i)
			{
				var slot = RectTr.FindChildByPath<RectTransform>($"Slots/{i}");
				if (slot)
				{
					Slots.Add(slot);
				}
			}
		}

		void RefreshSlotVisible()
		{
			// Reassigning slots resets the swap timer and cancels any running swap.
			swapTime = 0f;
			if (swapChore != null && swapChore.IsExecuting)
				swapChore.Cancel();
			SortSlotEntities();

			RefreshVisible(false);
			if (IsVisible)
			{
				// Cursor -1 means MainSlot is still free. With entities A, B, C all passing and
				// the group expanded over two slots, A goes to MainSlot, B to Slots[0] and C to
				// Slots[1]; when contracted, B and C are hidden.
				int cursor = -1;
				foreach (var se in SlotEntities)
				{
					if (se.CheckVisibleCondition(true))
					{
						if (cursor == -1)
						{
							se.SetVisible(true);
							se.SetParent(MainSlot);
						}
						else if(IsExpanded == false)
						{
							se.SetVisible(false);
						}
						else if (cursor < Slots.Count)
						{
							se.SetVisible(true);
							se.SetParent(Slots[cursor]);
						}
						cursor++;
					}
					else
					{
						se.SetVisible(false);
					}
				}
			}
			else
			{
				foreach (var se in SlotEntities)
				{
					se.SetVisible(false);
				}
			}
			RefreshExpandButtonVisible();
		}

		void RefreshExpandButtonVisible()
		{
			// The expand button is shown only when at least two entities pass their visibility
			// check.
			int count = 0;
			foreach (var se in SlotEntities)
			{
				if (se.CheckVisibleCondition(true))
				{
					if (1 <= count)
					{
						Button.transform.SetActive(true);
						return;
					}
					count++;
				}
			}
			Button.transform.SetActive(false);
		}

		void SortSlotEntities()
		{
			if (SlotEntities.Count == 0)
				return;

			// Sorted by descending priority, so the highest priority comes first.
			this.SlotEntities.Sort((MenuSlotEntity e1, MenuSlotEntity e2) =>
			{
				return -(e1.GetPriority().CompareTo(e2.GetPriority()));
			});

			int displayableCount = 0;
			// Walking backwards moves each non-displayable entity to the end, leaving the
			// displayable ones at the front in priority order.
			for (int i = SlotEntities.Count - 1; 0 <= i; --i)
			{
				var menu = SlotEntities[i];
				if(menu.IsDisplayable() == false)
				{
					SlotEntities.RemoveAt(i);
					SlotEntities.Add(menu);
				}
				else
				{
					displayableCount++;
				}
			}

			// swapIndex wraps to 0 once it reaches the displayable count.
			if(displayableCount <= this.swapIndex)
			{
				swapIndex = 0;
			}

			// The front entity is moved to the last displayable position swapIndex times:
			// displayable [A, B, C] with swapIndex 1 becomes [B, C, A].
			for (int i = 0; i < swapIndex; ++i)
			{
				var menu = SlotEntities[0];
				SlotEntities.RemoveAt(0);
				SlotEntities.Insert(displayableCount - 1, menu);
			}
		}

		/// <summary>
		/// Returns ShowX when no slot holds a child.
		/// </summary>
		float GetExpendedX()
		{
			float finX = 0f;
			foreach (var slot in Slots)
			{
				var trs = slot.FindChilds<RectTransform>();
				if (0 < trs.Count)
				{
					finX = slot.anchoredPosition.x;
				}
			}
			return ShowX - finX;
		}

		float swapTime;
		int swapIndex;
		[Managed]
		Chore swapChore;

		/// <summary>
		/// Slides the button 210 right over 0.2 s, detaches the current main entity, advances
		/// swapIndex and re-sorts so the next entity leads, puts it into MainSlot, then slides
		/// back.
		/// </summary>
		IEnumerator SwapChore()
		{
			ExpandedImage.SetActive(true);
			FoldedImage.SetActive(false);
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);
			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.Linear,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX + 210f),
				Duration = 0.2f
			});

			// Indexing [1] relies on Update starting a swap only with at least two displayable
			// entities.
			var main = SlotEntities[0];
			main.SetParent(null);

			var newMain = SlotEntities[1];
			swapIndex++;
			SortSlotEntities();

			ExpandedImage.SetActive(false);
			FoldedImage.SetActive(true);
			newMain.SetVisible(false);
			newMain.SetParent(MainSlot);
			newMain.SetVisible(true);			
			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				RectTr = RectTr,
				EasingFunc = Easing.Linear,
				AnchoredPositionFrom = RectTr.anchoredPosition.OverrideX(ShowX + 210f),
				AnchoredPositionTo = RectTr.anchoredPosition.OverrideX(ShowX),
				Duration = 0.2f
			});
		}
	}
}
