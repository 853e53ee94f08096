/*
 * Keeps a persistent difficulty level in BasicStorage, maps it to a tier id from
 * GameDB.DifficultyTable, and uses that tier's DifficultyDataTable row to weight tile colour
 * picks. Setup lowers the stored level for idle time, then for a recent purchase and for the first
 * play of the day, and builds a weight table for the current usable colour count. Turn starts
 * switch the bias on at a random turn and may raise the tier once when objectives lag. Objective
 * changes switch it off past a progress threshold. Stage finish resets or lowers the stored level
 * and saves it, and GetRandomColor reads the weights through GetRandomIndex.
 */
using Melvezo;
using System;
using System.Collections.Generic;
using MT.Model;
using UnityEngine;

namespace MT
{
    public class DifficultyController : ResettableEntity
    {
        [Injection]
        private StageData stageData;
        [Injection]
        private TurnCounter turnCounter;
        [Injection]
        private TileCounter tileCounter;
        [Injection]
        private TimeModule timeModule;

        /// <summary>
        /// 난이도 테이블
        /// </summary>
        private float[] table;
        /// <summary>
        /// total은 조건에 따라 매번 갱신되므로 타입에 휘둘리지 않도록 float로 유지
        /// 액수는 작지만 정밀도가 중요한 내용이 아니므로 괜찮다 생각
        /// </summary>
        private float total;

        /// <summary>
        /// 난이도 컨트롤러 어시스트 체크
        /// </summary>
        private bool assistChecked;

        /// <summary>
        /// 컨트롤러 사용 유무
        /// </summary>
        private bool isDisabled;

        /// <summary>
        /// 컨트롤러 동작 여부
        /// </summary>
        private bool isActive;

        /// <summary>
        /// 스테이지 완료 여부
        /// </summary>
        private bool isFinished;

        /// <summary>
        /// 컨트롤러가 발동 되는 턴 수
        /// </summary>
        private int activeTurn;

        /// <summary>
        /// Level after the idle-time, purchase and first-play reductions, clamped to 1..100; set
        /// once per setup, while finish handling writes BasicStorage.DifficultyLevel instead.
        /// </summary>
        public int DifficultyLevel { get; private set; }
        /// <summary>
        /// Tier id; the mid-stage assist can move it to another row, after which it no longer
        /// matches DifficultyLevel.
        /// </summary>
        public string DifficultyName { get; private set; }
        /// <summary>
        /// Null when no row matches both the tier and the usable colour count; the weight table
        /// then falls back to an even split.
        /// </summary>
        public DifficultyDataRow DifficultyData { get; private set; }
        /// <summary>
        /// Scratch list reused by each GetRandomColor call, cleared before refilling.
        /// </summary>
        private List<TileColor> colorListTemp = new List<TileColor>();

        protected override bool OnSetup()
        {
            //접속 일자/시간에 따른 보정
            UpdateDifficultyLevel();
            // Must follow UpdateDifficultyLevel, because that call writes the idle-time reduction
            // into BasicStorage.DifficultyLevel, which GetDifficultyLevel reads.
            DifficultyLevel = GetDifficultyLevel();
            // Any group other than "Main", or the stage flag, disables turn activation and the
            // assist.
            isDisabled = stageData.PlayInfo.Group != "Main" || stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.DisableDifficultyController);
            if(!Scouter.IsActive()) Debug.Log(isDisabled ? "컨트롤러 사용안함" : "컨트롤러 사용함");
            isActive = false;
            isFinished = false;
            // The int overload of Random.Range excludes its maximum, so the +1 makes it inclusive;
            // with min 5 and max 8 the bias starts on turn 5, 6, 7 or 8.
            activeTurn = UnityEngine.Random.Range(DifficultyOptions.ControlStartTurnMin, DifficultyOptions.ControlStartTurnMax + 1);
            DifficultyName = GetDifficultyName(DifficultyLevel);
            // Needs DifficultyName from the line above to find its data row.
            UpdateDifficultyData();
            return true;
        }

