/*
 * Plays a cutscene speech bubble for one character and, if configured, an animation, a sound and a
 * set of quest notice boards at the same time. DoAction starts each part as a Chore and ends only
 * when all of them have finished. Quest notices come from a prefab pool on the cutscene canvas and
 * are tracked in noticeBoards, whose order gives each board's stacking slot. Each board slides in
 * after a staggered delay and stays until a CutsceneSpeechEnded message arrives. It then flies off
 * toward the story quest menu button and makes that button pulse. ClearInnerActions despawns any
 * boards left over and restores the button scale recorded during a hide.
 */
#region namespace
using Melvezo;
using MT;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#endregion // namespace

namespace MT
{

/// 컷씬 이벤트 종류 중 말풍선 이벤트 정보를 관리합니다.
public class TownCutsceneSpeechAction : TownCutsceneAction
{
    /// <summary>
    /// Name given to every notice object spawned in PlayQuestNotice.
    /// </summary>
    public const string QUEST_NOTICE_OBJECT_NAME = "QuestNotice"; // 컷씬에서 퀘스트 안내 UI를 생성하였을 때 오브젝트 이름
    private const string QUEST_NOTICE_PREFAB_PATH = "Cutscene/TownCutscene/QuestNotice";

    private const float QUEST_NOTICE_DELAY = 0.5f;      // 컷씬에서 퀘스트 안내 UI창 보여지기까지 걸리는 시간
    private const float QUEST_NOTICE_SHOW_TERM = 1f;    // ~~~ UI창이 다음 UI창이 보여질 때까지 걸리는 시간
    private const float QUEST_NOTICE_HIDE_TERM = 0.3f;  // ~~~ UI창이 사라질 때까지 걸리는 시간

    /// <summary>
    /// Tween lengths in seconds: slide-in, the shift of older boards making room, the two hide
    /// phases, and the button pulse, whose total is split into two equal halves.
    /// </summary>
    private const float QUEST_NOTICE_SHOW_DURATION = 0.65f;
    private const float QUEST_NOTICE_AVOID_DURATION = 0.25f;
    private const float QUEST_NOTICE_HIDE_STEP1_DURATION = 0.4f;
    private const float QUEST_NOTICE_HIDE_STEP2_DURATION = 0.25f;
    private const float QUEST_NOTICE_HIDE_STEP3_DURATION = 0.3f;

    /// <summary>
    /// The quest button grows to 1.3 times its recorded scale, then shrinks back.
    /// </summary>
    private const float QUEST_BUTTON_SCALE_FACTOR = 1.3f;
    /// <summary>
    /// Anchored positions. A board at stacking depth d rests at ORIGINAL + d * POSITION_TERM, so
    /// depth 2 sits at (10,10) + 2*(30,50) = (70,110). START is 120 units left of the resting spot,
    /// and STEP1/STEP2 are the two waypoints of the hide.
    /// </summary>
    private static readonly Vector2 QUEST_NOTICE_OGIRINAL_POSITION = new Vector2(10, 10);
    private static readonly Vector2 QUEST_NOTICE_START_POSITION = new Vector2(-110, 10);
    private static readonly Vector2 QUEST_NOTICE_STEP1_POSITION = new Vector2(80, 180);
    private static readonly Vector2 QUEST_NOTICE_STEP2_POSITION = new Vector2(110, 45);
    private static readonly Vector2 QUEST_NOTICE_POSITION_TERM = new Vector2(30, 50);

    private static readonly Vector3 QUEST_NOTICE_OGIRINAL_SCALE = Vector3.one;
    private static readonly Vector3 QUEST_NOTICE_STEP1_SCALE = new Vector3(1.2f, 1.2f, 1);
    private static readonly Vector3 QUEST_NOTICE_STEP2_SCALE = new Vector3(0.3f, 0.3f, 1);

