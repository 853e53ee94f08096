/*
 * Turns one character either to a fixed direction or to face another character, as one step of a
 * town interaction. DoAction looks up the character, waits the optional Delay, sets the facing and
 * then pauses briefly. Clone copies every field, so the data list can duplicate the step.
 */
using Melvezo;
using System.Collections;

namespace MT
{
  public class TownInteractionDirectionAction : TownInteractionAction
  {
    /// <summary>
    /// Pause after each facing change, waited with WaitFor.Seconds, while Delay is waited with
    /// WaitFor.GameSeconds.
    /// </summary>
    public const float DIRECTION_CHANGE_WAIT_DURATION = 0.1f;

    public enum DirectionActionMode
    {
      SetOnce = 0,
      TraceCharacter,
    }

    public string CharacterId;
    public DirectionActionMode Mode;
    public Character.MoveDirection Direction;
    public string TargetCharacter;

    public TownInteractionDirectionAction() : base()
    {
      Initialize();
    }

    /// <summary>
    /// If the view module or the character is missing, the step ends at once, without waiting for
    /// Delay.
    /// </summary>
    public override IEnumerator DoAction()
    {
      CharacterViewModule viewModule = GameSystem.FindModule<CharacterViewModule>();
      if (viewModule == null)
      {
        yield break;
      }

      Character character = viewModule.FindCharacter(CharacterId);
      if (character == null)
      {
        yield break;
      }

      if (0 < Delay)
      {
        yield return WaitFor.GameSeconds(Delay);
      }

      switch (Mode)
      {
        case DirectionActionMode.SetOnce:
          character.SetDirection(Direction);
          break;
        case DirectionActionMode.TraceCharacter:
          // If the target character is not found, the facing stays as it was, but the closing
          // pause still runs.
          Character targetCharacter = viewModule.FindCharacter(TargetCharacter);
          if (targetCharacter != null)
          {
            character.SetDirection(targetCharacter);
          }
          break;
      }
      yield return WaitFor.Seconds(DIRECTION_CHANGE_WAIT_DURATION);
    }

    public override TownInteractionAction Clone()
    {
      return new TownInteractionDirectionAction
      {
        Type = Type,
        CharacterId = CharacterId,
        Mode = Mode,
        Direction = Direction,
        TargetCharacter = TargetCharacter,
        Timing = Timing,
        Delay = Delay
      };
    }

    private void Initialize()
    {
      Type = TownInteractionAction.ActionType.Direction;

      CharacterId = string.Empty;
      Mode = DirectionActionMode.SetOnce;
      Direction = Character.MoveDirection.LeftDown;
      TargetCharacter = string.Empty;

      Timing = ActionTiming.Sequential;
      Delay = 0;
    }
  }
}
