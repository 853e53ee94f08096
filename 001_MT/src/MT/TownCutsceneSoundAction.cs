#region namespace
using Melvezo;
using MT;
using System.Collections;
using System.Collections.Generic;
#endregion // namespace

namespace MT
{

    /// 컷씬 이벤트 종류 중 사운드 이벤트 정보를 관리합니다.
public class TownCutsceneSoundAction : TownCutsceneAction
{
    public string SoundName; // 재생할 사운드의 이름입니다.
    public int Repeat; // 반복 횟수가 지정되어 있을 때 음향을 반복 재생할 수 있습니다.

    /// 생성자
    public TownCutsceneSoundAction()
    {
        Initialize();
    }

    /// 액션을 수행하는 코루틴 메서드입니다. 이 때 instantApply가 참이라면 최대한 빠르게 실행됩니다.
    public override IEnumerator DoAction(bool instantApply = false)
    {
        // In instant mode the sound and its delay are skipped entirely.
        if (instantApply == true)
            yield break;

        // 실행 대기 시간이 지정되어 있으면 해당 시간만큼 실행을 지연합니다.
        if (0f < Delay)
            yield return WaitFor.GameSeconds(Delay);

        yield return PlaySoundAction(SoundName, Repeat);
    }

    /// 사운드 이벤트를 재생하는 메서드입니다.
    public static IEnumerator PlaySoundAction(string soundName, int repeat, float delay = 0f)
    {
        // A repeat of 0 means loop until a foreground click, since int.MaxValue is never reached
        // in practice. A negative repeat skips the loop, so nothing plays.
        if (repeat == 0)
            repeat = int.MaxValue;

        for (int i = 0; i < repeat; i++)
        {
            // Each pass waits for the sound to finish or for a click, so repeats play back to
            // back.
            Chore soundChore = Chore.Execute(SoundModule.PlaySoundAndWaitUntilFinished(soundName, 1f, delay));

            WaitForAny<ChoreSignal> choreSignal = WaitFor.Any<ChoreSignal>(
                new List<ChoreSignal>() { WaitFor.Chore(soundChore), WaitFor.Message<TownCutscene.ForegroundClicked>() });
            yield return choreSignal;

            // A foreground click ends playback early. The sound chore is cleaned up, the sound is
            // stopped, and no further repeats run.
            if (choreSignal.TriggeredSignal is ChoreSignalMessage<TownCutscene.ForegroundClicked>)
            {
                Smart.Cleanup(ref soundChore);
                SoundModule.StopSound(soundName);
                break;
            }
        }
    }

    /// 생성자에서 변수를 초기화하는 메서드입니다.
    private void Initialize()
    {
        Type = ActionType.Sound;
        SoundName = string.Empty;
        Repeat = 1;
        Timing = ActionTiming.Sequential;
        Delay = 0f;
    }

    /// 액션을 복사하는 메서드입니다.
    public override TownCutsceneAction Clone()
    {
        return new TownCutsceneSoundAction()
        {
            Type = this.Type,
            SoundName = this.SoundName,
            Repeat = this.Repeat,
            Timing = this.Timing,
            Delay = this.Delay
        };
    }
}

}
