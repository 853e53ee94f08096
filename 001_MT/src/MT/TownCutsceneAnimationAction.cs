using System.Collections;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 캐릭터 동작 애니메이션 연출을 담당합니다.
    /// </summary>
    [System.Serializable]
    public class TownCutsceneAnimationAction : TownCutsceneAction
    {
        /// <summary>
        /// 애니메이션을 재생할 캐릭터
        /// </summary>
        public string CharacterId;

        /// <summary>
        /// 재생할 애니메이션
        /// </summary>
        public CharacterAnimation.AnimType AnimType;

        /// <summary>
        /// 반복 횟수 (0이면 화면을 누를 때까지 한 번 재생한 상태를 유지)
        /// </summary>
        public int Repeat;

        /// <summary>
        /// TownCutsceneAnimationAction 인스턴스를 생성합니다.
        /// </summary>
        public TownCutsceneAnimationAction()
        {
            Initialize();
        }

        /// <summary>
        /// AnimationAction을 실행합니다.
        /// </summary>
        /// <param name="instantApply">연출 없이 바로 결과만 반영하는지 여부</param>
        public override IEnumerator DoAction(bool instantApply = false)
        {
            // 애니메이션은 결과로 남는 것이 없으므로 바로 반영할 때는 건너뜀
            if (instantApply)
                yield break;

            CharacterViewModule viewModule = Melvezo.GameSystem.FindModule<CharacterViewModule>();
            if (viewModule == null)
                yield break;

            Character character = viewModule.FindCharacter(CharacterId);
            if (character == null)
                yield break;

            //Delay만큼 대기
            if (0f < Delay)
                yield return Melvezo.WaitFor.GameSeconds(Delay);

            yield return character.PlayAnimation(AnimType, true, Repeat);
        }

        /// <summary>
        /// Action을 복제합니다.
        /// </summary>
        public override TownCutsceneAction Clone()
        {
            var clone = new TownCutsceneAnimationAction();
            clone.Type = Type;
            clone.CharacterId = CharacterId;
            clone.AnimType = AnimType;
            clone.Repeat = Repeat;
            clone.Timing = Timing;
            clone.Delay = Delay;
            return clone;
        }

        /// <summary>
        /// Action 초기 상태로 되돌립니다.
        /// </summary>
        private void Initialize()
        {
            Type = ActionType.Animation;
            CharacterId = string.Empty;
            AnimType = CharacterAnimation.AnimType.Standing;
            Repeat = 1;
            Timing = ActionTiming.Sequential;
            Delay = 0f;
        }
    }
}