        /// <summary>
        /// Only the weight table, its sum and the assist flag are cleared here; the other flags are
        /// reset in OnSetup.
        /// </summary>
        protected override void OnCleanup()
        {
            table = null;
            total = 0;
            assistChecked = false;
        }

        [Handler]
        void Handler(TurnCounter.TurnStart msg)
        {
            if (isDisabled)
                return;
            //컨트롤러 동작 타이밍 판정
            if (turnCounter.CurrentTurn == activeTurn)
            {
                if (!Scouter.IsActive()) Debug.Log("컨트롤러 활성화");
                isActive = true;
            }

            //중반 어시스트 판정
            if (!assistChecked)
            {
                // Turn progress against the action limit; turn 12 of 20 gives 0.6.
                Single progress = (Single)turnCounter.CurrentTurn / stageData.MaxActionCount;
                if (progress > DifficultyOptions.AssistCheck)
                {
                    // Set before the objective check, so the assist is evaluated at most once per
                    // setup even when objectives are on track.
                    assistChecked = true;
                    Single objProgress = GetObjectiveProgress();
                    if (objProgress < DifficultyOptions.AssistProgress)
                    {
                        // Rows are in whatever order the table holds; after GetDifficultyName's
                        // in-place sort they run from highest From to lowest.
                        List<DifficultyRow> list = GameDB.DifficultyTable.Rows;
                        Int32 nowIndex = 0;
                        for (Int32 i = 0; i < list.Count; i++)
                        {
                            nowIndex = i;
                            // If no row matches, the loop ends with nowIndex on the last row.
                            if (list[i].Id == DifficultyName) break;
                        }
                        // Clamped to the last row; with nowIndex 3, a step of 2 and 5 rows, min(5,
                        // 4) gives 4.
                        Int32 nextIndex = Mathf.Min(nowIndex + DifficultyOptions.AssistTierStep, list.Count - 1);
                        String nextTier = list[nextIndex].Id;

                        Debug.LogFormat("컨트롤러 어시스트 Tier {0} -> {1}", DifficultyName, nextTier);
                        DifficultyName = nextTier;
                        // Rebuilds the weights for the new tier and dispatches Changed.
                        UpdateDifficultyData();
                    }
                }
            }
        }

        [Handler]
        void Handler(Objective.Changed msg)
        {
            if (!isActive)
                return;
            //진행률에 따른 종료
            Single prog = GetObjectiveProgress();
            if (prog > DifficultyOptions.ControlCutByProgress)
            {
                if (!Scouter.IsActive()) Debug.Log("진행률에 의한 컨트롤러 중지");
                isActive = false;
                // Clearing activeTurn keeps later turn starts from switching the bias back on.
                activeTurn = 0;
            }
        }

        [Handler]
        void Handler(Stage.ActionCountChanged msg)
        {
            // Ignored once the stage has finished and for a zero action count.
            if (isFinished || msg.ActionCount == 0)
                return;

			//모든 플레이가 시간에 영향을 준다.
			BasicStorage.LastPlayTime = timeModule.ClockTime;
			BasicStorage.StageBonusType = BonusType.None;
			StorageModule.Save<BasicStorage>();
        }

