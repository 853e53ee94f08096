using System.Collections;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 마을 전체 변경 연출을 담당합니다.
    /// </summary>
    [System.Serializable]
    public class TownCutsceneMapAction : TownCutsceneAction
    {
        /// <summary>
        /// 지역 ID
        /// </summary>
        public string EpisodeId;
        
        /// <summary>
        /// 마을 맵 이름 (Theme_Type값)
        /// </summary>
        public string Map;

        /// <summary>
        /// 초기 카메라 설정을 사용할 지 여부
        /// </summary>
        public bool UseCameraSetting;
        
        /// <summary>
        /// 초기 카메라 Size
        /// </summary>
        public float InitialCameraSize;
        
        /// <summary>
        /// 초기 카메라 Position
        /// </summary>
        public Vector3 InitialCameraPosition;

        /// <summary>
        /// TownCutsceneMapAction 인스턴스를 생성합니다.
        /// </summary>
        public TownCutsceneMapAction()
        {
            Initialize();
        }

        /// <summary>
        /// MapAction을 실행합니다.
        /// </summary>
        /// <param name="instantApply">연출 없이 바로 결과만 반영하는지 여부</param>
        /// <returns></returns>
        public override IEnumerator DoAction(bool instantApply = false)
        {
            // 연출이 시작되면 자동 넘기기 버튼과 스킵 버튼을 비활성화 시킴
            new TownCutscene.SetButtonStatusCall()
            {
                // Buttons are disabled before any lookup or delay, so skip and auto-play stay
                // blocked for the whole Delay and map change.
                SkipButtonStatus = false,
                AutoPlayToggleStatus = false
            }.Dispatch();

            // 마을 뷰모듈을 가져옴
            TownModule townModule = Melvezo.GameSystem.FindModule<TownModule>();
            // This action never reads instantApply, so Delay and the map change always run in
            // full.
            if (townModule == null)
                yield break;
            
            // 월드 맵 모듈을 가져옴
            WorldMapModule worldMapModule = Melvezo.GameSystem.FindModule<WorldMapModule>();
            if (worldMapModule == null)
                yield break;
            
            //Delay만큼 대기
            if (0f < Delay)
                yield return Melvezo.WaitFor.GameSeconds(Delay);

            // 보정된 지역 ID 획득
            string correctedRegionId = MT.Model.StoryStorage.GetCorrectedRegionId(EpisodeId);
            // 해당 지역을 잠금 해제
            StoryQuest storyQuest = Melvezo.GameSystem.FindModule<StoryQuest>();
            // The corrected region ID, not EpisodeId, is both unlocked and passed to ChangeTo. The
            // unlock happens before the map changes.
            storyQuest.UnlockRegion(correctedRegionId);

            // 기존 테마에서 새로운 테마로 맵 변경
            if (UseCameraSetting)
            {
                // 초기 카메라 설정값을 넣어주는 테마 변경
                yield return worldMapModule.ChangeTo(correctedRegionId, Map, true, true, false, InitialCameraSize, InitialCameraPosition);
            }
            else
            {
                // 설정하지 않고 이동
                yield return worldMapModule.ChangeTo(correctedRegionId, Map, true, true, false);
            }

            // 연출이 끝나면 자동 넘기기 버튼과 스킵 버튼 활성화
            new TownCutscene.SetButtonStatusCall()
            {
                // Buttons come back only after the ChangeTo coroutine has finished.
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
            var clone = new TownCutsceneMapAction();
            clone.Type = Type;
            clone.EpisodeId = EpisodeId;
            clone.Map = Map;
            clone.UseCameraSetting = UseCameraSetting;
            clone.InitialCameraSize = InitialCameraSize;
            clone.InitialCameraPosition = InitialCameraPosition;
            clone.Timing = Timing;
            clone.Delay = Delay;
            return clone;
        }

        /// <summary>
        /// Action 초기 상태로 되돌립니다.
        /// </summary>
        private void Initialize()
        {
            Type = ActionType.Map;
            EpisodeId = string.Empty;
            Map = string.Empty;
            UseCameraSetting = false;
            // InitialCameraSize and InitialCameraPosition are read only when UseCameraSetting is
            // true.
            InitialCameraSize = 0f;
            InitialCameraPosition = Vector3.zero;
            // Unlike the other actions, a map action defaults to Exclusive timing.
            Timing = ActionTiming.Exclusive;
            Delay = 0f;
        }
    }
}
