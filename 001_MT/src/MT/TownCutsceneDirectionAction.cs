using System.Collections;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 캐릭터의 방향 변경 연출을 담당합니다.
    /// </summary>
    [System.Serializable]
    public class TownCutsceneDirectionAction : TownCutsceneAction
    {
        /// <summary>
        /// 방향이 변경된 후 잠시 대기하는 시간
        /// 연출 없이 바로 결과만 반영하는 경우에는 이 시간을 사용하지 않습니다.
        /// </summary>
        public const float DIRECTION_CHANGE_WAIT_DURATION = 0.1f;
        
        /// <summary>
        /// 방향을 변경할 캐릭터
        /// </summary>
        public string CharacterId;
        
        /// <summary>
        /// 캐릭터 방향 변경 방식
        /// </summary>
        public DirectionActionMode Mode;
        
        /// <summary>
        /// 바꿀 방향
        /// </summary>
        public Character.MoveDirection Direction;
        
        /// <summary>
        /// 따라 볼 캐릭터
        /// </summary>
        public string TargetCharacter;

        /// <summary>
        /// TownCutsceneDirectionAction 인스턴스를 생성합니다.
        /// </summary>
        public TownCutsceneDirectionAction()
        {
            // A new action starts as a SetOnce direction action facing LeftDown, with Sequential
            // timing and no delay.
            Initialize();
        }
        
        /// <summary>
        /// DirectionAction을 실행합니다.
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

            // With instantApply the Delay and the trailing wait are skipped, but the direction is
            // still applied.
            switch (Mode)
            {
                // 한 번만 바라봄
                case DirectionActionMode.SetOnce:
                    character.SetDirection(Direction);
                    break;
                
                // 지정한 캐릭터를 바라봄
                case DirectionActionMode.TraceCharacter:
                    // If TargetCharacter is not found, the facing stays as it was. The trailing
                    // wait still runs unless instantApply is set.
                    Character target = viewModule.FindCharacter(TargetCharacter);
                    if (target != null)
                        character.SetDirection(target);
                    break;
            }

            // 연출없이 바로 반영하는 옵션이 꺼져있으면 DIRECTION_CHANGE_WAIT_DURATION만큼 대기
            if (instantApply == false)
                yield return Melvezo.WaitFor.Seconds(DIRECTION_CHANGE_WAIT_DURATION);
        }

        /// <summary>
        /// Action을 복제합니다.
        /// </summary>
        /// <returns></returns>
        public override TownCutsceneAction Clone()
        {
            // The clone copies back every field that Initialize sets, so a new field has to be
            // added in both places.
            var clone = new TownCutsceneDirectionAction();
            clone.Type = Type;
            clone.CharacterId = CharacterId;
            clone.Mode = Mode;
            clone.Direction = Direction;
            clone.TargetCharacter = TargetCharacter;
            clone.Timing = Timing;
            clone.Delay = Delay;
            return clone;
        }

        /// <summary>
        /// Action 초기 상태로 되돌립니다.
        /// </summary>
        private void Initialize()
        {
            Type = ActionType.Direction;
            CharacterId = string.Empty;
            Mode = DirectionActionMode.SetOnce;
            // Direction is read only in SetOnce mode; TraceCharacter uses TargetCharacter instead.
            Direction = Character.MoveDirection.LeftDown;
            TargetCharacter = string.Empty;
            Timing = ActionTiming.Sequential;
            Delay = 0f;
        }

        /// <summary>
        /// 방향 변경 방식
        /// </summary>
        public enum DirectionActionMode
        {
            /// <summary>
            /// 정해진 방향을 한 번만 바라봄 (Direction 인자값을 사용)
            /// </summary>
            SetOnce,
            
            /// <summary>
            /// 다른 캐릭터를 쫓음 (TargetCharacter 인자값을 사용)
            /// </summary>
            TraceCharacter
        }
    }
}