    /// <summary>
    /// Euler angles in degrees, converted with Quaternion.Euler wherever they are applied.
    /// </summary>
    private static readonly Vector3 QUEST_NOTICE_OGIRINAL_ROTATION = new Vector3(0, 0, 0);
    private static readonly Vector3 QUEST_NOTICE_START_ROTATION = new Vector3(0, 45, 45);
    private static readonly Vector3 QUEST_NOTICE_END_ROTATION = new Vector3(0, 0, 60);
    public string CharacterId; // 말풍선의 대상이 되는 캐릭터의 ID입니다.
    public CharacterSpeech.BubbleType BubbleType; // 말풍선의 종류입니다.
    public string Content; // 말풍선의 내용입니다.
    public bool WithAnim; // 말을 할 때 애니메이션을 수행할지 여부입니다.
    public CharacterAnimation.AnimType AnimType; // 말을 할 동안 수행할 동작 애니메이션의 종류입니다.
    public bool ShowQuestNotice; // 말풍선이 완료된 후 퀘스트 아이콘을 보여줄지의 여부입니다.
    public List<string> QuestId = new List<string>(); // 말풍선이 완료된 후 표시할 퀘스트 아이콘 목록입니다.
    public CharacterSpeech.ContentType ContentType; // 컷씬 말풍선에서 표현하는 콘텐츠 타입을 나타냅니다.
    public int AnimRepeat; // 컷씬 말풍선 이벤트 시 애니메이션이 동시에 발생할 때 애니메이션을 반복할 횟수를 나타냅니다.
    public bool WithSound; // 컷씬 말풍선 이벤트 시 사운드를 출력할지를 나타냅니다.
    public string SoundName; // 컷씬 말풍선 이벤트 시 출력할 사운드의 이름입니다.
    public int SoundRepeat; // 컷씬 말풍선 이벤트 시 출력할 사운드를 반복할 횟수를 나타냅니다.
    public float SoundDelay; // 컷씬 말풍선 이벤트 시 사운드가 출력되기 까지 대기할 시간을 나타냅니다.

    /// <summary>
    /// Notice objects currently on screen, in spawn order; a board's list position is its stacking
    /// index, read by show, hide and ClearInnerActions.
    /// </summary>
    private List<GameObject> noticeBoards = new List<GameObject>();
    /// <summary>
    /// Vector3.zero means the button scale has not been recorded yet; it is captured on the first
    /// hide that reaches the button.
    /// </summary>
    private Vector3 originalQuestBtnScale = Vector3.zero;

    /// 생성자
    public TownCutsceneSpeechAction()
    {
        Initialize();
    }

    /// 액션을 수행하는 코루틴 메서드입니다. 이 때 instantApply가 참이라면 최대한 빠르게 실행됩니다.
    public override IEnumerator DoAction(bool instantApply = false)
    {
        // With instantApply nothing of the speech is shown, not even the bubble.
        if (instantApply == true)
            yield break;

        // A missing view module or an unknown character ends the action silently, with no speech.
        var viewModule = GameSystem.FindModule<CharacterViewModule>();
        if (viewModule == null)
            yield break;

        var character = viewModule.FindCharacter(CharacterId);
        if (character == null)
            yield break;

        // 실행 대기 시간이 지정되어 있으면 해당 시간만큼 실행을 지연합니다.
        if (0f < Delay)
            yield return WaitFor.GameSeconds(Delay);

        // With ContentType.Id, Content is a localization key resolved through I18N; otherwise the
        // text is shown as written.
        var displayContent = ContentType == CharacterSpeech.ContentType.Id ? Model.I18N.GetText(Content) : Content;

        // Collects every signal the action must wait for; the speech chore is always the first
        // entry.
        List<ChoreSignalChoreFinished> choreSignals = new List<ChoreSignalChoreFinished>();
        var speechChore = Chore.Execute(character.PlaySpeech(CharacterSpeech.SpeechType.Cutscene, BubbleType, displayContent));
        choreSignals.Add(WaitFor.Chore(speechChore));

        if (WithAnim == true)
        {
            // AnimRepeat is passed to PlayAnimation together with the true flag.
            var animChore = Chore.Execute(character.PlayAnimation(AnimType, true, AnimRepeat));
            choreSignals.Add(WaitFor.Chore(animChore));
            Chores.Add(animChore);
        }

        if (WithSound == true)
        {
            // Reuses the standalone sound routine, so SoundRepeat 0 means replay until a
            // ForegroundClicked message stops it.
            var soundChore = Chore.Execute(TownCutsceneSoundAction.PlaySoundAction(SoundName, SoundRepeat, SoundDelay));
            choreSignals.Add(WaitFor.Chore(soundChore));
            Chores.Add(soundChore);
        }

        // Adds one chore per QuestId entry; each one waits for the speech-ended message, so the
        // action cannot end before that message.
        if (ShowQuestNotice == true)
            choreSignals.AddRange(PlayQuestNotices());

        // Finishes only after every collected chore has finished.
        yield return WaitFor.All<ChoreSignalChoreFinished>(choreSignals);
    }

