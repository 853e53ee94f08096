/*
 * Shows a speech bubble for one character as a town interaction step, with an optional animation
 * playing at the same time. DoAction looks up the character and waits the optional Delay. It then
 * resolves the text, either as written or through I18N when ContentType is Id, and starts the
 * speech and the animation as separate chores. The step finishes only when every started chore has
 * finished.
 */
using Melvezo;
using MT.Model;
using System.Collections;
using System.Collections.Generic;

namespace MT
{
  public class TownInteractionSpeechAction : TownInteractionAction
  {
    public string CharacterId;
    public string Content;
    public bool WithAnim;
    public CharacterAnimation.AnimType AnimType;
    public CharacterSpeech.ContentType ContentType;
    /// <summary>
    /// How many times the animation plays. It defaults to 1 here and when it is missing from a
    /// loaded file.
    /// </summary>
    public int AnimRepeat;

    public TownInteractionSpeechAction() : base()
    {
      Initialize();
    }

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

      // With ContentType Id, Content is treated as a text key and looked up through I18N.
      // Otherwise it is shown as written.
      string displayContent = (ContentType == CharacterSpeech.ContentType.Id) ? I18N.GetText(Content) : Content;
      List<ChoreSignalChoreFinished> choreSignals = new List<ChoreSignalChoreFinished>();

      Chore speechChore = Chore.Execute(character.PlaySpeech(MT.CharacterSpeech.SpeechType.Town, MT.CharacterSpeech.BubbleType.Talk, displayContent));
      choreSignals.Add(WaitFor.Chore(speechChore));

      if (WithAnim)
      {
        Chore animChore = Chore.Execute(character.PlayAnimation(AnimType, false, AnimRepeat));
        choreSignals.Add(WaitFor.Chore(animChore));
      }

      // Waits on one signal, or on two when WithAnim is set, so a long animation can keep the step
      // running after the bubble is done.
      yield return WaitFor.All(choreSignals);
    }

    public override TownInteractionAction Clone()
    {
      return new TownInteractionSpeechAction
      {
        Type = Type,
        CharacterId = CharacterId,
        Content = Content,
        WithAnim = WithAnim,
        AnimType = AnimType,
        Timing = Timing,
        Delay = Delay,
        ContentType = ContentType,
        AnimRepeat = AnimRepeat
      };
    }

    private void Initialize()
    {
      Type = TownInteractionAction.ActionType.Speech;

      CharacterId = string.Empty;
      Content = string.Empty;
      WithAnim = false;
      AnimType = CharacterAnimation.AnimType.Standing;

      Timing = ActionTiming.Sequential;
      Delay = 0;
      ContentType = CharacterSpeech.ContentType.Text;
      AnimRepeat = 1;
    }
  }
}
