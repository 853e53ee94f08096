using System.Collections;
using System.Collections.Generic;
using MT.Common;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 캐릭터 코스튬 변경 연출을 담당합니다.
    /// </summary>
    [System.Serializable]
    public class TownCutsceneDisguiseAction : TownCutsceneAction
    {
        /// <summary>
        /// 코스튬 변경할 캐릭터
        /// </summary>
        public string CharacterId;

        /// <summary>
        /// 기본상태로 되돌립니다.
        /// </summary>
        public bool Restore;
        
        /// <summary>
        /// 값이 true이면 컬렉션 획득 여부와 관계 없이 코스튬을 맞춰 입습니다.
        /// </summary>
        public bool AllowNotHave;
        
        /// <summary>
        /// 의상 보상 정보
        /// </summary>
        public MT.Model.RewardInfo ClothRewardInfo;

        /// <summary>
        /// 코스메틱 보상 정보
        /// </summary>
        public MT.Model.RewardInfo CosmeticRewardInfo;
        
        /// <summary>
        /// TownCutsceneDisguiseAction 인스턴스를 생성합니다.
        /// </summary>
        public TownCutsceneDisguiseAction()
        {
            Initialize();
        }

        /// <summary>
        /// DisguiseAction을 실행합니다.
        /// </summary>
        /// <param name="instantApply">연출 없이 바로 결과만 반영하는지 여부</param>
        /// <returns></returns>
        public override IEnumerator DoAction(bool instantApply = false)
        {
            // 캐릭터 뷰모듈을 가져옴
            CharacterViewModule viewModule = Melvezo.GameSystem.FindModule<CharacterViewModule>();
            if (viewModule == null)
                yield break;
            
            // 캐릭터를 찾음
            Character character = viewModule.FindCharacter(CharacterId);
            if (character == null)
                yield break;

            ///////////////////////////////////////////////////////////////////////////////
            // 연출 시작
            ///////////////////////////////////////////////////////////////////////////////
            
            //Delay만큼 대기
            if (instantApply == false && 0f < Delay)
                yield return Melvezo.WaitFor.GameSeconds(Delay);
            
            // Restore takes precedence: when it is set, both reward infos and AllowNotHave are
            // ignored.
            if (Restore)
            {
                // 1. 캐릭터의 파츠상태를 기본 상태로 되돌림
                character.UpdateCharacterParts();
            }
            else
            {
                // 보상 정보에서 CostumeItem 데이터들을 읽어옴
                List<CostumeItem> rewardItems = new List<CostumeItem>();
                // Both fields are declared as the base RewardInfo, so the explicit casts throw if
                // a field holds any other subtype.
                if (ClothRewardInfo != null)
                    rewardItems.AddRange(((MT.Model.ClothRewardInfo) ClothRewardInfo).GetRewardItems());
                if (CosmeticRewardInfo != null)
                    rewardItems.AddRange(((MT.Model.CosmeticRewardInfo) CosmeticRewardInfo).GetRewardItems());
                // With no reward items, the action ends without touching the costume. Neither
                // branch waits after applying, even when instantApply is false.
                if (rewardItems.Count == 0)
                    yield break;
                
                SetCostumes(character, rewardItems);
            }
        }

        /// <summary>
        /// Action을 복제합니다.
        /// </summary>
        /// <returns></returns>
        public override TownCutsceneAction Clone()
        {
            var clone = new TownCutsceneDisguiseAction();
            clone.Type = Type;
            clone.CharacterId = CharacterId;
            clone.Restore = Restore;
            clone.AllowNotHave = AllowNotHave;
            // Reward infos go through their own Clone instead of sharing the reference; a null
            // info stays null.
            clone.ClothRewardInfo = ClothRewardInfo?.Clone();
            clone.CosmeticRewardInfo = CosmeticRewardInfo?.Clone();
            clone.Timing = Timing;
            clone.Delay = Delay;
            return clone;
        }
        
        /// <summary>
        /// Action 초기 상태로 되돌립니다.
        /// </summary>
        private void Initialize()
        {
            Type = ActionType.Disguise;
            CharacterId = string.Empty;
            Restore = false;
            AllowNotHave = false;
            ClothRewardInfo = null;
            CosmeticRewardInfo = null;
            Timing = ActionTiming.Sequential;
            Delay = 0f;
        }

        /// <summary>
        /// 캐릭터의 코스튬(CostumeItem) 중 수집된 녀석들을 입힙니다.
        /// </summary>
        private void SetCostumes(Character character, List<CostumeItem> items)
        {
            WardrobeModule wardrobeModule = Melvezo.GameSystem.FindModule<WardrobeModule>();
            // Without a WardrobeModule nothing is applied, even when AllowNotHave would have
            // skipped the collection check.
            if (wardrobeModule == null)
                return;
            
            foreach (CostumeItem item in items)
            {
                // Items are applied in list order: cloth rewards first, then cosmetic rewards.
                if (AllowNotHave == false)
                {
                    // 수집된 코스튬만 적용 (획득 예정인 녀석은 반영안함)
                    CostumeState state = wardrobeModule.GetState(item, CharacterId, true, true);
                    if (state != CostumeState.Collected)
                        continue;
                }
                
                character.SetCostume(item);
            }
        }
    }
}