    /// 생성자에서 변수를 초기화하는 메서드입니다.
    private void Initialize()
    {
        Type = ActionType.Speech;
        CharacterId = string.Empty;
        BubbleType = CharacterSpeech.BubbleType.Talk;
        Content = string.Empty;
        WithAnim = false;
        AnimType = CharacterAnimation.AnimType.Standing;
        ShowQuestNotice = false;
        QuestId.Clear();
        Timing = ActionTiming.Sequential;
        Delay = 0f;
        ContentType = CharacterSpeech.ContentType.Text;
        AnimRepeat = 1;
        WithSound = false;
        SoundName = string.Empty;
        SoundRepeat = 1;
        SoundDelay = 0f;
    }

    /// 액션을 복사하는 메서드입니다.
    public override TownCutsceneAction Clone()
    {
        // The copy gets its own empty noticeBoards and a zero button scale; only configuration
        // fields are carried over.
        return new TownCutsceneSpeechAction()
        {
            Type = this.Type,
            CharacterId = this.CharacterId,
            BubbleType = this.BubbleType,
            Content = this.Content,
            WithAnim = this.WithAnim,
            AnimType = this.AnimType,
            ShowQuestNotice = this.ShowQuestNotice,
            QuestId = this.QuestId.Clone(),
            Timing = this.Timing,
            Delay = this.Delay,
            ContentType = this.ContentType,
            AnimRepeat = this.AnimRepeat,
            WithSound = this.WithSound,
            SoundName = this.SoundName,
            SoundRepeat = this.SoundRepeat,
            SoundDelay = this.SoundDelay
        };
    }

    /// <summary>
    /// Tears down boards that did not finish their hide, for example when the action is cut short.
    /// </summary>
    public override void ClearInnerActions()
    {
        base.ClearInnerActions();

        // Walks backwards so that RemoveAt never shifts an entry not yet visited.
        for (int i = noticeBoards.Count - 1; 0 <= i; i--)
        {
            GameObject noticeBoard = noticeBoards[i];

            /* Remove from list anyway */
            noticeBoards.RemoveAt(i);

            PrefabPool.Despawn(noticeBoard, wash: false);
        }

        /* Restore Quest list button */
        Transform listButtonTransform = TownMenu.GetStoryQuestButton();
        // Without the story quest button there is no scale to restore.
        if (listButtonTransform == null)
            return;

        // Restores the scale only if a hide recorded it, undoing a pulse that was interrupted
        // midway.
        if (this.originalQuestBtnScale != Vector3.zero)
        {
            listButtonTransform.localScale = this.originalQuestBtnScale;
        }
    }

    /// <summary>
    /// Starts every notice at once. The i passed in is replaced inside PlayQuestNotice, so the real
    /// stagger comes from noticeBoards.Count.
    /// </summary>
    private List<ChoreSignalChoreFinished> PlayQuestNotices()
    {
        var choreSignals = new List<ChoreSignalChoreFinished>();
        for (int i = 0; i < QuestId.Count; i++)
        {
            Chore questNoticeChore = Chore.Execute(PlayQuestNotice(QuestId[i], i));
            choreSignals.Add(WaitFor.Chore(questNoticeChore));
            Chores.Add(questNoticeChore);
        }

        return choreSignals;
    }

    private IEnumerator PlayQuestNotice(string questId, int index)
    {
        // An empty or unknown id logs a warning, and its chore finishes at once without blocking
        // the others.
        if (questId.IsNullOrEmpty() == true || Model.StoryQuestDB.DictionaryData.ContainsKey(questId) == false)
        {
            Debug.LogWarning("새 퀘스트 알림에 유효한 QuestId가 지정되지 않았습니다. QuestId: " + questId);
            yield break;
        }

        Model.StoryQuestDB.QuestData questData = Model.StoryQuestDB.DictionaryData[questId];

        // spawn quest notice
        var noticeObj = PrefabPool.Spawn(QUEST_NOTICE_PREFAB_PATH, "UIRoot/CutsceneCanvas", QUEST_NOTICE_OBJECT_NAME, false);

        // The icon sprite is loaded from Resources at UI/Icons/<questData.Icon>.
        var noticeImage = noticeObj.FindChildByName<Image>("Image");
        noticeImage.sprite = Resources.Load<Sprite>(string.Format("{0}/{1}", "UI/Icons", questData.Icon));

        // Moves the board to second-to-last among the canvas children, so exactly one sibling
        // draws above it.
        noticeObj.transform.SetSiblingIndex(noticeObj.transform.parent.childCount - 2);
        // Kept inactive until ShowNoticeBoard sets its starting pose.
        noticeObj.SetActive(false);

        // The index becomes the number of boards already shown, so skipped invalid ids leave no
        // gap. If the first id is invalid, the second board gets index 0.
        index = noticeBoards.Count;
        noticeBoards.Add(noticeObj);

        var contentText = noticeObj.FindChild<Text>("Content");
        contentText.SetText(questData.Desc);

        yield return ShowNoticeBoard(noticeObj, index);

        // If the board was destroyed while it waited, for example by ClearInnerActions, it is not
        // hidden.
        if (noticeObj.IsDestroyed() == true)
            yield break;

        yield return HideNoticeBoard(noticeObj, index);

        // Removed only after its hide, so boards hiding together all read the same Count for their
        // depth and stagger.
        noticeBoards.Remove(noticeObj);

        PrefabPool.Despawn(noticeObj, wash: false);
    }

