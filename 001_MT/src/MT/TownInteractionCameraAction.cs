/*
 * Moves the town camera to a fixed position or to a named character, then returns the camera to
 * Idle mode; Clone copies each field.
 */
using System;
using System.Collections;

using Newtonsoft.Json.Linq;

using UnityEngine;

namespace MT {
  public class TownInteractionCameraAction: TownInteractionAction {
    public enum CameraActionMode {
      MoveToPosition,
      MoveToCharacter,
    }

    /// <summary>
    /// Wait after starting a move; it is slightly longer than the 0.7 passed to each focus call.
    /// </summary>
    public const float CAMERA_MOVE_WAIT_DURATION = 0.8f;
    public const float CAMERA_DEFAULT_ORTHOGRAPHIC_SIZE = 2.0f;

    public const int NUM_OF_CONVERSATION_TARGET = 2;

    public CameraActionMode Mode;
    public float CameraSize;
    public Vector3 TargetPosition;
    public string TargetCharacter;
    public Vector3 Offset;

    public TownInteractionCameraAction() {
      this.Initialize();
    }

    /// <summary>
    /// After the optional game-time delay, switches to Focus and starts a 0.7 move. It then waits a
    /// fixed 0.8 real seconds, unlike the game-time delay, and sets Idle. An unmatched mode skips
    /// focusing but still waits and sets Idle, so the step always lasts at least 0.8 seconds.
    /// </summary>
    public override IEnumerator DoAction() {
      if (0 < this.Delay) {
        yield return Melvezo.WaitFor.GameSeconds(this.Delay);
      }

      switch (this.Mode) {
      case CameraActionMode.MoveToPosition:
        TownCameraController.SetCameraMode(TownCameraController.State.Focus);
        TownCameraController.FocusPosition(this.TargetPosition, this.CameraSize, 0.7f);
        break;
      case CameraActionMode.MoveToCharacter:
        TownCameraController.SetCameraMode(TownCameraController.State.Focus);
        TownCameraController.FocusCharacter(this.TargetCharacter, this.CameraSize, this.Offset, 0.7f);
        break;
      default:
        break;
      }

      yield return Melvezo.WaitFor.Seconds(CAMERA_MOVE_WAIT_DURATION);
      TownCameraController.SetCameraMode(TownCameraController.State.Idle);
    }

    public override TownInteractionAction Clone() {
      return new TownInteractionCameraAction() {
        Type = this.Type,
        Mode = this.Mode,
        CameraSize = this.CameraSize,
        TargetPosition = this.TargetPosition,
        TargetCharacter = this.TargetCharacter,
        Offset = this.Offset,
        Timing = this.Timing,
        Delay = this.Delay,
      };
    }

    /// <summary>
    /// Defaults to a position move at the default orthographic size, with a zero target and zero
    /// offset, Sequential timing and no delay.
    /// </summary>
    private void Initialize() {
      this.Type = ActionType.Camera;
      this.Mode = CameraActionMode.MoveToPosition;
      this.CameraSize = CAMERA_DEFAULT_ORTHOGRAPHIC_SIZE;
      this.TargetPosition = Vector3.zero;
      this.TargetCharacter = string.Empty;
      this.Offset = Vector3.zero;

      this.Timing = ActionTiming.Sequential;
      this.Delay = 0;
    }
  }
}
