/*
 * Batch auto-play runner. Setup builds a queue of stage-file and tier tests, writes the CSV
 * header, enables auto-play with the configured time scale and starts the first test. A test ends
 * through NextTest, ShuffleFailed or the stuck check in Update, and Record writes at most one row
 * per test. When the queue is empty, Finish writes the CSV under persistentDataPath, clears the
 * static state and restores normal auto-play and time scale.
 */
using System.Collections.Generic;
using System.IO;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 일괄 자동 플레이(배치 모드): 스테이지 파일과 난이도 조합을 정해진 횟수만큼 자동으로 플레이하고,
    /// 클리어에 든 행동 수를 CSV로 남긴다.
    /// </summary>
    public class Scouter : Module
    {
        const string RESULT_FILE = "ScouterResult.csv";

        public class BatchModeStarted : MessageBase
        {
        }

        class Test
        {
            public string StageFile;
            public string Tier;
        }

        /// <summary>
        /// At most one Scouter is treated as running, and IsActive and CheckPlayScouter read this
        /// field.
        /// </summary>
        static Scouter running;

        public static string CurrentDifficulty { get; private set; }

        public static bool IsActive() => running != null;

        Queue<Test> tests = new Queue<Test>();
        Test current;
        CSVWriter results = new CSVWriter();
        int frameCount;
        int lastActionCount;

        public bool CheckPlayScouter() => running == this;

        public void Setup(int playCount, List<string> stageFiles, List<string> tiers, params object[] unused)
        {
            // File-major order: 2 files, 3 tiers and a play count of 5 queue 30 tests, all 15 for
            // the first file before the second. Trailing params are ignored.
            tests.Clear();
            foreach (var file in stageFiles)
                foreach (var tier in tiers)
                    for (int i = 0; i < playCount; ++i)
                        tests.Enqueue(new Test { StageFile = file, Tier = tier });

            results.CleanUp();
            // Column titles in the same order as the fields Record writes.
            results.AddLine("Stage");
            results.AddLine("Difficulty");
            results.AddLine("ActionCount");
            results.AddLine("Result");

            running = this;
            ScouterOptions.EnableAutoPlay = true;
            Time.timeScale = ScouterOptions.TimeMultifly;
            new BatchModeStarted().Dispatch();
            StartNext();
        }

        /// <summary>
        /// 스테이지가 끝났다: 결과를 남기고 다음 시험을 시작한다
        /// </summary>
        public void NextTest(int actionCount)
        {
            // The outcome comes from the current Stage's Success flag.
            Record(actionCount, EntitySystem.Get<Stage>().Success ? "Clear" : "Fail");
            StartNext();
        }

        /// <summary>
        /// 셔플로도 움직일 수 있는 판을 만들지 못했다
        /// </summary>
        public void ShuffleFailed()
        {
            // Records a failure with zero actions, then force-finishes the stage. If NextTest
            // follows for the same stage, its Record finds current null and writes nothing.
            Record(0, "ShuffleFailed");
            new Stage.DevForceFinish { Success = false }.Dispatch();
        }

        /// <summary>
        /// <see cref="ScouterOptions.FrameLimit"/> 프레임마다 행동 수를 비교해 멈춘 시험은 끝낸다
        /// </summary>
        public override void Update()
        {
            // Counts frames only while a test runs and checks once every FrameLimit frames, e.g. a
            // limit of 600 means one check per 600 frames.
            if (current == null || ++frameCount < ScouterOptions.FrameLimit)
                return;
            frameCount = 0;
            var stage = EntitySystem.Get<Stage>();
            // An unchanged action count since the last check means the test is stuck. The first
            // check compares against -1, so it never fires for a stage that has real counts.
            if (stage != null && stage.ActionCount == lastActionCount)
            {
                Record(stage.ActionCount, "Stuck");
                new Stage.DevForceFinish { Success = false }.Dispatch();
            }
            lastActionCount = stage != null ? stage.ActionCount : -1;
        }

        void Record(int actionCount, string result)
        {
            // A null current means this test is already recorded, so later outcomes are dropped.
            if (current == null)
                return;
            results.AddSet(new List<string> { current.StageFile, current.Tier, actionCount.ToString(), result });
            current = null;
        }

        void StartNext()
        {
            if (tests.Count == 0)
            {
                Finish();
                return;
            }

            current = tests.Dequeue();
            // Resets the stuck detector for the new test.
            frameCount = 0;
            lastActionCount = -1;
            CurrentDifficulty = current.Tier;
            new AppStateModule.StartStageCall
            {
                PlayInfo = new StagePlayInfo { StageFileName = current.StageFile },
                SkipPrepareDialog = true,
            }.Dispatch();
        }

        void Finish()
        {
            // Written only once, after every queued test has ended.
            results.Write(Path.Combine(Application.persistentDataPath, RESULT_FILE));
            running = null;
            CurrentDifficulty = null;
            ScouterOptions.EnableAutoPlay = false;
            Time.timeScale = 1f;
        }
    }
}