    private IEnumerator ShowNoticeBoard(GameObject board, int index)
    {
        // Resets the board to its off-screen, tilted start pose before activating it, because
        // pooled objects keep their last transform.
        var tr = board.transform.RectTransform();

        tr.anchoredPosition = QUEST_NOTICE_START_POSITION;
        tr.localScale = QUEST_NOTICE_OGIRINAL_SCALE;
        tr.localRotation = Quaternion.Euler(QUEST_NOTICE_START_ROTATION);

        tr.SetActive(true);

        List<TweenAnimation.Data> animData = new List<TweenAnimation.Data>()
        {
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.BackOut,
                RectTr = tr,
                AnchoredPositionFrom = QUEST_NOTICE_START_POSITION,
                AnchoredPositionTo = QUEST_NOTICE_OGIRINAL_POSITION,
                Duration = QUEST_NOTICE_SHOW_DURATION,
                Delay = QUEST_NOTICE_DELAY + QUEST_NOTICE_SHOW_TERM * index,
                FuncOnStart = () =>
                {
                    SoundModule.PlaySound("QuestNoticeShow", 1f);
                }
            },
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Rotation,
                EasingFunc = Easing.BackOut,
                RectTr = tr,
                RotationFrom = Quaternion.Euler(QUEST_NOTICE_START_ROTATION),
                RotationTo = Quaternion.Euler(QUEST_NOTICE_OGIRINAL_ROTATION),
                Duration = QUEST_NOTICE_SHOW_DURATION,
                Delay = QUEST_NOTICE_DELAY + QUEST_NOTICE_SHOW_TERM * index
            }
        };