        [Handler]
        void Handler(StageFinishDirect.StageTotallyFinished msg)
        {
            var boosted = false;

            if (msg.FinishType == FinishType.Success)
            {
                if (!Scouter.IsActive()) Debug.Log("스테이지 클리어에 의한 컨트롤러 중지 / Level 초기화");
                isActive = false;
                activeTurn = 0;
                isFinished = true;

                // On success the level restarts from the default, less a penalty set by the try
                // count: 40 or more gives -40, 30 to 39 gives -20, 20 to 29 gives -10; a default
                // of 50 with 35 tries gives 30, floored at 1.
                var initLevel = DifficultyOptions.DefaultLevel;

                if (BasicStorage.LevelTryCount >= 40)
                    initLevel -= 40;
                else if (BasicStorage.LevelTryCount >= 30)
                    initLevel -= 20;
                else if (BasicStorage.LevelTryCount >= 20)
                    initLevel -= 10;

                BasicStorage.DifficultyLevel = Mathf.Max(initLevel, 1);
                BasicStorage.LevelTryCount = 0;
            }
            else if (msg.FinishType == FinishType.Giveup)
            {
                // A give-up lowers the level only when the stage is flagged or enough of the
                // action limit was used.
                var always = stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.AlwaysDifficultyLevelDown);
                if (always)
                {
                    boosted = true;
                }
                else
                {
                    var stage = EntitySystem.Get<Stage>();
                    // Clamp01 keeps the ratio in 0..1 even if the action count exceeds the limit.
                    var progress = Mathf.Clamp01((Single)stage.ActionCount /
                        stageData.MaxActionCount);

                    if (progress >= DifficultyOptions.AllowDifficultyLevelProgressWhenGiveUp)
                        boosted = true;
                }
            }
            else if (msg.FinishType == FinishType.Fail)
            {
                boosted = true;
            }

