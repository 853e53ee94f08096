using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MT.Common;
using UnityEngine;

namespace MT
{
	/// <summary>
	/// 마을 컷신 시스템에서 사용되는 마을 프롭 변경 연출을 담당합니다.
	/// </summary>
	[System.Serializable]
	public class TownCutscenePropAction : TownCutsceneAction
	{
		/// <summary>
		/// 프롭 위치 변경 데이터
		/// </summary>
		public List<PropChangeData> PropChangeDataList;
		
		/// <summary>
		/// 간단한 페이드 인/아웃 연출이 선택되었는지를 알 수 있는 값입니다.
		/// </summary>
		public bool UseSimpleAnimation;
		
		/// <summary>
		/// 알파가 변화하는 시간
		/// </summary>
		private const float PROP_ALPHA_DURATION = 0.3f;

		/// <summary>
		/// 원래 위치로 이동하는 연출 시간
		/// </summary>
		private const float PROP_POSITION_DURATION = 0.5f;
		
		/// <summary>
		/// 사라지게 하는 프롭의 마지막 알파값
		/// </summary>
		private const float PROP_HIDE_ALPHA = 0.75f;

		/// <summary>
		/// 이팩트가 생성되는 칸 간격 (각 변의 마지막 칸에는 항상 생성됨)
		/// </summary>
		private const int PROP_EFFECT_POINT_GAP = 2;
		
		/// <summary>
		/// 먼지 이팩트 연출 시간(0.75)
		/// </summary>
		private const float PROP_DUST_EFFECT_DURATION = 0.75f;
		
		/// <summary>
		/// 먼지 이팩트 연출 시작 시각
		/// </summary>
		private const float PROP_DUST_EFFECT_DELAY = 0.2f;

		/// <summary>
		/// 먼지 이팩트 스케일
		/// </summary>
		private const float PROP_DUST_EFFECT_SCALE = 0.7f;

		/// <summary>
		/// 먼지 이펙트 회전 각도
		/// </summary>
		private const float PROP_DUST_EFFECT_ANGLE = 180f;
		
		/// <summary>
		/// 빛나는 이팩트 연출 시간(1초)
		/// </summary>
		private const float PROP_SHINING_EFFECT_DURATION = 1f;
		
		/// <summary>
		/// 빛나는 이팩트 연출 시작 시각
		/// </summary>
		private const float PROP_SHINING_EFFECT_DELAY = 0.2f;
		
		/// <summary>
		/// 빛나는 이팩트 연출 스케일
		/// </summary>
		private const float PROP_SHINING_EFFECT_SCALE = 0.7f;

		/// <summary>
		/// TownCutscenePropAction 인스턴스를 생성합니다.
		/// </summary>
		public TownCutscenePropAction()
		{
			Initialize();
		}

		/// <summary>
		/// PropChangeAction을 실행합니다.
		/// </summary>
		/// <param name="instantApply">연출 없이 바로 결과만 반영하는지 여부</param>
		/// <returns></returns>
		public override IEnumerator DoAction(bool instantApply = false)
		{
			// 연출이 시작되면 자동 넘기기 버튼과 스킵 버튼을 비활성화 시킴
			new TownCutscene.SetButtonStatusCall()
			{
				SkipButtonStatus = false,
				AutoPlayToggleStatus = false
			}.Dispatch();

			// 마을 뷰모듈을 가져옴
			TownModule townModule = Melvezo.GameSystem.FindModule<TownModule>();
			if (townModule == null)
				yield break;
			
			// 마을 뷰루트를 찾음
			GameObject root = GameObject.Find("2DRoot");
			if (root == null)
				yield break;

			// 마을 GridMap 인스턴스를 찾음
			GridMap gridMap = GameObject.Find("2DRoot/GridMap").GetComponent<GridMap>();
			if (gridMap == null)
				yield break;

			//Delay만큼 대기
			if (0f < Delay)
				yield return Melvezo.WaitFor.GameSeconds(Delay);

			///////////////////////////////////////////////////////////////////////////////
			// 연출 시작
			///////////////////////////////////////////////////////////////////////////////
			
			// 한 프롭에 대한 적용(TownModule에서 변경된 프롭 정보 업데이트 포함)이 끝나는 코루틴을 리스트에 추가
			var jobList = new List<Melvezo.ChoreSignalChoreFinished>();
			
			// Each prop runs as its own Chore, so all changes play in parallel. A per-prop
			// data.Delay adds to the action Delay: with Delay 1 and data.Delay 0.5, that prop
			// starts 1.5 game seconds in.
			foreach (PropChangeData data in PropChangeDataList)
			{
				var job = Melvezo.Chore.Execute(DoPropChange(data, townModule, root, gridMap));
				// WaitFor.All completes when the slowest prop finishes. The movable state is then
				// refreshed once for all props, not per prop.
				jobList.Add(Melvezo.WaitFor.Chore(job));
			}

			// 프롭 리스트 중 가장 오래 걸리는 연출이 끝날 때까지 대기
			yield return Melvezo.WaitFor.All(jobList);
			
			// 프롭의 변경에 점유 상태가 바꼈으므로 갱신
			gridMap.UpdateMovableState();
			
			// 연출이 끝나면 자동 넘기기 버튼과 스킵 버튼 활성화
			new TownCutscene.SetButtonStatusCall()
			{
				SkipButtonStatus = true,
				AutoPlayToggleStatus = true
			}.Dispatch();
		}

