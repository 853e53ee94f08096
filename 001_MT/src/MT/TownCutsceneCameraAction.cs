/*
 * Runs one camera step of a town cutscene. DoAction waits out the inherited Delay, puts the camera
 * controller into its Cutscene state, and then makes one focus or trace call chosen by Mode, with
 * a 0.7-second transition. It then holds for 0.8 seconds, which outlasts that transition. With
 * instantApply it skips both waits, passes a duration of 0 and finishes without yielding. The
 * constructor sets defaults through Initialize, and Clone copies every field into a new instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 마을 컷신 시스템에서 사용되는 카메라 연출을 담당합니다.
    /// </summary>
    [System.Serializable]
    public class TownCutsceneCameraAction : TownCutsceneAction
    {
        public enum CameraActionMode
        {
            MoveToPosition,
            MoveToCharacter,
            TraceCharacter,
            TraceConversation,
        }

        /// <summary>
        /// The hold after the camera call starts at the same time as the CAMERA_MOVE_DURATION move,
        /// so it ends 0.1 seconds after the move does.
        /// </summary>
        public const float CAMERA_MOVE_WAIT_DURATION = 0.8f;
        public const float CAMERA_MOVE_DURATION = 0.7f;
        public const float CAMERA_DEFAULT_ORTHOGRAPHIC_SIZE = 2.0f;

        /// <summary>
        /// 카메라 이동 방식
        /// </summary>
        public CameraActionMode Mode;

        /// <summary>
        /// 카메라 Size
        /// </summary>
        public float CameraSize;

        /// <summary>
        /// 이동할 위치 (MoveToPosition)
        /// </summary>
        public Vector3 TargetPosition;

        /// <summary>
        /// 대상 캐릭터 (MoveToCharacter, TraceCharacter)
        /// </summary>
        public string TargetCharacter;

        /// <summary>
        /// 대상 캐릭터로부터의 카메라 위치 보정값
        /// </summary>
        public Vector3 Offset;

        /// <summary>
        /// 대화 중인 캐릭터들 (TraceConversation)
        /// </summary>
        public List<string> ConversationTargets = new List<string>();

        /// <summary>
        /// false이면 MoveToPosition에서 지정 위치 대신 마을의 초기 카메라 위치와 크기로 돌아갑니다.
        /// </summary>
        public bool UseSpecificPosition;

        /// <summary>
        /// TownCutsceneCameraAction 인스턴스를 생성합니다.
        /// </summary>
        public TownCutsceneCameraAction()
        {
            Initialize();
        }

        /// <summary>
        /// CameraAction을 실행합니다.
        /// </summary>
        /// <param name="instantApply">연출 없이 바로 결과만 반영하는지 여부</param>
        public override IEnumerator DoAction(bool instantApply = false)
        {
            // A Delay of zero or less skips the pre-wait, and so does instant apply.
            if (instantApply == false && 0f < Delay)
                yield return Melvezo.WaitFor.GameSeconds(Delay);

            float duration = instantApply ? 0f : CAMERA_MOVE_DURATION;
            // The state is set before the switch, so every mode, including one the switch does not
            // match, leaves the controller in Cutscene.
            TownCameraController.SetCameraMode(TownCameraController.State.Cutscene);
            switch (Mode)
            {
                case CameraActionMode.MoveToPosition:
                    // When this is false, TargetPosition and CameraSize are ignored and the
                    // controller's own initial position and size are used.
                    if (UseSpecificPosition)
                        TownCameraController.FocusPosition(TargetPosition, CameraSize, duration);
                    else
                        TownCameraController.FocusPosition(TownCameraController.GetInitialCameraPosition(), TownCameraController.GetInitialCameraSize(), duration);
                    break;
                case CameraActionMode.MoveToCharacter:
                    TownCameraController.FocusCharacter(TargetCharacter, CameraSize, Offset, duration);
                    break;
                case CameraActionMode.TraceCharacter:
                    TownCameraController.TraceCharacter(TargetCharacter, CameraSize, Offset, duration);
                    break;
                case CameraActionMode.TraceConversation:
                    TownCameraController.TraceConversationPosition(ConversationTargets, CameraSize, Offset, duration);
                    break;
            }

            // Only the animated path waits here, so an instant action completes in the same call
            // that started it.
            if (instantApply == false)
                yield return Melvezo.WaitFor.GameSeconds(CAMERA_MOVE_WAIT_DURATION);
        }

        /// <summary>
        /// Action을 복제합니다.
        /// </summary>
        public override TownCutsceneAction Clone()
        {
            var clone = new TownCutsceneCameraAction();
            clone.Type = Type;
            clone.Mode = Mode;
            clone.CameraSize = CameraSize;
            clone.TargetPosition = TargetPosition;
            clone.TargetCharacter = TargetCharacter;
            clone.Offset = Offset;
            // The copy gets its own list, so editing one action's conversation targets leaves the
            // other unchanged.
            clone.ConversationTargets = new List<string>(ConversationTargets);
            clone.UseSpecificPosition = UseSpecificPosition;
            clone.Timing = Timing;
            clone.Delay = Delay;
            return clone;
        }

        /// <summary>
        /// Action 초기 상태로 되돌립니다.
        /// </summary>
        private void Initialize()
        {
            Type = ActionType.Camera;
            Mode = CameraActionMode.MoveToPosition;
            CameraSize = CAMERA_DEFAULT_ORTHOGRAPHIC_SIZE;
            TargetPosition = Vector3.zero;
            TargetCharacter = string.Empty;
            Offset = Vector3.zero;
            // When called from the constructor, the list has already been created by its field
            // initializer, so clearing it is enough.
            ConversationTargets.Clear();
            UseSpecificPosition = true;
            Timing = ActionTiming.Sequential;
            Delay = 0f;
        }
    }
}
