/*
 * Plays a town cutscene step where the player picks one costume from a cloth or cosmetic reward
 * and the pick is reserved in the wardrobe. DoAction turns off the skip and auto-play buttons,
 * waits Delay game seconds, and gets the character id and item list by casting RewardInfo to its
 * concrete type. It then runs DoRewardAction and turns the buttons back on. DoRewardAction aims
 * the camera at the character, shows the selection canvas, waits for a Selected message and
 * reserves the chosen item. The instantApply flag is not read, so the step always plays and waits
 * for input.
 */
using System.Collections;
using System.Collections.Generic;
using MT.Common;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 의상 보상 선택 연출을 담당합니다.
    /// </summary>
    [System.Serializable]
    public class TownCutsceneRewardAction : TownCutsceneAction
    {
        /// <summary>
        /// 의상 보상 정보
        /// </summary>
        public MT.Model.RewardInfo RewardInfo;

        /// <summary>
        /// TownCutsceneRewardAction 인스턴스를 생성합니다.
        /// </summary>
        public TownCutsceneRewardAction()
        {
            Initialize();
        }

        /// <summary>
        /// RewardAction을 실행합니다.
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

            //Delay만큼 대기
            if (0f < Delay)
                yield return Melvezo.WaitFor.GameSeconds(Delay);
            
            // RewardInfo에서 의상 보상들을 읽어옴
            string characterId = string.Empty;
            // Each case that goes on assigns this, and the default case exits, so it is always set
            // before DoRewardAction.
            List<CostumeItem> rewardItems;
            // RewardInfo is null after Initialize, so it must be assigned before DoAction runs, or
            // this line throws.
            switch (RewardInfo.Type)
            {
                case MT.Model.RewardType.Cloth:
                    // The cast relies on Type matching the concrete class; a mismatch throws
                    // InvalidCastException.
                    MT.Model.ClothRewardInfo clothRewardInfo = (MT.Model.ClothRewardInfo) RewardInfo;
                    characterId = clothRewardInfo.CharacterId;
                    rewardItems = clothRewardInfo.GetRewardItems();
                    break;
                case MT.Model.RewardType.Cosmetic:
                    MT.Model.CosmeticRewardInfo cosmeticRewardInfo = (MT.Model.CosmeticRewardInfo) RewardInfo;
                    characterId = cosmeticRewardInfo.CharacterId;
                    rewardItems = cosmeticRewardInfo.GetRewardItems();
                    break;
                default:
                    Debug.LogError("Unknown RewardInfo type...");
                    yield break;
            }
            
            ///////////////////////////////////////////////////////////////////////////////
            // 연출 시작
            ///////////////////////////////////////////////////////////////////////////////
            
            yield return DoRewardAction(characterId, rewardItems);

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
            var clone = new TownCutsceneRewardAction();
            clone.Type = Type;
            // A null RewardInfo stays null through ?., and a set one is copied through its own
            // Clone.
            clone.RewardInfo = RewardInfo?.Clone();
            clone.Timing = Timing;
            clone.Delay = Delay;
            return clone;
        }

        /// <summary>
        /// RewardAction에서 선택한 캐릭터 ID 값을 반환합니다.
        /// </summary>
        public string GetCharacterId()
        {
            // Same branching as DoAction, but without playing anything; a new RewardType must be
            // handled in both switches.
            switch (RewardInfo.Type)
            {
                case MT.Model.RewardType.Cloth:
                    MT.Model.ClothRewardInfo clothRewardInfo = (MT.Model.ClothRewardInfo) RewardInfo;
                    return clothRewardInfo.CharacterId;
                case MT.Model.RewardType.Cosmetic:
                    MT.Model.CosmeticRewardInfo cosmeticRewardInfo = (MT.Model.CosmeticRewardInfo) RewardInfo;
                    return cosmeticRewardInfo.CharacterId;
                default:
                    Debug.LogError("Unknown RewardInfo type...");
                    return string.Empty;
            }
        }
        
        /// <summary>
        /// 의상 보상 연출을 처리합니다.
        /// </summary>
        private IEnumerator DoRewardAction(string characterId, List<CostumeItem> rewardItems)
        {
            // 캐릭터 뷰모듈을 가져옴
            CharacterViewModule viewModule = Melvezo.GameSystem.FindModule<CharacterViewModule>();
            if (viewModule == null)
                yield break;
            
            // 캐릭터를 찾음
            Character character = viewModule.FindCharacter(characterId);
            if (character == null)
                yield break;
            
            // 카메라가 캐릭터를 따라가도록 설정
            float orthographicSize = 1.2f;
            // Orthographic view width is 2 × size × aspect, so the x offset is a quarter of the
            // view width, e.g. 1920×1080 gives 2.4 × 1.778 / 4 ≈ 1.07.
            float aspectRatio = (float) Screen.width / (float) Screen.height;
            Vector3 offset = new Vector3(orthographicSize * 2 * aspectRatio / 4, 0.45f, 0);
            TownCameraController.TraceCharacter(character, orthographicSize, 0.5f, offset, true);
            
            // 의상 선택 대기
            ClothSelectionCanvasController.Show(character, rewardItems);
            // The wait is created right after Show and before the yield, and its Message is read
            // once the selection arrives.
            Melvezo.ChoreSignalMessage<ClothSelectionCanvasController.Selected> wait = Melvezo.WaitFor.Message<ClothSelectionCanvasController.Selected>(null);
            yield return wait;

            // Sent as soon as a costume is picked, before the wardrobe lookup, so it fires even if
            // that lookup fails.
            new TownTutorial.Done().Dispatch();

            // 의상 컬렉션 저장
            WardrobeModule wardrobeModule = Melvezo.GameSystem.FindModule<WardrobeModule>();
            if (wardrobeModule == null)
            {
                Debug.LogError("WardrobeModule not found");
                yield break;
            }

            // 서버 호출 대신 예약만 함
            CostumeItem costumeItem = wait.Message.Item;
            // Collect is reserved before set, and the set is filed under the item's own ItemType
            // for this character.
            wardrobeModule.ReserveCollect(costumeItem);
            wardrobeModule.ReserveSet(costumeItem.ItemType, characterId, costumeItem);
        }
        
        /// <summary>
        /// Action을 초기화합니다.
        /// </summary>
        private void Initialize()
        {
            // Defaults: no reward, sequential timing, no delay.
            Type = ActionType.Reward;
            RewardInfo = null;
            Timing = ActionTiming.Sequential;
            Delay = 0f;
        }
    }
}