		/// <summary>
		/// Action을 복제합니다.
		/// </summary>
		/// <returns></returns>
		public override TownCutsceneAction Clone()
		{
			// The clone gets its own list, filled with each entry's Clone.
			var dataClone = new List<PropChangeData>();
			foreach (PropChangeData data in PropChangeDataList)
			{
				dataClone.Add(data.Clone());
			}
			
			var clone = new TownCutscenePropAction();
			clone.Type = Type;
			clone.PropChangeDataList = dataClone;
			clone.UseSimpleAnimation = UseSimpleAnimation;
			clone.Timing = Timing;
			clone.Delay = Delay;
			return clone;
		}
		
		/// <summary>
		/// Action 초기 상태로 되돌립니다.
		/// </summary>
		private void Initialize()
		{
			Type = ActionType.Prop;
			PropChangeDataList = new List<PropChangeData>();
			UseSimpleAnimation = false;
			Timing = ActionTiming.Sequential;
			Delay = 0f;
		}

		/// <summary>
		/// 프롭하나에 대한 위치 변경 연출을 수행합니다.
		/// </summary>
		private IEnumerator DoPropChange(PropChangeData data, TownModule townModule, GameObject root, GridMap gridMap)
		{
			// A prop missing from the scene is skipped entirely, with no change history. The
			// history is recorded only after the show or hide animation ends.
			Transform propTr = townModule.FindObjectFromScene(data.ViewType, data.PropName);
			if (propTr == null)
				yield break;

			// 딜레이 기다림(대기줄 시작과 연출 딜레이가 합쳐진 시간까지 여기서 대기)
			if (0f < data.Delay)
				yield return Melvezo.WaitFor.GameSeconds(data.Delay);
			
			Prop prop = propTr.GetComponent<Prop>();
			// Grid info and sorting order are updated before the tween, so sorting already
			// reflects the change while the prop animates.
			if (data.IsActive) // 연출이 끝난 후 활성화 상태가 되어야하는 경우 진행
			{
				GridMap.AddSpriteGridInfo(data.ViewType, prop);
				GridMap.UpdateSortingOrder(root);
				
				// 프롭 나타나는 연출 수행
				yield return PlayShowProp(propTr, prop, gridMap);
			}
			else // 연출이 끝난 후 비활성화 상태가 되어야하는 경우 진행
			{
				GridMap.RemoveSpriteGridInfo(data.ViewType, prop);
				GridMap.UpdateSortingOrder(root);
				
				// 프롭 사라지는 연출 수행
				yield return PlayHideProp(propTr);
			}
			
			// 프롭에 대한 연출 데이터 갱신
			townModule.AddOrUpdatePropChangeHistory(data);
		}

		/// <summary>
		/// 프롭이 나타나는 연출을 수행합니다.
		/// </summary>
		private IEnumerator PlayShowProp(Transform tr, Prop prop, GridMap gridMap)
		{
			// 원래 위치 기억
			Vector3 originalPosition = tr.localPosition;
			
			// 프롭 활성화 하고 
			Melvezo.ComponentExtMethod.SetActive(tr, true);
			
			// 간단한 연출이 선택된 경우 연출 방식을 다르게 함 
			if (UseSimpleAnimation)
			{
				// Both show paths take 0.8 s: the simple path fades 0 to 1 over 0.8 s, and the
				// other does a 0.3 s fade followed by a 0.5 s drop.
				yield return TweenAnimation.Play(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Melvezo.Easing.Linear,
					GameObject = tr.gameObject,
					AlphaFrom = 0f,
					AlphaTo = 1f,
					Duration = 0.8f,
				});
			}
			else
			{
				// 프롭 위치 Y를 위로 올림
				SoundModule.PlaySound("TownPropChange_comp", 1);
				// The rise height reuses PROP_ALPHA_DURATION as a distance, so the prop starts 0.3
				// units above its resting local position.
				tr.localPosition = tr.localPosition + new Vector3(0f, PROP_ALPHA_DURATION, 0f);
				
				// 알파 0에서 0.75 로 변경되는 동안!
				yield return TweenAnimation.Play(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Melvezo.Easing.Linear,
					GameObject = tr.gameObject,
					AlphaFrom = 0f,
					AlphaTo = PROP_HIDE_ALPHA,
					Duration = PROP_ALPHA_DURATION,
				});
				
