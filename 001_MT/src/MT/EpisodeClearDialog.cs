/*
 * Shows the celebration dialog after an episode is cleared. It plays a jingle, then runs the
 * title, character, reward and firework animations at the same time as Chores. After that, a
 * pointer click sends the reward item rows flying toward the status or menu canvas and closes the
 * dialog. Setup caches child transforms and item templates, turns off town status and menu input,
 * and places the dialog canvas just below those canvases; cleanup reverses these steps and stops
 * every Chore. Clicks are ignored until the reward animation finishes, and a drag on the costume
 * list ends its auto-scroll.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TOYSDK;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Created through Show, which sets Reward and Options before handing the instance to
    /// DialogModule.Show.
    /// </summary>
    public class EpisodeClearDialog : Dialog
    {
        /// <summary>
        /// Empty message sent when the user starts dragging the costume list; the handler below
        /// stops the auto-scroll when it arrives.
        /// </summary>
        public class StopAutoScrollCall : MessageBase { }

        // 연출용 값
        private const string REWARD_COIN_COUNT_TEXT = "{0}";
        /// <summary>
        /// Count label for non-time-limited items, so a count of 3 displays as "x 3".
        /// </summary>
        private const string REWARD_BOOSTER_COUNT_TEXT = "x {0}";

        /// <summary>
        /// Scale the title pops in from; ShowTitle tweens it to Vector3.one with BackOut easing.
        /// </summary>
        private static readonly Vector2 TITLE_START_SCALE = new Vector3(0.3f, 0.3f, 1.0f);
        private static readonly Vector2 REWARD_START_SCALE = new Vector3(0.3f, 0.3f, 1.0f);

        /// <summary>
        /// Delays and durations below are in seconds; the two delays are waited with
        /// WaitFor.GameSeconds before the character and reward animations start.
        /// </summary>
        private const float CHARACTER_ANIMATION_DELAY = 0.2f;
        private const float REWARD_ANIMATION_DELAY = 0.2f;
        private const float TITLE_ANIMATION_DURATION = 0.5f;
        private const float REWARD_ANIMATION_DURATION = 0.5f;
        /// <summary>
        /// Time PlayAutoScroll takes to move the costume list from its left edge to its right edge.
        /// </summary>
        private const float AUTO_SCROLLING_DURATION = 2.5f;
        /// <summary>
        /// HideContents waits this long before it stops the Chores and hides the characters.
        /// </summary>
        private const float DIALOG_OUT_DURATION = 0.4f;

        /// <summary>
        /// Fraction of the scaled screen width and height kept clear on each side when placing a
        /// firework; on a 1000x2000 scaled screen, x falls in 150..850 and y in 800..1200.
        /// </summary>
        private static readonly Vector2 EFFECT_SCREEN_MARGIN_RATE = new Vector2(0.15f, 0.4f);
        /// <summary>
        /// Each firework is scaled by this factor, rotated by this many degrees about the x axis,
        /// and given this many seconds in RunAndDespawn.
        /// </summary>
        private const float EFFECT_SCALE_FACTOR = 100f;
        private const float EFFECT_ROTATION_AMOUNT = -90f;
        private const float EFFECT_RUNNING_TIME = 5f;

        // 재화
        private EnumDictionary<ServerItemType, RectTransform> rewardItemTemplates = new EnumDictionary<ServerItemType, RectTransform>();
        /// <summary>
        /// Instantiated reward rows keyed by item type and filled by AddRewardItemView. AddOrUpdate
        /// means a repeated type keeps only its latest row. PlayItemFly animates exactly these
        /// rows.
        /// </summary>
        private EnumDictionary<ServerItemType, Transform> rewardItems = new EnumDictionary<ServerItemType, Transform>();

        // 캐릭터
        [Melvezo.SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;
        /// <summary>
        /// The dialog canvas is sorted one below the lower of this canvas and the status canvas;
        /// flying items end on one of the two.
        /// </summary>
        [Melvezo.SceneObject("UIRoot/TownMenuCanvas")]
        private Canvas menuCanvas;
        [Melvezo.SceneObject("UIRoot/PlayerStatusCanvas")]
        private Canvas statusCanvas;
        /// <summary>
        /// Converts random screen points into world positions for the fireworks.
        /// </summary>
        [Melvezo.SceneObject("UIRoot/Camera")]
        private Camera cameraUI;
        /// <summary>
        /// Created in SetupDialog; ShowCharacter, HideCharacter and CleanupDialog check it for null
        /// before use.
        /// </summary>
        private UICharacterEffect uiCharacterEffect;
        /// <summary>
        /// Sorting order the dialog canvas had before SetupDialog lowered it; CleanupDialog puts it
        /// back.
        /// </summary>
        private int originalSortingOrder;

        // 폭죽
        private List<FXPlayer> fxList = new List<FXPlayer>();
        /// <summary>
        /// Firework prefab paths; PlayEffect picks one at random for each burst.
        /// </summary>
        private List<string> fxPathList = new List<string>()
        {
            "FX/Prefab/Fx_firework_L_01_UI",
            "FX/Prefab/Fx_firework_S_01_UI",
            "FX/Prefab/Fx_firework_S_02_UI",
            "FX/Prefab/Fx_firework_S_03_UI",
        };

        // 코스튬
        private List<CostumeItemView> costumeViews = new List<CostumeItemView>();

        // UI
        private RectTransform titleTr;
        private RectTransform noticeTr;
        private RectTransform rewardTr;
        /// <summary>
        /// Active while the dialog animates in; ShowContents hides it once clicks are accepted, and
        /// OutAnimation shows it again.
        /// </summary>
        private RectTransform coverTr;

        // UI - Reward - Item
        private RectTransform itemContentTr;

        // UI - Reward - Costume
        private RectTransform costumeContentTr;
        private ScrollRect costumeScrollRect;

        // 실행 / 종료 코루틴
        private Chore titleChore;
        /// <summary>
        /// Handles for the concurrent animation coroutines. CleanupChore ends each one through
        /// Smart.Cleanup, which is what stops the endless firework loop.
        /// </summary>
        private Chore characterChore;
        private Chore rewardChore;
        private Chore effectChore;
        private Chore autoScrollChore;

        // 다이얼로그 활성화 여부
        private bool isClosable = false;

        public EpisodeClearDialog() { }
        public override string PrefabName => "UI/EpisodeClearDialog";

        /// <summary>
        /// Set by Show; ShowReward reads its Id, Coin, Item list, ChapterNum and EpisodeNum.
        /// </summary>
        public ClearRewardDB.RewardData Reward { get; protected set; }

        /// <summary>
        /// Runs the base setup first, then SetupDialog, which looks up children under Tr; always
        /// reports success.
        /// </summary>
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            // 1. 셋업
            SetupDialog();
            return true;
        }

        /// <summary>
        /// CleanupDialog runs before base.OnCleanup, so town input, canvas order and the Chores are
        /// restored or stopped first.
        /// </summary>
        protected override void OnCleanup()
        {
            // 1. 종료
            CleanupDialog();

            base.OnCleanup();
        }

        /// <summary>
        /// Any click closes the dialog, but only after isClosable is set. Clearing the flag before
        /// the fly animation makes clicks during the wait return at once instead of starting a
        /// second fly.
        /// </summary>
        [Handler]
        private IEnumerator Handler_Anywhere(InputAssistant.PointerClicked msg)
        {
            if (!isClosable)
                yield break;

            HapticModule.TriggerHaptic(HapticType.UI);

            // 중복 입력 방지
            isClosable = false;

            // 6. 아이템 이동
            yield return PlayItemFly();

            // 7. 종료
            Cancel(DialogCancelType.Cancel);
        }
        /// <summary>
        /// Ends only the auto-scroll Chore, so the costume list stays where the user started
        /// dragging.
        /// </summary>
        [Handler]
        private void Handler(StopAutoScrollCall call)
        {
            Smart.Cleanup(ref autoScrollChore);
        }

        public static EpisodeClearDialog Show(ClearRewardDB.RewardData reward, DialogOptions options = DialogOptions.AutoClose)
        {
            EpisodeClearDialog dlg = new EpisodeClearDialog() { Reward = reward, Options = options };
            DialogModule.Show(dlg);
            return dlg;
        }

        /// <summary>
        /// Hides the title, notice and reward panels so the Chores can reveal them one at a time.
        /// It then waits on ShowContents, which returns once the reward animation is done.
        /// </summary>
        protected override IEnumerator InAnimation()
        {
            SoundModule.PlaySound("EpisodeComplete_jingle");

            // 설정 초기화
            titleTr.SetActive(false);
            noticeTr.SetActive(false);
            rewardTr.SetActive(false);
            Tr.SetActive(true);

            // 다이얼로그 등장 치하 애니메이션
            yield return ShowContents();
        }

        /// <summary>
        /// After HideContents stops the Chores and hides the characters, deactivates the dialog,
        /// shows the cover again, destroys the item rows and releases the costume views.
        /// </summary>
        protected override IEnumerator OutAnimation()
        {
            yield return HideContents();
            Tr.SetActive(false);
            coverTr.SetActive(true);

            // UI 정리
            itemContentTr.ClearChildren();
            Smart.Cleanup(ref costumeViews);
        }

        private void SetupDialog()
        {
            SetStatusAndMenu();

            originalSortingOrder = canvas.sortingOrder;
            // For example, with status at 10 and menu at 12 the dialog gets 9, so both canvases
            // draw over it; fireworks use +1 and characters +2 on top of this value.
            canvas.sortingOrder = System.Math.Min(statusCanvas.sortingOrder, menuCanvas.sortingOrder) - 1;

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            // UI
            titleTr = Tr.FindChildByPath<RectTransform>("Title");

            // UI - Notice
            noticeTr = Tr.FindChildByPath<RectTransform>("Notice");

            // UI - Reward
            rewardTr = Tr.FindChildByPath<RectTransform>("Reward");
            coverTr = Tr.FindChildByPath<RectTransform>("Cover");

            // UI - Reward - Item
            rewardItemTemplates.Add(ServerItemType.Coin, Tr.FindChildByPath<RectTransform>("Reward/Coin"));
            rewardItemTemplates.Add(ServerItemType.BoosterRocketAndButterfly, Tr.FindChildByPath<RectTransform>("Reward/Booster_1"));
            rewardItemTemplates.Add(ServerItemType.BoosterBomb, Tr.FindChildByPath<RectTransform>("Reward/Booster_2"));
            rewardItemTemplates.Add(ServerItemType.BoosterCube, Tr.FindChildByPath<RectTransform>("Reward/Booster_3"));
            rewardItemTemplates.Add(ServerItemType.Eraser, Tr.FindChildByPath<RectTransform>("Reward/Eraser"));
            rewardItemTemplates.Add(ServerItemType.InfiniteHeart, Tr.FindChildByPath<RectTransform>("Reward/InfiniteHeart"));
            rewardItemTemplates.Add(ServerItemType.EventTicket, Tr.FindChildByPath<RectTransform>("Reward/EventTicket"));
            rewardItemTemplates.Add(ServerItemType.InfiniteBoosterRocketAndButterfly, Tr.FindChildByPath<RectTransform>("Reward/InfiniteBooster_1"));
            rewardItemTemplates.Add(ServerItemType.InfiniteBoosterBomb, Tr.FindChildByPath<RectTransform>("Reward/InfiniteBooster_2"));
            rewardItemTemplates.Add(ServerItemType.InfiniteBoosterCube, Tr.FindChildByPath<RectTransform>("Reward/InfiniteBooster_3"));

            // Parent under which AddRewardItemView places copies of the templates.
            itemContentTr = Tr.FindChildByPath<RectTransform>("Item/Content");

            // UI - Reward - Costume
            costumeContentTr = Tr.FindChildByPath<RectTransform>("Costume/Content");
            // ScrollRect whose horizontal position PlayAutoScroll drives.
            costumeScrollRect = Tr.FindChildByPath<ScrollRect>("Reward/Costume");
        }

        /// <summary>
        /// Reverses SetupDialog: restores town input and the canvas order, hides the panels,
        /// empties both content containers, and cleans up the character effect, the fireworks and
        /// the Chores.
        /// </summary>
        private void CleanupDialog()
        {
            RestoreStatusAndMenu();

            // 1. UI 상태 및 변수 정리
            titleTr.SetActive(false);
            noticeTr.SetActive(false);
            rewardTr.SetActive(false);
            itemContentTr.ClearChildren();
            costumeContentTr.ClearChildren();

            canvas.sortingOrder = originalSortingOrder;

            // 2. 닷처리
            if (uiCharacterEffect != null)
                uiCharacterEffect.Cleanup();

            // Every firework that PlayEffect spawned is stopped and cleaned up here.
            foreach (FXPlayer fxPlayer in fxList)
            {
                fxPlayer.Stop();
                fxPlayer.Cleanup();
            }

            CleanupChore();
        }

        /// <summary>
        /// Called from both HideContents and CleanupDialog.
        /// </summary>
        private void CleanupChore()
        {
            // 1. Chore 종료
            Smart.Cleanup(ref titleChore);
            Smart.Cleanup(ref characterChore);
            Smart.Cleanup(ref rewardChore);
            Smart.Cleanup(ref effectChore);
            Smart.Cleanup(ref autoScrollChore);
        }

        /// <summary>
        /// Hides the player status and turns off both status and town menu input. The menu call is
        /// tagged with this dialog's ToString so the restore call uses the same tag.
        /// </summary>
        private void SetStatusAndMenu()
        {
            // 타운 화면의 상호작용 비활성화
            new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();
            new PlayerStatus.SetEnableCall { Enable = false }.Dispatch();
            new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();
        }

        private void RestoreStatusAndMenu()
        {
            // 타운 화면 상호작용 활성화
            new PlayerStatus.SetEnableCall { Enable = true }.Dispatch();
            new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.All }.Dispatch();
        }

        /// <summary>
        /// Starts all four Chores together but waits only on the reward Chore. Title and character
        /// continue on their own, and fireworks repeat until CleanupChore.
        /// </summary>
        private IEnumerator ShowContents()
        {
            // 연출 동시 실행
            titleChore = Chore.Execute(ShowTitle);
            characterChore = Chore.Execute(ShowCharacter);
            rewardChore = Chore.Execute(ShowReward);
            effectChore = Chore.Execute(PlayEffect);

            // 보상 연출 대기
            yield return rewardChore;

            // 코스튬 스크롤 시작
            autoScrollChore = Chore.Execute(PlayAutoScroll);

            // 클릭이 가능하도록 설정
            isClosable = true;

            // The cover comes off and the notice appears at the same moment clicks become
            // accepted.
            coverTr.SetActive(false);
            noticeTr.SetActive(true);
        }

        private IEnumerator HideContents()
        {
            yield return WaitFor.GameSeconds(DIALOG_OUT_DURATION);
            // 모든 코루틴 종료
            CleanupChore();

            HideCharacter();

            // 축하 다이얼로그 원본 크기로 복구
            Tr.localScale = Vector3.one;
        }

        /// <summary>
        /// Waits for the Shown message before sending the success animation, so the motion targets
        /// characters that are already displayed. Sorting at +2 puts them above the fireworks at
        /// +1.
        /// </summary>
        private IEnumerator ShowCharacter()
        {
            if (uiCharacterEffect != null)
            {
                // 캐릭터 활성화 대기
                yield return WaitFor.GameSeconds(CHARACTER_ANIMATION_DELAY);

                // 캐릭터 준비
                new UICharacterEffect.Show { SortingOrder = canvas.sortingOrder + 2 }.Dispatch();
                yield return WaitFor.Message<UICharacterEffect.Shown>();

                // 캐릭터 성공 모션
                new UICharacterEffect.Animation
                {
                    LeftCharacter = CharacterAnimation.AnimType.Success,
                    RightCharacter = CharacterAnimation.AnimType.Success
                }.Dispatch();
            }
        }

        private void HideCharacter()
        {
            if (uiCharacterEffect == null)
                return;

            new UICharacterEffect.Hide().Dispatch();
        }

        /// <summary>
        /// Activates the title before tweening so the scale animation is visible.
        /// </summary>
        private IEnumerator ShowTitle()
        {
            titleTr.SetActive(true);

            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                RectTr = titleTr,
                ScaleFrom = TITLE_START_SCALE,
                ScaleTo = Vector3.one,
                Duration = TITLE_ANIMATION_DURATION,
            });
        }

        /// <summary>
        /// With an empty Id this returns at once: rewardTr stays hidden and ShowContents goes
        /// straight on to allow closing. Otherwise it builds the item rows and costume views first,
        /// then pops in the whole reward panel.
        /// </summary>
        private IEnumerator ShowReward()
        {
            // 보상 Table에서 Reward 찾기
            if (Reward.Id.IsNullOrEmpty())
                yield break;

            // 재화 아이템 표시
            if (0 < Reward.Coin)
                AddRewardItemView(ServerItemType.Coin, string.Format(REWARD_COIN_COUNT_TEXT, Reward.Coin));
            // Time-limited counts are read as minutes, so 90 becomes 1h30m in short localized
            // form; other items show "x" plus the count.
            if (0 < Reward.Item.Count)
            {
                foreach (var item in Reward.Item)
                {
                    if (item.Type.IsTimeLimited())
                        AddRewardItemView(item.Type, I18N.GetLocalizedTimeSpanShort(TimeSpan.FromMinutes(item.Count)));
                    else
                        AddRewardItemView(item.Type, string.Format(REWARD_BOOSTER_COUNT_TEXT, item.Count));
                }
            }

            // 코스튬 아이템 표시
            foreach (var line in CostumeTimeline.Items)
            {
                // 이번 Episode에서 해금하는 코스튬만 표시
                QuestRow quest = GameDB.QuestTable[line.QuestId];
                // Only costumes whose quest belongs to this reward's chapter and episode are
                // listed.
                if (quest.ChapterNum != Reward.ChapterNum || quest.EpisodeNum != Reward.EpisodeNum)
                    continue;

                // 영구 소유가 불가능한 캐릭터는 표시하지 않는다
                CharacterRow character = GameDB.CharacterTable[line.Item.CharacterId];
                // Characters flagged CostumeShareable are skipped.
                if (character.Specialty.HasFlag(CharacterSpecialty.CostumeShareable))
                    continue;

                // 남/여 체형이 아닌 캐릭터는 스킵
                SpineRow spine = SpineDB.GetRow(character.Spine);
                // Only Male or Female body types pass.
                if (spine.Info.BodyType != BodyType.Male && spine.Info.BodyType != BodyType.Female)
                    continue;

                // 코스튬 교체 불가능한 캐릭터는 표시하지 않는다
                CostumeItemType costumeType = line.Item.ItemType;
                // Jackets and pants are dropped if their part is Exclusive. Cosmetics are dropped
                // if their hair or accessory part exists and is Exclusive. Any other costume type
                // passes without a check.
                if (costumeType == CostumeItemType.Jacket || costumeType == CostumeItemType.Pants)
                {
                    CharacterPartsRow parts = GameDB.CharacterPartsTable[line.Item.CostumeId];
                    if (parts.Specialty.HasFlag(PartsSpecialty.Exclusive))
                        continue;
                }
                else if (costumeType == CostumeItemType.Cosmetic)
                {
                    CosmeticInfo cosmeticInfo = spine.GetCosmeticInfo(line.Item.CostumeId);
                    CharacterPartsRow hairParts = GameDB.CharacterPartsTable[cosmeticInfo.Hair];
                    if (hairParts != null && hairParts.Specialty.HasFlag(PartsSpecialty.Exclusive))
                        continue;

                    CharacterPartsRow accessoryParts = GameDB.CharacterPartsTable[cosmeticInfo.Accessory];
                    if (accessoryParts != null && accessoryParts.Specialty.HasFlag(PartsSpecialty.Exclusive))
                        continue;
                }

                // Spawned under the costume container in the Collected state and tracked in
                // costumeViews so OutAnimation can release it.
                var costumeView = EntityPool<CostumeItemView>.Spawn(costumeContentTr, line.Item, CostumeState.Collected);
                costumeView.Receiver = this;
                costumeViews.Add(costumeView);
            }

            // 보상 아이템 표시 대기
            yield return WaitFor.GameSeconds(REWARD_ANIMATION_DELAY);

            // Activated only after the delay, so the panel appears at its start scale.
            rewardTr.SetActive(true);

            // Reward 아이템 등장 애니메이션
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                RectTr = rewardTr,
                ScaleFrom = REWARD_START_SCALE,
                ScaleTo = Vector3.one,
                Duration = REWARD_ANIMATION_DURATION,
            });
        }

        /// <summary>
        /// Moves the list linearly from 0 to 1 over AUTO_SCROLLING_DURATION using Unity frame time,
        /// updating every frame; at 1.25 s the position is 0.5.
        /// </summary>
        private IEnumerator PlayAutoScroll()
        {
            var tracker = TimeTracker.Create(AUTO_SCROLLING_DURATION, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                float t = Easing.Linear(tracker.IntervalRate01);
                costumeScrollRect.horizontalNormalizedPosition = Mathf.Lerp(0f, 1f, t);

                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Loops until its Chore is cleaned up. Each pass spawns one random firework at a random
        /// spot and then waits a random 0.1–1.5 s.
        /// </summary>
        private IEnumerator PlayEffect()
        {
            // 폭죽 이펙트를 랜덤 간격으로 반복 재생
            while (true)
            {
                // 폭죽 사운드 재생
                SoundModule.PlaySound("Effect_FireworkExplode");

                // 폭죽의 경로와 위치를 랜덤으로 뽑는다
                string fxPath = fxPathList[UnityEngine.Random.Range(0, fxPathList.Count)];
                Vector2 screenPoint = GetRandomScreenPosition(EFFECT_SCREEN_MARGIN_RATE);

                // 폭죽 연출 시작
                Vector3 worldPoint = cameraUI.ScreenToWorldPoint(screenPoint);
                FXPlayer fx = FXPlayer.Spawn(fxPath, worldPoint);

                // Reparents while keeping the world position, tilts the effect by -90 degrees
                // about x, and sorts it one above the dialog canvas.
                fx.Fx.SetParent(canvas.transform, true);
                fx.Fx.Rotate(Vector3.right, EFFECT_ROTATION_AMOUNT);
                fx.SetSortingOrder(canvas.sortingOrder + 1);
                fx.SetScale(EFFECT_SCALE_FACTOR);
                fx.RunAndDespawn(EFFECT_RUNNING_TIME);

                fxList.Add(fx);

                // 잠시 대기
                yield return WaitFor.Seconds(UnityEngine.Random.Range(0.1f, 1.5f));
            }
        }

        /// <summary>
        /// Builds one fly entry for each row in rewardItems. Its end callback hides the row and,
        /// for coins, hearts and event tickets, turns on track mode in the matching status entity.
        /// Item-type entries fly to the menu canvas and all others to the status canvas; an
        /// unrecognized type gets no callback.
        /// </summary>
        private IEnumerator PlayItemFly()
        {
            var itemFlyDataList = new List<TownUtility.ItemFlyData>();

            // 보상 아이템 참조로 실행할 함수 정의
            foreach (var item in rewardItems)
            {
                TownUtility.ItemFlyType flyType = TownUtility.GetItemFlyTypeFromItemType(item.Key);
                Action onEnd = flyType switch
                {
                    TownUtility.ItemFlyType.Coin => () =>
                    {
                        item.Value.SetActive(false);
                        EntitySystem.Get<CoinStatus>().SetTrackMode(true);
                    },
                    TownUtility.ItemFlyType.Heart => () =>
                    {
                        item.Value.SetActive(false);
                        EntitySystem.Get<HeartStatus>().SetTrackMode(true);
                    },
                    TownUtility.ItemFlyType.Item => () => item.Value.SetActive(false),
                    TownUtility.ItemFlyType.EventTicket => () =>
                    {
                        item.Value.SetActive(false);
                        EntitySystem.Get<EventTicketStatus>().SetTrackMode(true);
                    },
                    _ => null,
                };

                itemFlyDataList.Add(new TownUtility.ItemFlyData
                {
                    Type = flyType,
                    Tr = item.Value,
                    CanvasTr = flyType == TownUtility.ItemFlyType.Item ? menuCanvas.transform : statusCanvas.transform,
                    FuncOnEnd = onEnd,
                });
            }
            // Chore로 Fly 애니메이션 남은 시간 계산 후 이동
            yield return TownUtility.ItemFlyChore(itemFlyDataList, 0.5f);

            // 0.3초 더 대기 후 종료
            yield return WaitFor.GameSeconds(0.3f);
        }

        /// <summary>
        /// Screen size is divided by the canvas scale factor before margins are applied; with a
        /// 2000-wide screen at scale 2 and margin 0.15, x falls in 150..850.
        /// </summary>
        private Vector2 GetRandomScreenPosition(Vector2 marginRate)
        {
            Vector2 screenSize = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
            float marginX = screenSize.x * marginRate.x;
            float marginY = screenSize.y * marginRate.y;

            return new Vector2(
                UnityEngine.Random.Range(marginX, screenSize.x - marginX),
                UnityEngine.Random.Range(marginY, screenSize.y - marginY));
        }

        /// <summary>
        /// Types without a template are logged and skipped, so they get no row and no fly
        /// animation. Otherwise the template is copied under itemContentTr, and the copy's "Value"
        /// text is set and shown while the template stays untouched.
        /// </summary>
        private void AddRewardItemView(ServerItemType type, string text)
        {
            if (!rewardItemTemplates.ContainsKey(type))
            {
                UnityEngine.Debug.LogError("UI에 표시할 수 없는 아이템 타입 입니다, type = " + type);
                return;
            }

            // UI 생성 및 표시
            GameObject rewardTemplate = rewardItemTemplates[type].gameObject;
            GameObject itemObject = UnityEngine.Object.Instantiate(rewardTemplate, itemContentTr);

            Text itemText = itemObject.FindChildByName<Text>("Value");
            itemText.SetText(text);
            itemObject.SetActive(true);

            // 캐시 추가
            rewardItems.AddOrUpdate(type, itemObject.transform);
        }
    }
}
