using System.Collections;
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 연출 하나의 기반 클래스입니다.
    /// </summary>
    public abstract class TownCutsceneAction
    {
        public enum ActionType
        {
            Spawn,
            Move,
            Animation,
            Speech,
            Direction,
            Reward,
            Camera,
            Prop,
            Map,
            Transition,
            Disguise,
            Sound,
        }

        /// <summary>
        /// Sequential: 앞의 연출이 모두 끝난 뒤 실행, Immediate: 앞의 연출과 함께 실행, Exclusive: 앞뒤 연출과 겹치지 않고 홀로 실행
        /// </summary>
        public enum ActionTiming
        {
            Sequential,
            Immediate,
            Exclusive,
        }

        public ActionType Type;
        public ActionTiming Timing;
        public float Delay;

        /// <summary>
        /// 연출 중에 따로 실행한 Chore 목록 (ClearInnerActions에서 정리)
        /// </summary>
        protected List<Chore> Chores = new List<Chore>();

        public abstract IEnumerator DoAction(bool instantApply = false);

        public abstract TownCutsceneAction Clone();

        /// <summary>
        /// 연출 중에 따로 실행한 Chore들을 정리합니다.
        /// </summary>
        public virtual void ClearInnerActions()
        {
            foreach (var chore in Chores)
            {
                if (chore != null && chore.IsExecuting)
                    chore.Cancel();
            }
            Chores.Clear();
        }

        /// <summary>
        /// 연출 대상 캐릭터의 ID를 반환합니다. 캐릭터 대상 연출이 아니면 빈 문자열을 반환합니다.
        /// </summary>
        public string GetCharacterIdOrEmpty()
        {
            string characterId = null;
            switch (this)
            {
                case TownCutsceneSpawnAction action: characterId = action.CharacterId; break;
                case TownCutsceneMoveAction action: characterId = action.CharacterId; break;
                case TownCutsceneAnimationAction action: characterId = action.CharacterId; break;
                case TownCutsceneSpeechAction action: characterId = action.CharacterId; break;
                case TownCutsceneDirectionAction action: characterId = action.CharacterId; break;
                case TownCutsceneDisguiseAction action: characterId = action.CharacterId; break;
            }
            return characterId ?? string.Empty;
        }
    }
}