				// 먼지 이팩트 생성
				Melvezo.Chore.Execute(PropDustEffect(tr, prop, gridMap));

				// 원래 위치까지 Y값 낮추고 알파값 0.75 에서 1로
				List<TweenAnimation.Data> parallelAnimations = new List<TweenAnimation.Data>();
				
				// The dust chore is not awaited. It starts 0.2 s into this 0.5 s drop and runs
				// 0.75 s, ending 0.95 s after the drop begins, past the prop's own animation.
				parallelAnimations.Add(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Position,
					EasingFunc = Melvezo.Easing.QuartOut,
					Tr = tr,
					PositionFrom = tr.localPosition,
					PositionTo = originalPosition,
					Duration = PROP_POSITION_DURATION
				});
				
				parallelAnimations.Add(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Melvezo.Easing.Linear,
					GameObject = tr.gameObject,
					AlphaFrom = PROP_HIDE_ALPHA,
					AlphaTo = 1f,
					Duration = PROP_POSITION_DURATION,
				});
				
				// The shining chore starts after the drop and is not awaited either. It waits 0.2
				// s and plays 1 s, ending about 1.2 s later.
				yield return TweenAnimation.Play(parallelAnimations);
				
				// 빛나는 이팩트 생성
				Melvezo.Chore.Execute(PropShiningEffect(tr, prop, gridMap));
			}
		}

		/// <summary>
		/// 프롭이 사라지는 연출을 수행합니다.
		/// </summary>
		private IEnumerator PlayHideProp(Transform tr)
		{
			if (UseSimpleAnimation)
			{
				yield return TweenAnimation.Play(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Melvezo.Easing.Linear,
					GameObject = tr.gameObject,
					AlphaFrom = 1f,
					AlphaTo = 0f,
					Duration = 0.8f,
				});
			}
			else
			{
				// The hide tween moves the prop, so the resting position is saved here and
				// restored once the prop is invisible. A later PlayShowProp then starts from it.
				Vector3 originalPosition = tr.localPosition;
				List<TweenAnimation.Data> parallelAnimations = new List<TweenAnimation.Data>();
				
				parallelAnimations.Add(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Position,
					EasingFunc = Melvezo.Easing.QuartIn,
					Tr = tr,
					PositionFrom = tr.localPosition,
					PositionTo = tr.localPosition + new Vector3(0f, PROP_ALPHA_DURATION, 0f),
					Duration = PROP_POSITION_DURATION,
				});
				
				parallelAnimations.Add(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Melvezo.Easing.Linear,
					GameObject = tr.gameObject,
					AlphaFrom = 1f,
					AlphaTo = PROP_HIDE_ALPHA,
					Duration = PROP_POSITION_DURATION,
				});
				
				yield return TweenAnimation.Play(parallelAnimations);

				// Hide mirrors show: a 0.5 s rise with alpha 1 to 0.75, then a 0.3 s fade to 0,
				// 0.8 s in total.
				yield return TweenAnimation.Play(new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Melvezo.Easing.Linear,
					GameObject = tr.gameObject,
					AlphaFrom = PROP_HIDE_ALPHA,
					AlphaTo = 0f,
					Duration = PROP_ALPHA_DURATION,
				});
				
				// 연출을 위해 변형했던 프롭의 위치를 원래대로 되돌림
				tr.localPosition = originalPosition;
			}
			
			// 프롭 비활성화
			Melvezo.ComponentExtMethod.SetActive(tr, false);
		}
		
		/// <summary>
		/// 프롭이 나타난 후 프롭 주변에서 먼지가 발생하는 이펙트를 출력합니다.
		/// </summary>
		private IEnumerator PropDustEffect(Transform tr, Prop prop, GridMap gridMap)
		{
			List<Melvezo.PointI> effectPoints = GetEffectPoints(prop);

			// 연출 시작 시간 지나면 먼지 이팩트 발생
			yield return Melvezo.WaitFor.GameSeconds(PROP_DUST_EFFECT_DELAY);
            
			// Dust sorts one below the prop so it draws behind it, while the shining effect uses a
			// fixed 1000.
			int sortingOrder = tr.GetComponent<SpriteRenderer>().sortingOrder;

			List<FXPlayer> dustFxList = new List<FXPlayer>();
			foreach (Melvezo.PointI point in effectPoints)
			{
				Vector3 position = gridMap.TransCellCenterToWorldCoord(point);

				FXPlayer fx = FXPlayer.Spawn("FX/Prefab/Fx_house_furniture_change_smoke_01", position, "2DRoot");
				fx.SetScale(PROP_DUST_EFFECT_SCALE);
				fx.Rotate(PROP_DUST_EFFECT_ANGLE);
				// Effects are parented to the prop, so they follow its transform while it drops.
				fx.Fx.SetParent(tr);
				fx.SetSortingOrder(sortingOrder - 1);
				dustFxList.Add(fx);

				fx.Run();
			}
				
			// 이팩트 끝나는 시간만큼 기다림
			yield return Melvezo.WaitFor.GameSeconds(PROP_DUST_EFFECT_DURATION);
				
			// 이팩트 삭제
			foreach (FXPlayer fx in dustFxList)
			{
				fx.Despawn();
			}
		}
		
		/// <summary>
		/// 프롭이 나타난 후 프롭에서 빛나는 이펙트가 출력합니다.
		/// </summary>
		private IEnumerator PropShiningEffect(Transform tr, Prop prop, GridMap gridMap)
		{
			List<Melvezo.PointI> effectPoints = GetEffectPoints(prop);
				
			//연출 시작 시간까지 기다림
			yield return Melvezo.WaitFor.GameSeconds(PROP_SHINING_EFFECT_DELAY);

			List<FXPlayer> shiningFxList = new List<FXPlayer>();
			foreach (Melvezo.PointI point in effectPoints)
			{
				Vector3 position = gridMap.TransCellCenterToWorldCoord(point);

				FXPlayer fx = FXPlayer.Spawn("FX/Prefab/Fx_house_furniture_change_01", position, "2DRoot");
				fx.SetScale(PROP_SHINING_EFFECT_SCALE);
				fx.Fx.SetParent(tr);
				fx.SetSortingOrder(1000);
				shiningFxList.Add(fx);

				fx.Run();
			}
				
			// 이팩트 끝나는 시간 만큼 기다림
			yield return Melvezo.WaitFor.GameSeconds(PROP_SHINING_EFFECT_DURATION);
				
			// 이팩트 삭제
			foreach (FXPlayer fx in shiningFxList)
			{
				fx.Despawn();
			}
		}

		/// <summary>
		/// 프롭 이팩트 나올 위치 좌표들
		/// </summary>
		private List<Melvezo.PointI> GetEffectPoints(Prop prop)
		{
			// Points run along x and along y from Bottom: every second cell plus the last cell of
			// each edge, with the shared start cell added once. Size (3,2) at Bottom (5,5) gives
			// (5,5), (7,5), (5,6). A zero size gives no points and no effects.
			List<Melvezo.PointI> points = new List<Melvezo.PointI>();

			// x축 변
			for (int i = 0; i <= prop.Size.x - 1; i++)
			{
				Melvezo.PointI candidate = new Melvezo.PointI(prop.Bottom.x + i, prop.Bottom.y);
				
				// 2칸에 하나, 마지막 끝은 이팩트 생성
				if (i % PROP_EFFECT_POINT_GAP != 0 && i != prop.Size.x - 1)
					continue;
				
				// 중복되는 좌표가 없으면 추가
				if (points.Exists(point => point.x == candidate.x && point.y == candidate.y) == false)
					points.Add(candidate);
			}
			
			// y축 변
			for (int i = 0; i <= prop.Size.y - 1; i++)
			{
				Melvezo.PointI candidate = new Melvezo.PointI(prop.Bottom.x, prop.Bottom.y + i);
				
				// 2칸에 하나, 마지막 끝은 이팩트 생성
				if (i % PROP_EFFECT_POINT_GAP != 0 && i != prop.Size.y - 1)
					continue;
				
				// 중복되는 좌표가 없으면 추가
				if (points.Exists(point => point.x == candidate.x && point.y == candidate.y) == false)
					points.Add(candidate);
			}

			return points;
		}
	}
}
