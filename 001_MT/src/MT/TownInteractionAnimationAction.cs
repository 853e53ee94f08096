/*
 * Plays one animation on a character after an optional delay, and copies itself field by field.
 */
using System;
using System.Collections;

using UnityEngine;

using Newtonsoft.Json.Linq;

namespace MT {
  public class TownInteractionAnimationAction: TownInteractionAction {
    public string CharacterId;
    public CharacterAnimation.AnimType AnimType;
    public int Repeat;

    public TownInteractionAnimationAction() {
      this.Initialize();
    }

    /// <summary>
    /// Ends at once, before any delay, when the view module or the character is missing. Otherwise
    /// it waits Delay game seconds when that value is positive, then yields the PlayAnimation
    /// result for the set repeat count.
    /// </summary>
    public override IEnumerator DoAction() {
      var viewModule = Melvezo.GameSystem.FindModule<CharacterViewModule>();

      if (viewModule == null) {
        yield break;
      }
      var character = viewModule.FindCharacter(this.CharacterId);

      if (character == null) {
        yield break;
      }

      if (0 < this.Delay) {
        yield return Melvezo.WaitFor.GameSeconds(this.Delay);
      }
      yield return character.PlayAnimation(this.AnimType, false, Repeat);
    }

    public override TownInteractionAction Clone() {
      return new TownInteractionAnimationAction() {
        Type = this.Type,
        CharacterId = this.CharacterId,
        AnimType = this.AnimType,
        Repeat = this.Repeat,
        Timing = this.Timing,
        Delay = this.Delay,
      };
    }

    /// <summary>
    /// Defaults to the standing animation played once, Sequential timing so that it opens its own
    /// step, and no delay.
    /// </summary>
    private void Initialize() {
      this.Type = ActionType.Animation;
      this.CharacterId = string.Empty;
      this.AnimType = CharacterAnimation.AnimType.Standing;
      this.Repeat = 1;

      this.Timing = ActionTiming.Sequential;
      this.Delay = 0;
    }
  }
}
