using System.Collections;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 캐릭터 이동 연출을 담당합니다.
    /// </summary>
    [System.Serializable]
    public class TownCutsceneMoveAction : TownCutsceneAction
    {
        /// <summary>
        /// 이동할 캐릭터
        /// </summary>
        public string CharacterId;
        
        /// <summary>
        /// 이동 목표 지점이 셀 중앙 위치인지 여부
        /// </summary>
        public bool UseCellCenter;

        /// <summary>
        /// 이동 목표 지점
        /// Cell 좌표인 경우 Cell 중앙의 Float 좌표로 만들어 이동시키고
        /// Float 좌표인 경우는 해당 Float 점으로 이동
        /// </summary>
        public Melvezo.PointF MoveTo;

        /// <summary>
        /// 애니메이션 없이 이동
        /// </summary>
        public bool NoAnim;

        /// <summary>
        /// TownCutsceneMoveAction 인스턴스를 생성합니다.
        /// </summary>
        public TownCutsceneMoveAction()
        {
            Initialize();
        }

        /// <summary>
        /// MoveAction을 실행합니다.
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
            // The character is looked up before Delay, so a character that appears during the
            // delay is not found.
            if (character == null)
                yield break;
            
            ///////////////////////////////////////////////////////////////////////////////
            // 연출 시작
            ///////////////////////////////////////////////////////////////////////////////
            
            //Delay만큼 대기
            if (instantApply == false && 0f < Delay)
                yield return Melvezo.WaitFor.GameSeconds(Delay);
            
            // UseCellCenter defaults to true, so MoveTo is normally converted to a cell and the
            // move targets that cell.
            if (UseCellCenter)
            {
                // Cell 위치로 이동
                Melvezo.PointI cell = new Melvezo.PointI(MoveTo);
                // Either instantApply or NoAnim requests a move without animation. The PlayMove
                // coroutine is still awaited.
                yield return character.PlayMove(cell, (instantApply || NoAnim));
            }
            else
            {
                // Float 위치로 이동
                yield return character.PlayMove(MoveTo, (instantApply || NoAnim));
            }
        }

        /// <summary>
        /// Action을 복제합니다.
        /// </summary>
        /// <returns></returns>
        public override TownCutsceneAction Clone()
        {
            // The clone copies every field that Initialize sets, so a new field needs adding in
            // both places.
            var clone = new TownCutsceneMoveAction();
            clone.Type = Type;
            clone.CharacterId = CharacterId;
            clone.UseCellCenter = UseCellCenter;
            clone.MoveTo = MoveTo;
            clone.NoAnim = NoAnim;
            clone.Timing = Timing;
            clone.Delay = Delay;
            return clone;
        }
        
        /// <summary>
        /// Action 초기 상태로 되돌립니다.
        /// </summary>
        private void Initialize()
        {
            Type = ActionType.Move;
            CharacterId = string.Empty;
            UseCellCenter = true;
            MoveTo = Melvezo.PointF.Zero;
            NoAnim = false;
            Timing = ActionTiming.Sequential;
            Delay = 0f;
        }
    }
}
