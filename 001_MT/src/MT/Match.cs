/*
 * Drives one detected match from claiming its cells to destroying its tiles, using a three-state
 * FSM (Nothing, Wait, Execute). OnSetup turns a MatchTestResult into the cell list and resolves
 * conflicts with other waiting Matches that hold locks on those cells. It then enters Wait and
 * cancels the weaker Matches. Wait locks the cells and waits for tiles to settle, for same-kind
 * neighbors to finish falling and for configured delays, then re-checks for a better result before
 * switching to Execute. Execute destroys the captured tiles and returns to Nothing once each has
 * reported Tile.Destroyed, sending Complete on the way out.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;


namespace MT
{
    public class Match : ResettableEntity<MatchTestResult>
    {
        /// <summary>
        /// Other Matches and MatchTester read Wait through IsWaiting to decide whether a cell
        /// locked by this Match may still be shared.
        /// </summary>
        enum State
        {
            Nothing,
            Wait,
            Execute,
        }

        /// <summary>
        /// Each message instance below is reused by its Match and overwritten before every
        /// dispatch, so its fields describe only the current dispatch.
        /// </summary>
        public class MatchMessageBase : MessageBase
        {
            public Match Match;
        }

        public class Setuped : MatchMessageBase
        {
        }

        public class CleaningUp : MatchMessageBase
        {
        }

        public class Prepared : MatchMessageBase
        {
        }

        public class MatchBegin : MatchMessageBase
        {
        }

        public class Complete : MatchMessageBase
        {
        }

        public class Canceled : MatchMessageBase
        {
        }

        public class DestroyCell : MatchMessageBase
        {
            public PointI Cell;
        }

        public class BetterResultFound : MatchMessageBase
        {
            public MatchTestResult MatchTestResult;
        }

        /// <summary>
        /// When set, Wait skips both the neighbor-settling wait and the execute delay; OnCleanup
        /// resets it to false.
        /// </summary>
        public bool FastExecute;

        [Injection]
        Grid grid;

        [Injection]
        Gravity gravity;

        [Injection]
        MatchTester tester;

        MatchTestResult result;

        /// <summary>
        /// Routes Update, state changes and handled messages to the [FSM]-attributed methods below;
        /// OnSetup puts it into Wait and Update drives it.
        /// </summary>
        FSM<State> fsm = new FSM<Match.State>();

        List<PointI> cellList = new List<PointI>();

        /// <summary>
        /// Tiles found on Cells just before Execute; only these are destroyed and counted, so a
        /// cell that was empty at that point is not waited for.
        /// </summary>
        HashSet<Tile> waitTiles = new HashSet<Tile>();
        /// <summary>
        /// The subset of waitTiles already reported destroyed; Execute ends when the two counts are
        /// equal.
        /// </summary>
        HashSet<Tile> destroyedTiles = new HashSet<Tile>();
        /// <summary>
        /// Waiting Matches that overlap this one's cells; OnSetup collects them and cancels them
        /// only after this Match has claimed the cells.
        /// </summary>
        HashSet<Match> matchesTemp = new HashSet<Match>();

        Setuped setupedMsg = new Setuped();
        CleaningUp cleaningUpMsg = new CleaningUp();
        Prepared preparedMsg = new Prepared();
        MatchBegin matchBeginMsg = new MatchBegin();
        Complete completeMsg = new Complete();
        Canceled canceledMsg = new Canceled();
        DestroyCell destroyCellMsg = new DestroyCell();
        BetterResultFound betterResultFoundMsg = new BetterResultFound();

        List<Highlight> highlights = new List<Highlight>();

        public Match()
        { }

        public PointI Origin => result.Origin;
        public BombType BombType => result.BombType;

        // 무엇을 기준으로해서 매치가 되었는지...
        public ReadOnlyCollection<PointI> Cells
        {
            get;
            private set;
        }

        public bool IsWaiting => fsm.CurrentState == State.Wait;

        protected override bool OnSetup(MatchTestResult result_)
        {
            result = result_;

            // The read-only view is created once and wraps cellList, so refilling cellList on a
            // later setup updates Cells without a new allocation.
            Cells = Cells ?? new ReadOnlyCollection<PointI>(cellList);
            result.GetTiles(cellList);

            matchesTemp.Clear();
            foreach (var cell in Cells)
            {
                var lockedEntities = grid.GetLockedEntities(cell);
                foreach (var entity in lockedEntities)
                {
                    var match = entity as Match;
                    // 이미 Execute들어간 놈은 대상이 아님
                    // 지금 실행하고자 하는 놈과 방향이 다른 놈은 서로 대상이 됨
                    // 지금 실행하려는 놈보다 가벼운놈이 잠거놓은 것들은 대상이 됨
                    if (match == null)
                    {
                        Debug.LogError("매치에 잠겨있는 셀이 포함되어있음");
                        return false;
                    }

                    if (!match.IsWaiting)
                    {
                        Debug.LogError("매치에 이미 다른 매치에 의해 처리되는 셀이 포함되어 있음");
                        return false;
                    }

                    matchesTemp.Add(match);
                    // Compare is positive when its argument is better, so >= 0 means the waiting
                    // match is at least as good; on a tie the match already waiting keeps the
                    // cells.
                    if(result.Compare(match.result) >= 0)
                    {
                        Debug.Log("Skipped match... " + result.Origin);
                        return false;
                    }
                }
            }
            
            // Setuped 메세지를 보내야 잠금처리가 이루어진다. 그런 후에 Skip대상들을 취소처리해야 안전하게 넘어갈 수 있다.

            fsm.Setup(this, State.Wait);

            setupedMsg.Match = this;
            setupedMsg.Dispatch();
            foreach (var match in matchesTemp)
            {
                match.Cancel();
            }


            return true;
        }

        protected override void OnCleanup()
        {
            // Cleanup시 Nothing으로 변경되며
            // OnSetup성공하면 setuped메시지 보냄
            fsm.Cleanup();
            
            // GetTiles clears cellList for a failed result, so Cells can be empty here.
            if (Cells.Count > 0)
            {
                grid.Unlock(Cells, this);
            }
            
            cleaningUpMsg.Match = this;
            cleaningUpMsg.Dispatch();

            // Clearing cellList also empties Cells, because Cells is a view over it.
            cellList.Clear();
            waitTiles.Clear();
            destroyedTiles.Clear();
            foreach (var highlight in highlights)
            {
                highlight.Stop(0.05f);
            }
            highlights.Clear();
            FastExecute = false;
        }

        public override void Update()
        {
            fsm.Update();
        }

        [FSM(State.Nothing, IgnoreFinished = true)]
        void Nothing(Updating e)
        {
            Debug.LogWarning("Exist nothing match...!!");
        }

        /// <summary>
        /// Entering Wait locks the cells so that other testers see them as held by a waiting Match;
        /// only matches that make a bomb get one highlight per cell.
        /// </summary>
        [FSM(State.Wait, Mode = FlowMode.Sequential)]
        void Wait(BeginState e)
        {
            grid.Lock(Cells, this);


            if (result.BombType != BombType.None)
            {
                foreach (var cell in Cells)
                {
                    var highlight = EntityPool<Highlight>.Spawn();
                    highlight.ShowKeep(cell, 0.6f, 0.05f);
                    highlights.Add(highlight);
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine with three phases: wait for the matched tiles to go idle, optionally
        /// wait for neighbors and the configured delay, then wait for the captured tiles to go idle
        /// before executing.
        /// </summary>
        [FSM(State.Wait, Mode = FlowMode.Concurrent)]
        IEnumerator Wait(Updating e)
        {
            // 주변 타일들이 다 Idle상태가 될때까지 대기
            var wait = true;
            while (wait)
            {
                wait = false;
                foreach (var cell in Cells)
                {
                    var tile = grid.GetTile(cell, false);
                    // A missing tile means the match can no longer happen; the switch to Nothing
                    // comes before the Canceled dispatch.
                    if (tile == null)
                    {
                        // 매치가 실패됨
                        fsm.SwitchTo(State.Nothing);
                        canceledMsg.Match = this;
                        yield return Exitable.Dispatch(canceledMsg);
                    }
                    else if (!tile.IsKindOfIdleState())
                    {
                        wait = true;
                        break;
                    }
                }

                yield return WaitFor.Update();
            }

            // 매치 순서 결정을 위해 주변부 타일들을 대기하기
            List<PointI> nearCells = new List<PointI>();
            // Collects the active orthogonal neighbors of every cell, skipping the neighbor that
            // lies in that cell's gravity direction; AddIfNotExist keeps a shared neighbor only
            // once.
            foreach (var cell in Cells)
            {
                var gravityDir = gravity.GetGravityDir(cell);

                if (gravityDir != PointI.Up && grid.IsActive(cell.NextTop))
                    nearCells.AddIfNotExist(cell.NextTop);
                if (gravityDir != PointI.Right && grid.IsActive(cell.NextRight))
                    nearCells.AddIfNotExist(cell.NextRight);
                if (gravityDir != PointI.Bottom && grid.IsActive(cell.NextBottom))
                    nearCells.AddIfNotExist(cell.NextBottom);
                if (gravityDir != PointI.Left && grid.IsActive(cell.NextLeft))
                    nearCells.AddIfNotExist(cell.NextLeft);
            }

            var originTile = grid.GetTile(result.Origin, false);
            var waitTime = 0f;

            bool isGoodBomb = BombType == BombType.Cube || BombType == BombType.Round || BombType == BombType.Homing;
            // Player-made matches and Cube, Round or Homing matches skip this wait. Otherwise it
            // loops until no watched neighbor is empty or still falling, until MatchMaxWaitTime
            // seconds of deltaTime have added up, or until FastExecute is set.
            wait = !result.IsByPlayerAction && !isGoodBomb;
            while (wait && waitTime < Model.StageOptions.MatchMaxWaitTime && !FastExecute)
            {
                wait = false;
                foreach (var cell in nearCells)
                {
                    var gravityInfo = gravity.GetGravityInfo(cell);
                    if (!gravityInfo.Activated)
                        continue;

                    var tile = grid.GetTile(cell, false);
                    if (tile == null)
                    {
                        wait = true;
                        break;
                    }

                    if (tile.IsSameKindOfTarget(originTile) == false)
                        continue;

                    // A same-kind neighbor holds the match only while it has a non-empty next cell
                    // in its gravity path and is not idle.
                    if (!grid.IsEmpty(gravity.GetNextCell(tile.Cell)) && !tile.IsKindOfIdleState())
                    {
                        wait = true;
                        break;
                    }
                }

                yield return WaitFor.Update();
                waitTime += Time.deltaTime;
            }

            preparedMsg.Match = this;
            preparedMsg.Dispatch();

            if (!FastExecute)
            {
                // Picks one of four stage delays, by whether the match makes a bomb and whether a
                // player action caused it.
                if (BombType != BombType.None)
                    yield return WaitFor.GameSeconds(result.IsByPlayerAction ? Model.StageOptions.MatchExecuteDelayByPlayerActionForBomb : Model.StageOptions.MatchExecuteDelayForBomb);
                else
                yield return WaitFor.GameSeconds(result.IsByPlayerAction ? Model.StageOptions.MatchExecuteDelayByPlayerAction : Model.StageOptions.MatchExecuteDelay);
            }

            // 주변이 다 떨어지면 실행하기
            foreach (var cell in Cells)
            {
                var tile = grid.GetTile(cell, false);
                if (tile != null)
                    waitTiles.Add(tile);
            }

            // Tiles are captured only after the delays. The loop cancels if any captured tile has
            // left its cell or is Unplaced, and in that case it unlocks the cells before sending
            // Canceled.
            while (waitTiles.Any(tile => tile.IsKindOfIdleState() == false))
            {
                bool cancel = false;
                if (waitTiles.Any(tile =>
                 {
                     var checkTile = grid.GetTile(tile.Cell, false);
                     return checkTile == null || tile.GetCurrentState() == Tile.State.Unplaced;
                 }))
                {
                    cancel = true;
                    // 매치가 실패됨 (대기중에 타일이 자리잡지 못하고 중간에 사라진 경우)
                    // 대기중에 유저가 이런 쪽으로 타일을 옮기는 경우가 생기는듯함
                    // 아니면 위에 블럭 하나만 살아있고... 주변은 죄다 낙하했다가 파괴처리된 경우... 즉 매치는 되지만 다 없어질때까지는 기다리는경우인듯
                }

                if (cancel)
                {
                    grid.Unlock(Cells, this);

                    canceledMsg.Match = this;
                    yield return Exitable.Dispatch(canceledMsg);
                }

                yield return WaitFor.Update();
            }

            // Re-tests from this result's connected cells, ignoring this Match's own locks; a
            // strictly better result is handed off through BetterResultFound instead of executing.
            var bestResult = tester.GetBestResult(result, false, this);
            if(result.Compare(bestResult) > 0)
            {
                betterResultFoundMsg.Match = this;
                betterResultFoundMsg.MatchTestResult = bestResult;
                yield return Exitable.Dispatch(betterResultFoundMsg);
            }

            fsm.SwitchTo(State.Execute);
        }

        /// <summary>
        /// Active only in Wait; for falls, if any cell holds a droppable tile whose gravity next
        /// cell differs from the cell itself, the whole match is cancelled.
        /// </summary>
        [FSM(State.Wait, Message = true)]
        [Handler]
        void Wait(Grid.Unoccupied msg)
        {
            // 캐스캐이드 매치를 방지하기 위한 조치...
            // 낙하매치 위에 매치가 이뤄지는걸 방지
            // 직접 클릭 등을 통해 매치 된 것이라면 이 조치는 불필요
            if (result.IsByPlayerAction)
                return;

            foreach (var cell in Cells)
            {
                var tile = grid.GetTile(cell, false);
                var droppable = tile != null && tile.IsDroppable();
                if (droppable && cell != gravity.GetNextCell(cell))
                {
                    Cancel();
                    break;
                }
            }
        }

        [FSM(State.Execute)]
        void Execute(BeginState e)
        {
            foreach (var highlight in highlights)
            {
                highlight.Stop(0.5f);
            }
            highlights.Clear();

            if (BombType != BombType.None)
            {
                var fti = new FlashTileLight();
                fti.Setup(new FlashTileLight.Option()
                {
                    Position = Origin.ToVector2(),
                    Color = new Color(0.1f, 0.5f, 0.75f),
                    Range = new RangeI(1, 4),
                    LifeTime = 0.5f,
                    Delay = 0f,
                    Intensity = 0.9f,
                });
            }

            foreach (var tile in waitTiles)
            {
                destroyCellMsg.Cell = tile.Cell;
                // Example: a 4-cell match uses animation value 3 with every tile aimed at Origin,
                // while a 3-cell match uses 2 with each tile at its own cell.
                var bigMatch = Cells.Count > 3;
                var anim = (Tile.DestroyAnimation)(bigMatch ? 3 : 2);
                var origin = bigMatch ? Origin : tile.Cell;
                tile.Destroy(this, DestroyType.Match, anim, origin, origin);
                destroyCellMsg.Match = this;
                destroyCellMsg.Dispatch();
            }

            matchBeginMsg.Match = this;
            matchBeginMsg.Dispatch();

            // Only color matches that create a bomb pull the eight tiles around Origin; a matched
            // bomb tile does not.
            if (result.IsBombTile == false && BombType != BombType.None)
            {
                PullNear();
            }
        }

        [FSM(State.Execute, Message = true)]
        [Handler]
        void Execute(Tile.Destroyed msg)
        {
            // Destructions of tiles outside waitTiles are ignored, and the HashSet stops a tile
            // reported twice from being counted twice.
            if (waitTiles.Contains(msg.Tile) == false)
                return;

            destroyedTiles.Add(msg.Tile);
            if (waitTiles.Count == destroyedTiles.Count)
            {
                fsm.SwitchTo(State.Nothing);
            }
        }

        /// <summary>
        /// Complete is sent when the FSM leaves Execute, which happens after the last waited tile
        /// is destroyed.
        /// </summary>
        [FSM(State.Execute)]
        void Execute(EndState e)
        {
            completeMsg.Match = this;
            completeMsg.Dispatch();
        }

        /// <summary>
        /// Called from OnSetup of a stronger Match and from the Unoccupied handler; highlights are
        /// left running until OnCleanup stops them.
        /// </summary>
        protected void Cancel()
        {
            fsm.SwitchTo(State.Nothing);
            grid.Unlock(Cells, this);
            canceledMsg.Match = this;
            canceledMsg.Dispatch();
        }

        void PullNear()
        {
            Pull(Origin.NextLeft);
            Pull(Origin.NextRight);
            Pull(Origin.NextTop);
            Pull(Origin.NextBottom);
            Pull(Origin.NextLT);
            Pull(Origin.NextRT);
            Pull(Origin.NextRB);
            Pull(Origin.NextLB);
        }

        /// <summary>
        /// Skips cells outside the grid, empty cells and tiles this match is destroying; the offset
        /// passed is the world-space vector from Origin to the tile.
        /// </summary>
        void Pull(PointI cell)
        {
            if (!grid.IsInside(cell))
                return;

            var tile = grid.GetTile(cell, false);
            if (tile == null)
                return;

            if (waitTiles.Contains(tile))
                return;

            var time = 0.3f;
            var lightRange = 0.8f;
            tile.Animator.PlayPull(Coordinates.CellToWorld(tile.Cell- Origin), time, lightRange);
        }
    }
}
