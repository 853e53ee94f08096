#region namespace
using Melvezo;
using MT;
using System.Collections;
using System.Collections.Generic;
#endregion // namespace

namespace MT
{

    /// 컷씬 이벤트 종류 중 전환 이벤트 정보를 관리합니다.
public class TownCutsceneTransitionAction : TownCutsceneAction
{
    public float DarkDuration; // 암전 이벤트 발생 시 자연스러운 진행을 위한 대기 시간입니다.
    public string NoticeTextKey; // 암전 이벤트 발생 시 존재한다면 출력할 Text의 key입니다.
    public bool UseIllustration; // 일러스트를 사용해 전환 이벤트 연출을 할지 여부입니다.
    public List<string> Illustrations = new List<string>(); // 사용하는 일러스트의 아이디 리스트입니다.

    /// 생성자
    public TownCutsceneTransitionAction()
    {
        Initialize();
    }

    /// 액션을 수행하는 코루틴 메서드입니다.
    public override IEnumerator DoAction(bool instantApply = false)
    {
        // Skip and auto-play are disabled for the whole transition, delay included, and re-enabled
        // only after TransitionOff.
        new TownCutscene.SetButtonStatusCall() { SkipButtonStatus = false, AutoPlayToggleStatus = false }.Dispatch();

        // 실행 대기 시간이 지정되어 있으면 해당 시간만큼 실행을 지연합니다.
        if (0f < Delay)
            yield return WaitFor.GameSeconds(Delay);

        yield return TransitionManager.TransitionOn();

        // 연출 후 Black 상태가 됨
        if (UseIllustration == true)
        {
            // 일러스트 그리는 작업 요청
            yield return TransitionManager.PlayIllustration(Illustrations);
        }
        else if (NoticeTextKey.IsNullOrEmpty() == false)
        {
            yield return TransitionManager.PlayNotice(Model.I18N.GetText(NoticeTextKey), DarkDuration);
        }
        else
        {
            yield return WaitFor.GameSeconds(DarkDuration);
        }

        // 전환 아웃
        TransitionManager.TransitionOff();

        new TownCutscene.SetButtonStatusCall() { SkipButtonStatus = true, AutoPlayToggleStatus = true }.Dispatch();
    }

    /// 생성자에서 변수를 초기화하는 메서드입니다.
    private void Initialize()
    {
        Type = ActionType.Transition;
        DarkDuration = 0.0f;
        NoticeTextKey = string.Empty;
        UseIllustration = false;
        Illustrations.Clear();
        // Defaults to Exclusive timing, unlike the other actions, which default to Sequential.
        Timing = ActionTiming.Exclusive;
        Delay = 0.0f;
    }

    /// 액션을 복사하는 메서드입니다.
    public override TownCutsceneAction Clone()
    {
        return new TownCutsceneTransitionAction()
        {
            Type = this.Type,
            DarkDuration = this.DarkDuration,
            NoticeTextKey = this.NoticeTextKey,
            UseIllustration = this.UseIllustration,
            Illustrations = this.Illustrations.Clone(),
            Timing = this.Timing,
            Delay = this.Delay
        };
    }
}

}
