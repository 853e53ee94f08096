/*
 * Extends the UIWidgets custom list view for town story rows with coroutine-driven effects for
 * adding, removing, checking and shaking rows. Init runs only once and pins the container's pivot
 * to the top center. AddItemWithAnimation adds every row first, builds the slide and fade tweens
 * with a real-time pause after each row, and then plays all the tweens together while it refreshes
 * the layout each frame. RemoveItemWithAnimation fades a row, shrinks it when other rows remain,
 * and restores its scale and alpha. It calls Remove only at the very end, so the row is removed
 * only if the coroutine is run to completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using Melvezo;

namespace MT
{
	public class ListViewTownStoryV2 : ListViewCustom<ListViewTownStoryComponentV2, ListViewTownStoryDescriptionV2>
	{
		private const float REMOVE_ALPHA_ANIMATION_DURATION = 0.5f;
		private const float REMOVE_SCALE_ANIMATION_DURATION = 0.3f;
	
		private const float ADD_SCALE_ANIMATION_DURATION = 0.3f;
		private const float ADD_POSITION_ANIMATION_DURATION = 0.6f;
		private const float ADD_POSITION_ANIMATION_DELAY = 0.15f;

		private const float CHECK_ANIMATION_DURATION = 0.55f;

		/// <summary>
		/// Guards against repeated Init calls, so base.Init and the pivot change run once per
		/// instance.
		/// </summary>
		private bool isInited;

		public override void Init()
		{
			if (isInited) return;
			isInited = true;
			base.Init();

			// A pivot y of 1 keeps the container's top edge fixed when its height changes.
			Container.RectTransform().pivot = new Vector2(0.5f, 1);
		}

		public virtual IEnumerator AddItemWithAnimation(List<ListViewTownStoryDescriptionV2> dataList)
		{
			List<ListViewTownStoryComponentV2> newComponents = new List<ListViewTownStoryComponentV2>();
			foreach (ListViewTownStoryDescriptionV2 data in dataList)
			{
				ListViewTownStoryComponentV2 newComponent = Add(data);
				newComponents.Add(newComponent);
			}
			
			List<TweenAnimation.Data> animDataList = new List<TweenAnimation.Data>();
			foreach (ListViewTownStoryComponentV2 component in newComponents)
			{
				TweenAnimation.Data animData = new TweenAnimation.Data();
				animData.AnimType = TweenAnimation.AnimationType.Position;
				animData.EasingFunc = Easing.QuarticOut;
				animData.RectTr = component.RectTransform();
				animData.PositionFrom = new Vector2(200, 22);
				animData.PositionTo = Vector2.zero;
				animData.Duration = ADD_POSITION_ANIMATION_DURATION;
				animDataList.Add(animData);
	
				// All tweens start only after this loop ends, so new rows must be invisible from
				// the start. With three rows, every row stays hidden for 3 × 0.15 = 0.45 real
				// seconds before any tween plays.
				component.CanvasGroup.alpha = 0;

				TweenAnimation.Data alphaData = new TweenAnimation.Data();
				alphaData.AnimType = TweenAnimation.AnimationType.Alpha;
				alphaData.EasingFunc = Easing.QuarticOut;
				alphaData.CanvasGroup = component.CanvasGroup;
				alphaData.AlphaFrom = 0;
				alphaData.AlphaTo = 1;
				alphaData.Duration = ADD_POSITION_ANIMATION_DURATION;
				animDataList.Add(alphaData);
				
				yield return WaitFor.RealSeconds(ADD_POSITION_ANIMATION_DELAY);
			}

			// The tween enumerator is stepped by hand so that UpdateLayout can run between its
			// steps, once per frame.
			IEnumerator co = TweenAnimation.Play(animDataList);
			while (co.MoveNext())
			{
				UpdateLayout();
				yield return null;
			}
		}

		public virtual IEnumerator RemoveItemWithAnimation(int index)
		{
			ListViewTownStoryComponentV2 target = GetItemComponent(index);
			RectTransform targetTr = target.RectTransform();
			CanvasGroup targetCanvasGroup = target.GetComponent<CanvasGroup>();
			
			// 알파 애니메이션
			TweenAnimation.Data animData = new TweenAnimation.Data();
			animData.AnimType = TweenAnimation.AnimationType.Alpha;
			animData.EasingFunc = Easing.CubicOut;
			animData.CanvasGroup = targetCanvasGroup;
			animData.AlphaFrom = 1;
			animData.AlphaTo = 0;
			animData.Duration = REMOVE_ALPHA_ANIMATION_DURATION;
			
			yield return TweenAnimation.Play(animData);
			
			// 사이즈 애니메이션
			if (1 < GetItemsCount())
			{
				// This runs only when more than one item is listed. UpdateLayout is the per-frame
				// callback, so the layout is refreshed while the row shrinks to zero scale.
				animData = new TweenAnimation.Data();
				animData.AnimType = TweenAnimation.AnimationType.Scale;
				animData.EasingFunc = Easing.CubicOut;
				animData.RectTr = targetTr;
				animData.ScaleFrom = Vector3.one;
				animData.ScaleTo = Vector3.zero;
				animData.Duration = REMOVE_SCALE_ANIMATION_DURATION;
				animData.UpdateFunc = UpdateLayout;

				yield return TweenAnimation.Play(animData);
			}

			// 원복
			targetTr.localScale = Vector3.one;
			targetCanvasGroup.alpha = 1;

			Remove(index);
		}

		public virtual IEnumerator PlayCheckAnimation(int index)
		{
			// The check image is only turned on here. SetQuestComponent hides it again the next
			// time a quest is bound to this component.
			ListViewTownStoryComponentV2 component = GetItemComponent(index);
			component.CheckImage.transform.SetActive(true);
			yield return WaitFor.GameSeconds(CHECK_ANIMATION_DURATION);
		}

		public virtual void PlayShakeAnimation()
		{
			// Indices whose component lookup returns null are skipped.
			for (int i = 0; i < GetItemsCount(); i++)
			{
				ListViewTownStoryComponentV2 component = GetItemComponent(i);
				if (component == null)
				{
					continue;
				}
				component.PlayShakeAnimation();
			}
		}
		

		private void UpdateLayout()
		{
			Layout.UpdateLayout();
		}
	}
}