            //계산
            if (boosted)
            {
                var isOnEnableDifficultyLevelBoost = stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.EnableDifficultyLevelBoost);
                var isOnEnableDifficultyLevelBoost2 = stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.EnableDifficultyLevelBoost2);
                var isDifficultStage = stageData.PlayInfo.IsDifficultStage();
                int delta;

                // Boost2 is checked first, so it wins when both boost flags are set.
                if (isOnEnableDifficultyLevelBoost2)
                    delta = DifficultyOptions.DifficultyLevelDeltaBoost2;
                else if (isOnEnableDifficultyLevelBoost)
                    delta = DifficultyOptions.DifficultyLevelDeltaBoost;
                else if (isDifficultStage)
                    delta = DifficultyOptions.DifficultyLevelDeltaOnDifficultLevel;
                else
                    delta = DifficultyOptions.DifficultyLevelDelta;

                Debug.LogFormat("Level 조정 -{0} (boost={1})", delta, isOnEnableDifficultyLevelBoost);
                // Floored at 1; level 5 with delta 10 gives 1. The try count grows for each
                // lowering and is cleared on success.
                BasicStorage.DifficultyLevel = Mathf.Max(BasicStorage.DifficultyLevel - delta, 1);
                BasicStorage.LevelTryCount += 1;
            }

            // Saved at once for every finish type, even when nothing changed.
            StorageModule.SaveNow<BasicStorage>();
        }

        [Handler]
        void Handler(StageData.UsableColorChanged msg)
        {
            // The table length equals the usable colour count, so a colour change needs a rebuild.
            UpdateDifficultyData();
        }

        [Handler]
        void Handler(TileCounter.BombCountChanged msg)
        {
            // Logs when the bomb count first rises above the limit and when it drops back to it;
            // the pause itself is the bomb check in GetRandomColor.
            if (DifficultyData != null && DifficultyData.BombLimit > 0)
            {
                if (msg.BombCount > msg.PrevBombCount && msg.BombCount == DifficultyData.BombLimit + 1 && isActive)
                    Debug.Log("폭탄 수에 의한 컨트롤러 일시중지");

                if (msg.BombCount < msg.PrevBombCount && msg.BombCount == DifficultyData.BombLimit && isActive)
                    Debug.Log("폭탄 수에 의한 컨트롤러 일시중지 해제");
            }
        }

        public TileColor GetRandomColor()
        {
            if (isActive)
            {
                // A BombLimit below 1 means no limit; with a limit, picks are biased only while
                // the bomb count is within it, else the stage's own random pick is used.
                if (DifficultyData == null || DifficultyData.BombLimit < 1 || tileCounter.BombCount <= DifficultyData.BombLimit)
                {
                    colorListTemp.Clear();
                    for (int i = 0; i < stageData.UsableColorCount; i++)
                        colorListTemp.Add(tileCounter.GetColor(i));

                    // Colours of unfinished colour objectives are moved to the front in objective
                    // order, so the first weights apply to them. With [R, G, B] and objectives for
                    // B then G, B swaps with R to give [B, G, R], and G is already at index 1.
                    int insertIndex = 0;
                    foreach (Objective objective in EntitySystem.Enumerable<Objective>())
                    {
                        ColorObjective colorObjective = objective as ColorObjective;
                        if (colorObjective == null)
                            continue;
                        if (colorObjective.IsCompleted)
                            continue;
                        int currentIndex = colorListTemp.IndexOf(colorObjective.ObjectiveColor);
                        // IndexOf gives -1 when the colour is not usable, so nothing moves, but
                        // insertIndex still advances.
                        if (currentIndex > insertIndex)
                        {
                            colorListTemp[currentIndex] = colorListTemp[insertIndex];
                            colorListTemp[insertIndex] = colorObjective.ObjectiveColor;
                        }
                        insertIndex++;
                    }
                    return colorListTemp[GetRandomIndex()];
                }
            }

            return stageData.RandomPickUsableTileColor();
        }

        /// <summary>
        /// Scouter mode returns its own tier. Otherwise the shared rows are sorted in place by
        /// From, descending, and the first row whose From..To range holds the level wins; null if
        /// none does.
        /// </summary>
        public static string GetDifficultyName(int difficultyLevel)
        {
            if(Scouter.IsActive())
                return Scouter.CurrentDifficulty;

            int maxIndex = GameDB.DifficultyTable.Rows.Count - 1;
            // From stage 100 on, the last row (lowest From) cannot be returned; a match on it
            // gives the row before.
            if (SyncResources.StageNumber >= 100)
                maxIndex -= 1;
            GameDB.DifficultyTable.Rows.Sort((rowA, rowB) => rowB.From.CompareTo(rowA.From));
            for (int i = 0; i < GameDB.DifficultyTable.Rows.Count; i++)
            {
                DifficultyRow row = GameDB.DifficultyTable.Rows[i];
                if (row.From <= difficultyLevel && difficultyLevel <= row.To)
                {
                    // With 5 rows and stage 120, maxIndex is 3, so a match at i = 4 returns row
                    // 3's Id.
                    int rowIndex = Mathf.Clamp(i, 0, maxIndex);
                    return GameDB.DifficultyTable.Rows[rowIndex].Id;
                }
            }
            return null;
        }

        private void UpdateDifficultyLevel()
        {
            if (Scouter.IsActive())
                return;

            // Idle time is counted from the later of the last play and the last adjustment, so the
            // same idle hours are not deducted twice.
            DateTime lastUpdateTime = BasicStorage.LastPlayTime > BasicStorage.DifficultyUpdateTime
                ? BasicStorage.LastPlayTime
                : BasicStorage.DifficultyUpdateTime;

            if (stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.DisableDifficultyAdjustRule))
            {
                Debug.Log("DisableDifficultyAdjustRule 옵션으로 시간 보정 스킵");
            }
            else
            {
                //마지막 플레이로부터 경과한 시간 수
                Int32 hours = (Int32)(timeModule.ClockTime - lastUpdateTime).TotalHours;

                //레벨 차감 조건 없으면 패스
                if (BasicStorage.DifficultyLevel <= 30 || hours <= 24)
                {
                    Debug.Log("시간 보정 조건 충족되지 않음");
                }
                else
                {
                    //마지막 플레이로부터 24시간 초과시 초과한 1시간에 1레벨씩 차감
                    //최저 30레벨
                    Int32 level = BasicStorage.DifficultyLevel;
                    // One level per hour past 24, only when the level is above 30; level 60 after
                    // 30 hours becomes 54, and level 35 after 40 hours stops at 30.
                    level -= hours - 24;
                    level = Mathf.Max(level, 30);

                    //난이도 갱신
                    BasicStorage.DifficultyLevel = level;
                    Debug.Log("시간 보정 적용");
                }
            }

            //저장
            BasicStorage.DifficultyUpdateTime = timeModule.ClockTime;
            // The update time is stored even when no reduction applied.
            StorageModule.Save<BasicStorage>();
        }

        private Int32 GetDifficultyLevel()
        {
            if (stageData.PlayInfo.Specialty.HasFlag(StageSpecialty.DisableDifficultyAdjustRule))
            {
                Debug.Log("DisableDifficultyAdjustRule 옵션으로 특별 보정 스킵");
                return BasicStorage.DifficultyLevel;
            }

            Int32 level = BasicStorage.DifficultyLevel;
            // The day is taken to start at 06:00 on the current clock date.
            var todayStart = timeModule.ClockTime.Date.AddHours(6.0f);

            if (BasicStorage.LastPlayTime < BasicStorage.LastBillingTime)
            {
                Debug.Log("구매 후 첫 플레이 보정");
                // The two reductions stack: level 50 with a purchase since the last play and a
                // first play today gives 10, clamped to 1..100.
                level -= 20;
            }

            if (BasicStorage.LastPlayTime < todayStart)
            {
                if (!Scouter.IsActive()) Debug.Log("오늘 첫 플레이 보정");
                level -= 20;
            }

            return Mathf.Clamp(level, 1, 100);
        }

        /// <summary>
        /// Returns the first row matching both the tier name and the colour count.
        /// </summary>
        private DifficultyDataRow GetDifficultyData(String difficultyName, Int32 colorCount)
        {
            foreach (DifficultyDataRow row in GameDB.DifficultyDataTable.Rows)
            {
                if (row.Difficulty == difficultyName && row.ColorCount == colorCount)
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Indexes 0..5 map to the six colour weight columns; any other index logs an error and
        /// weighs 0.
        /// </summary>
        private Single GetProb(DifficultyDataRow row, Int32 index)
        {
            switch (index)
            {
                case 0: return row.Color1;
                case 1: return row.Color2;
                case 2: return row.Color3;
                case 3: return row.Color4;
                case 4: return row.Color5;
                case 5: return row.Color6;
                default:
                    Debug.LogErrorFormat("DifficultyRow의 Color 범위를 초과했습니다. {0} {1}", row.Id, index);
                    return 0.0f;
            }
        }

        private Int32 GetRandomIndex()
        {
            // Weighted draw: with weights [50, 30, 20] and a draw of 65, the running sums 50 and
            // 80 return index 1.
            Single randomValue = UnityEngine.Random.Range(0.0f, total);
            Single totalProb = 0;
            for (int i = 0; i < table.Length; i++)
            {
                totalProb += table[i];
                if (randomValue < totalProb)
                    return i;
            }

            // Reached only when the draw is not below the final sum, as when it lands exactly on
            // total.
            return table.Length - 1;
        }

        private Single GetObjectiveProgress()
        {
            Single progress = 0.0f;
            foreach (Objective objective in EntitySystem.Enumerable<Objective>())
            {
                progress += Mathf.Clamp01(objective.Progress);
            }

            // Average of the objectives' progress, each clamped to 0..1.
            return progress / EntitySystem.Count<Objective>();
        }

        private void UpdateDifficultyData()
        {
            Int32 usableColorCount = stageData.UsableColorCount;
            DifficultyData = GetDifficultyData(DifficultyName, usableColorCount);
            if (DifficultyData == null)
                Debug.LogErrorFormat("난이도에 대한 정보가 없습니다. {0} {1}", DifficultyName, usableColorCount);

            // Weights follow the usable colour order; without a data row each gets an equal share,
            // 25 each for 4 colours.
            table = new float[usableColorCount];
            total = 0;
            for (int i = 0; i < usableColorCount; i++)
            {
                Single prob = DifficultyData != null
                    ? GetProb(DifficultyData, i)
                    : 100.0f / usableColorCount;
                table[i] = prob;
                total += prob;
            }

            // Dispatched after every rebuild, including the one in OnSetup.
            new Changed().Dispatch();
        }

        public class Changed : MessageBase
        {
        }
    }
}