        // Each older board i moves one slot deeper, from depth index-i-1 to depth index-i. With
        // index 2 and i=0, it goes from (40,60) to (70,110), in step with the new board's arrival.
        for (int i = 0; i < index; ++i)
        {
            animData.Add(
                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc = Easing.Linear,
                    RectTr = noticeBoards[i].transform.RectTransform(),
                    AnchoredPositionFrom = QUEST_NOTICE_OGIRINAL_POSITION + (index - i - 1) * QUEST_NOTICE_POSITION_TERM,
                    AnchoredPositionTo = QUEST_NOTICE_OGIRINAL_POSITION + (index - i) * QUEST_NOTICE_POSITION_TERM,
                    Duration = QUEST_NOTICE_AVOID_DURATION,
                    Delay = QUEST_NOTICE_DELAY + QUEST_NOTICE_SHOW_TERM * index
                });
        }

        // The tweens run on their own; this coroutine waits for the speech instead of for the
        // tweens.
        var chores = TweenAnimation.CreateChore(animData);
        chores.Execute();

        // Boards stay up until the speech ends. A tween still running is cancelled so the hide
        // starts from a fixed pose.
        yield return WaitFor.Message<CharacterCutsceneSpeech.CutsceneSpeechEnded>();

        if (chores.IsExecuting == true)
            chores.Cancel();
    }

    private IEnumerator HideNoticeBoard(GameObject board, int index)
    {
        var tr = board.transform.RectTransform();

        // The newest board has depth 0. With 3 boards, index 0 has depth 2 and snaps to (70,110).
        Vector2 currentPosition = QUEST_NOTICE_OGIRINAL_POSITION + (noticeBoards.Count - index - 1) * QUEST_NOTICE_POSITION_TERM;
        tr.anchoredPosition = currentPosition;
        tr.localScale = QUEST_NOTICE_OGIRINAL_SCALE;
        tr.localRotation = Quaternion.Euler(QUEST_NOTICE_OGIRINAL_ROTATION);

        // Forces the story quest menu to be visible so its button is on screen while boards fly
        // toward it. The tag identifies this action, and the force is released at the end.
        new TownMenu.SetVisibleCall() {
            Tag = this.ToString(),
            ForcedVisibleStatus = MenuType.StoryQuest
        }.Dispatch();

        yield return TweenAnimation.Play(new List<TweenAnimation.Data>()
        {
            new TweenAnimation.Data()
            {
                // The newest board leaves first, and each deeper board waits 0.3 s more, so depth
                // 2 starts after 0.6 s.
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.BackOut,
                RectTr = tr,
                AnchoredPositionFrom = currentPosition,
                AnchoredPositionTo = QUEST_NOTICE_STEP1_POSITION,
                Duration = QUEST_NOTICE_HIDE_STEP1_DURATION,
                Delay = QUEST_NOTICE_HIDE_TERM * (noticeBoards.Count - index - 1)
            },
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                RectTr = tr,
                ScaleFrom = QUEST_NOTICE_OGIRINAL_SCALE,
                ScaleTo = QUEST_NOTICE_STEP1_SCALE,
                Duration = QUEST_NOTICE_HIDE_STEP1_DURATION,
                Delay = QUEST_NOTICE_HIDE_TERM  * (noticeBoards.Count - index - 1)
            }
        });

        yield return TweenAnimation.Play(new List<TweenAnimation.Data>()
        {
            new TweenAnimation.Data()
            {
                // The second phase accelerates into a shrink to 0.3 scale and a 60-degree roll as
                // the board drops toward the button.
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.QuartIn,
                RectTr = tr,
                AnchoredPositionFrom = QUEST_NOTICE_STEP1_POSITION,
                AnchoredPositionTo = QUEST_NOTICE_STEP2_POSITION,
                Duration = QUEST_NOTICE_HIDE_STEP2_DURATION,
                FuncOnStart = () =>
                {
                    SoundModule.PlaySound("PopupClose", 1f, 0.2f);
                }
            },
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.QuartIn,
                RectTr = tr,
                ScaleFrom = tr.localScale,
                ScaleTo = QUEST_NOTICE_STEP2_SCALE,
                Duration = QUEST_NOTICE_HIDE_STEP2_DURATION,
            },
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Rotation,
                EasingFunc = Easing.QuartIn,
                RectTr = tr,
                RotationFrom = tr.localRotation,
                RotationTo = Quaternion.Euler(QUEST_NOTICE_END_ROTATION),
                Duration = QUEST_NOTICE_HIDE_STEP2_DURATION,
            }
        });

        // The board is hidden and reset to its resting pose before the button pulse.
        tr.SetActive(false);
        tr.anchoredPosition = QUEST_NOTICE_OGIRINAL_POSITION;
        tr.localScale = QUEST_NOTICE_OGIRINAL_SCALE;

        Transform questListButton = TownMenu.GetStoryQuestButton();
        if(questListButton == null)
        {
            yield break;
        }
        RectTransform questListTr = questListButton.RectTransform();

        // The scale is recorded only once, so a later board cannot record the button while it is
        // enlarged mid-pulse.
        if(this.originalQuestBtnScale == Vector3.zero)
        {
            this.originalQuestBtnScale = questListTr.localScale;
        }

        // Each half of the pulse lasts 0.15 s: up to 1.3 times the recorded scale, then back down.
        yield return TweenAnimation.Play(new TweenAnimation.Data()
        {
            AnimType = TweenAnimation.AnimationType.Scale,
            EasingFunc = Easing.BackOut,
            RectTr = questListTr.RectTransform(),
            ScaleFrom = this.originalQuestBtnScale,
            ScaleTo = this.originalQuestBtnScale * QUEST_BUTTON_SCALE_FACTOR,
            Duration = QUEST_NOTICE_HIDE_STEP3_DURATION / 2.0f,
        });

        yield return TweenAnimation.Play(
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                RectTr = questListTr.RectTransform(),
                ScaleFrom = this.originalQuestBtnScale * QUEST_BUTTON_SCALE_FACTOR,
                ScaleTo = this.originalQuestBtnScale,
                Duration = QUEST_NOTICE_HIDE_STEP3_DURATION / 2.0f,
            }
            );

        // Releases the forced menu visibility set at the start of the hide.
        new TownMenu.SetVisibleCall() {
            Tag = this.ToString(),
            ForcedVisibleStatus = MenuType.None
        }.Dispatch();
    }
}

}
