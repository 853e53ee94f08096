/*
 * Plays an idle hint that ripples tiles along the gravity flow. When deployment finishes,
 * SetupWaveData precomputes waves for each scene: breadth-first steps outward from that scene's
 * generators, following each cell's Next and diagonal targets from Gravity. PlayChore counts idle
 * time and dispatches Play after five quiet seconds. The Play handler then starts PlayWaveOnce,
 * which walks the current scene's waves 0.1 game seconds apart and calls PlayWave on suitable
 * tiles. Stability, entry, tutorial and scene-index messages feed the flags the timer checks.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class GravityWave : ResettableEntity
    {
        [Injection] Gravity gravity;
        [Injection] Grid grid;
        [Injection] StageData stageData;
        [Injection] StageTutorial stageTutorial;

        public class Play : MessageBase
        {
        }

        /// <summary>
        /// playOnceChore is set while a wave plays and cleared by PlayWaveOnce at its end; the Play
        /// handler and the timer both read it as a busy flag.
        /// </summary>
        [Managed] Chore playChore;
        [Managed] Chore playOnceChore;

        int currentSceneIndex;
        float timer;
        bool isStageStable;
        bool isStageEntered;

        /// <summary>
        /// Indexed by scene, then wave step; each wave maps a cell to the gravity direction passed
        /// to PlayWave.
        /// </summary>
        List<List<Dictionary<PointI, PointI>>> waveData = new List<List<Dictionary<PointI, PointI>>>();
        HashSet<int> isOrdinaryGravitySceneSet = new HashSet<int>();

        /// <summary>
        /// Scratch maps used while MakeWaveData builds one scene: the cell each cell was reached
        /// from, and the wave index it currently sits in.
        /// </summary>
        Dictionary<PointI, PointI> waveFromTemp = new Dictionary<PointI, PointI>();
        Dictionary<PointI, int> waveIndexTemp = new Dictionary<PointI, int>();
        Play playMsg = new Play();

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            this.currentSceneIndex = 0;
            this.timer = 0.0f;
            this.isStageStable = false;
            this.isStageEntered = false;
            this.waveData.Clear();
            this.isOrdinaryGravitySceneSet.Clear();
        }

        [Handler]
        private void Handler(Stage.DeployFinished msg)
        {
            this.SetupWaveData();
            this.playChore = Chore.Execute(this.PlayChore);
        }

        [Handler]
        private void Handler(Play msg)
        {
            // Ignored while a wave is playing, so repeated Play messages never overlap waves.
            if (this.playOnceChore != null)
                return;

            this.playOnceChore = Chore.Execute(this.PlayWaveOnce);
        }

        [Handler]
        private void Handler(Stage.Stabled msg)
        {
            this.isStageStable = true;
        }

        [Handler]
        private void Handler(Stage.Unstabled msg)
        {
            this.isStageStable = false;
        }

        [Handler]
        private void Handler(StageDirectorModule.StageEntered msg)
        {
            this.isStageEntered = true;

            // Plays a wave right away on entry instead of waiting for the idle timer.
            playMsg.Dispatch();
        }

        [Handler]
        private void Handler(StageFinishDirect.StageTotallyFinished msg)
        {
            this.isStageEntered = false;
        }

        [Handler]
        private void Handler(StageDirectorModule.SceneIndexChanged msg)
        {
            // Restarts the idle count, so a new scene waits a full five seconds before a hint.
            timer = 0.0f;
            this.currentSceneIndex = msg.SceneIndex;
        }

        private IEnumerator PlayChore()
        {
            while (true)
            {
                // Any busy condition, including a running wave, holds the timer at zero. Dispatch
                // does not reset it, so after a wave the next Play again needs more than five idle
                // seconds.
                if (!this.isStageStable || !this.isStageEntered || this.stageTutorial.IsTutorialRunning || this.playOnceChore != null)
                    timer = 0.0f;

                timer += Time.deltaTime;

                var WAIT_TERM_SECONDS = 5.0f;
                if (WAIT_TERM_SECONDS < timer)
                    playMsg.Dispatch();

                yield return WaitFor.Update();
            }
        }

        private IEnumerator PlayWaveOnce()
        {
            // A scene index with no wave data still waits one frame before clearing the chore.
            if (this.currentSceneIndex < 0 || this.waveData.Count <= this.currentSceneIndex)
            {
                yield return WaitFor.Update();
                this.playOnceChore = null;
                yield break;
            }

            var sceneWave = this.waveData[this.currentSceneIndex];
            var isOrdinaryGravity = this.isOrdinaryGravitySceneSet.Contains(this.currentSceneIndex);
            for (int i = 0; i < sceneWave.Count; i++)
            {
                var wave = sceneWave[i];
                foreach (var w in wave)
                {
                    var tile = this.grid.GetTile(w.Key);
                    if (tile != null && tile.IsDroppable() && tile.IsSwapable())
                    {
                        // In scenes where all gravity points down, only IcecreamTile plays the
                        // wave.
                        if (isOrdinaryGravity && !(tile is IcecreamTile))
                            continue;

                        tile.PlayWave(w.Value);
                    }
                }

                // One step every 0.1 game seconds, so a scene with 10 waves takes about one
                // second.
                yield return WaitFor.GameSeconds(0.1f);
            }

            this.playOnceChore = null;
        }

        private void SetupWaveData()
        {
            for (int i = 0; i < stageData.Scenes.Count; i++)
            {
                SceneInfo sceneInfo = stageData.Scenes[i];
                // Each scene covers an 11x9 cell area from its Origin; the ordinary-gravity check
                // and generator selection use only that area.
                RectI sceneArea = RectI.FromPosSize(sceneInfo.Origin, new PointI(11, 9));
                List<Dictionary<PointI, PointI>> sceneWave = new List<Dictionary<PointI, PointI>>();
                waveData.Add(sceneWave);

                if (IsOrdinaryGravityScene(sceneArea))
                {
                    isOrdinaryGravitySceneSet.Add(i);
                }

                MakeWaveData(i, sceneArea);
            }
        }

        /// <summary>
        /// True when every unblocked cell in the area has gravity PointI.Bottom. GetGravityDir
        /// indexes directly, so each unblocked cell must have gravity info.
        /// </summary>
        private bool IsOrdinaryGravityScene(RectI sceneArea)
        {
            for (int i = sceneArea.Left; i < sceneArea.Right; i++)
            {
                for (int j = sceneArea.Top; j < sceneArea.Bottom; j++)
                {
                    var cell = new PointI(i, j);
                    if (stageData.IsBlocked(cell))
                        continue;

                    if (gravity.GetGravityDir(cell) != PointI.Bottom)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Wave 0 holds the scene's generators, and each later wave is spread from the previous
        /// one. A cell reached again moves to the later wave, so each cell plays in one wave only.
        /// </summary>
        private void MakeWaveData(int sceneIndex, RectI sceneArea)
        {
            var sceneWave = waveData[sceneIndex];

            waveIndexTemp.Clear();
            waveFromTemp.Clear();

            Dictionary<PointI, PointI> firstWave = new Dictionary<PointI, PointI>();
            sceneWave.Add(firstWave);
            foreach (var generator in EntitySystem.Enumerable<Generator>())
            {
                if (IsInScene(generator.Cell, sceneArea) == false)
                    continue;

                firstWave.Add(generator.Cell, this.gravity.GetGravityDir(generator.Cell));
                waveIndexTemp.Add(generator.Cell, 0);
                waveFromTemp.Add(generator.Cell, generator.Cell);
            }

            var REPEAT_TERM = 100;

            int i = 0;
            for (; i < REPEAT_TERM; i++)
            {
                Dictionary<PointI, PointI> wave = new Dictionary<PointI, PointI>();
                sceneWave.Add(wave);

                var nextIndex = i + 1;
                // A copy is iterated because AddNextWave may remove a cell from this very wave
                // while moving it forward.
                var prevWave = sceneWave[i].Clone();
                foreach (var w in prevWave)
                {
                    var gravityInfo = this.gravity.GetGravityInfo(w.Key);
                    this.AddNextWave(sceneIndex, nextIndex, gravityInfo.Next, w.Key);
                    this.AddNextWave(sceneIndex, nextIndex, gravityInfo.NextLeft, w.Key);
                    this.AddNextWave(sceneIndex, nextIndex, gravityInfo.NextRight, w.Key);
                }

                // An empty wave ends the spread and is dropped.
                if (wave.Count == 0)
                {
                    sceneWave.RemoveAt(sceneWave.Count - 1);
                    break;
                }
            }

            // Reaching 100 steps without an empty wave discards all of the scene's waves, so no
            // hint plays there.
            if (i == REPEAT_TERM)
            {
                sceneWave.Clear();
            }
        }

        /// <summary>
        /// nextCell is accepted only if it is unblocked, not already in this wave, and not the cell
        /// fromCell was reached from. It must also be empty or hold a swapable, droppable or
        /// invincible tile. The back-step rule stops ping-pong: if A was reached from B, B is
        /// refused when spreading from A.
        /// </summary>
        private void AddNextWave(int sceneIndex, int nextWaveIndex, PointI nextCell, PointI fromCell)
        {
            var sceneWave = waveData[sceneIndex];
            var tile = this.grid.GetTile(nextCell, false);
            if (this.stageData.IsBlocked(nextCell) == false &&
                sceneWave[nextWaveIndex].ContainsKey(nextCell) == false &&
                (waveFromTemp.ContainsKey(fromCell) == false || waveFromTemp[fromCell] != nextCell) &&
                (tile == null || tile.IsSwapable() || tile.IsDroppable() || tile.IsInvincibleTile())
                )
            {
                sceneWave[nextWaveIndex].Add(nextCell, this.gravity.GetGravityDir(nextCell));
                waveFromTemp.AddOrUpdate(nextCell, fromCell);
                // Moves the cell out of the wave it was in before and records its new index.
                if (waveIndexTemp.ContainsKey(nextCell))
                {
                    sceneWave[waveIndexTemp[nextCell]].Remove(nextCell);
                    waveIndexTemp[nextCell] = nextWaveIndex;
                }
                else
                {
                    waveIndexTemp.Add(nextCell, nextWaveIndex);
                }
            }
        }

        /// <summary>
        /// Half-open test: Left and Top are inside, Right and Bottom are not, matching
        /// IsOrdinaryGravityScene's loops.
        /// </summary>
        private bool IsInScene(PointI cell, RectI sceneArea)
        {
            if (sceneArea.Left <= cell.x && cell.x < sceneArea.Right && sceneArea.Top <= cell.y && cell.y < sceneArea.Bottom)
            {
                return true;
            }

            return false;
        }
    }

}
