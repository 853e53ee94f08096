/*
 * Common base for bomb entities, driven by a two-state FSM. When Execute begins, it records the
 * deploy count and calls OnBeforeExecute. It then runs the subclass's OnExecuting coroutine and
 * waits until every tile it destroyed has left WaitTiles through the Tile.Destroyed or Tile.Exiled
 * handlers. Then it switches to Completed, which dispatches Complete. Subclasses lock target cells
 * through Grid and destroy tiles with DestroyTile, which turns eligible unused bomb tiles into new
 * bomb spawn requests. Static Spawn maps a BombType to its typed pool, and OnCleanup releases
 * every lock and resets state so the pooled bomb can be reused.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 모든 폭탄 형태의<see cref="Bomb"/>의 기반<br/>
    /// 직접 상속받을 수 없음!<br/>
    /// 사용법: <see cref="Bomb{T}"/>에 폭탄스크립트 형태를 넣어 상속
    /// </summary>
    public abstract class Bomb : EntityBase, IBombSpawnable
    {
        [Injection] StageData stageData = null;
        [Injection] protected Grid Grid = null;
        [Injection] Stage stage = null;

        /// <summary>
        /// Null means no boom sound; SetBoomSound assigns it and OnCleanup resets it to null.
        /// </summary>
        string boomSound = null;
        protected enum State
        {
            Execute, // 폭발 실행
            Completed, // 폭발 끝
        }

        /// <summary>
        /// Dispatched by Bomb&lt;T&gt; right after a pooled bomb is spawned, carrying who requested
        /// it.
        /// </summary>
        public class Spawned: MessageBase
        {
            public Bomb Bomb;
            public IBombSpawnable Spawner;
        }

        public class Complete : MessageBase
        {
            public Bomb Bomb;
        }

        /// <summary>
        /// Dispatched at the end of DestroyTile whether or not a tile was destroyed, so TargetTile
        /// may be null. The bomb tile cases that return early send none.
        /// </summary>
        public class DestroyCell : MessageBase
        {
            public Bomb Bomb;
            public PointI Cell;
            public Tile TargetTile;
            public bool IsDestroyCompletely;
        }

        public class Located : MessageBase
        {
            public Bomb Bomb;
            public PointI Cell;
        }

        public class Bursted : MessageBase
        {
            public Bomb Bomb;
            public PointI Cell;
        }

        /// <summary>
        /// Sent when DestroyTile meets an unused bomb tile deployed after this bomb started, which
        /// is then left untouched.
        /// </summary>
        public class SkippedUsingBombTile : MessageBase
        {
            public Bomb Bomb;
            public PointI Cell;
        }

        protected abstract void OnBeforeExecute();
        protected abstract IEnumerator OnExecuting();
        protected abstract void Despawn();

        protected FSM<State> Fsm = new FSM<State>();
        /// <summary>
        /// Tiles this bomb destroyed that were still initialized afterwards; the Execute coroutine
        /// does not finish while any remain.
        /// </summary>
        protected List<Tile> WaitTiles = new List<Tile>();
        /// <summary>
        /// Used bomb tiles this bomb may still destroy. Any other used bomb tile is skipped by
        /// DestroyTile and ignored by Lock.
        /// </summary>
        protected List<Tile> DestroyableUsedBomb = new List<Tile>();

        /// <summary>
        /// Every cell this bomb holds a Grid lock on, released one by one through Unlock or all
        /// together in OnCleanup.
        /// </summary>
        List<PointI> lockCells = new List<PointI>();
        PointI cell = Coordinates.INVALID_CELL;

        /// <summary>
        /// These message objects are reused for every dispatch, so their fields are overwritten the
        /// next time this bomb sends the same message.
        /// </summary>
        Complete completeMsg = new Complete();
        DestroyCell destroyCellMsg = new DestroyCell();
        Located locatedMsg = new Located();
        Bursted burstedMsg = new Bursted();
        SkippedUsingBombTile skippedUsingBombTileMsg = new SkippedUsingBombTile();

        HapticType boomHapticType = HapticType.ExplodeBomb;

        /// <summary>
        /// Located is dispatched only on an actual change, and assigning the same cell sends
        /// nothing. OnCleanup writes the backing field directly, so the reset to INVALID_CELL sends
        /// no Located.
        /// </summary>
        public PointI Cell
        {
            get => cell;
            set
            {
                if (cell != value)
                {
                    cell = value;
                    locatedMsg.Bomb = this;
                    locatedMsg.Cell = value;
                    locatedMsg.Dispatch();
                }
            }
        }

        public bool IsCompleted => Fsm.CurrentState == State.Completed;
        public IBombSpawnable Spawner { get; set; }

        /// <summary>
        /// Deployed tile count when Execute began. For example, with a value of 10, a bomb tile
        /// with DeployOrder 11 is not chained by DestroyTile unless it is forced.
        /// </summary>
        protected int DeployOrderAtStart { get; set; }

        protected override void OnCleanup()
        {
            Fsm.Cleanup(false);

            // Grid locks are released before lockCells is cleared, since the list is the only
            // record of what this bomb locked.
            Grid.Unlock(lockCells, this);
            WaitTiles.Clear();
            lockCells.Clear();
            DestroyableUsedBomb.Clear();

            cell = Coordinates.INVALID_CELL;
            boomSound = null;
            boomHapticType = HapticType.ExplodeBomb;
        }

        public override void Update() => Fsm.Update();

        [FSM]
        void Execute(BeginState e)
        {
            // Captured before OnBeforeExecute, so every DestroyTile during this explosion compares
            // against the same count.
            DeployOrderAtStart = stage.DeployedTileCount;
            OnBeforeExecute();
        }

        [FSM]
        IEnumerator Execute(Updating e)
        {
            yield return OnExecuting();

            // Polls once per update; only the Destroyed and Exiled handlers shrink WaitTiles.
            while (WaitTiles.Count > 0)
            {
                yield return WaitFor.Update();
            }

            // Entering Completed dispatches the Complete message through the Completed BeginState
            // handler.
            Fsm.SwitchTo(State.Completed);
        }

        [FSM]
        void Completed(BeginState e)
        {
            completeMsg.Bomb = this;
            completeMsg.Dispatch();
        }

        [FSM]
        void Completed(Updating e)
        {
            // Reached when a completed bomb keeps being updated; it only logs and does not despawn
            // itself.
            Debug.LogWarning("Exist completed bomb...!! " + GetType());
        }

        [Handler]
        protected virtual void Handler(Tile.Destroyed msg)
        {
            // 폭발하는 도중에 다른 폭탄으로 지워지거나 피아타임에 탈출하는 경우, WaitTiles에서 꼭 제외해줘야한다.
            while (WaitTiles.Contains(msg.Tile))
            {
                WaitTiles.Remove(msg.Tile);
            }
        }

        [Handler]
        void Handler(Tile.Exiled msg)
        {
            // Exiled tiles are removed from WaitTiles in the same way as destroyed ones.
            while (WaitTiles.Contains(msg.Tile))
            {
                WaitTiles.Remove(msg.Tile);
            }
        }

        public static Bomb Spawn(IBombSpawnable spawner, BombType bombType, PointI cell)
        {
            // Types not listed fall to default and return null, so no bomb is pooled and no
            // Spawned message is sent.
            switch (bombType)
            {
                case BombType.Homing: return Bomb<HomingBomb>.Spawn(spawner, cell);
                case BombType.Horizontal: return Bomb<HorizontalBomb>.Spawn(spawner, cell);
                case BombType.Vertical: return Bomb<VerticalBomb>.Spawn(spawner, cell);
                case BombType.Round: return Bomb<RoundBomb>.Spawn(spawner, cell);
                case BombType.Cube: return Bomb<CubeBomb>.Spawn(spawner, cell);
                default: return null;
            }
        }

        public static void Despawn(Bomb bomb)
        {
            // Calls the subclass's Despawn, which returns the bomb to its own typed pool.
            bomb.Despawn();
        }

        protected void Despawn<T>(T bomb) where T : Bomb, IResettableEntityBase, new() => Bomb<T>.Despawn(bomb);

        /// <summary>
        /// 종료 시 해당 셀의 마지막 상태를 알기 위한 void 코루틴
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        protected IEnumerator Wait(PointI cell)
        {
            // The tile is looked up once, at the start. The loop ends on a null tile, a tile that
            // is no longer initialized, or one in an idle-kind state.
            var tile = Grid.GetTile(cell);
            while (tile != null && tile.IsInitialized && (tile.IsKindOfIdleState() == false))
            {
                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// 스테이지(보드)가 꽉 차서 같은 폭탄이 겹침을 고려한 확인용 폭탄 잠금
        /// </summary>
        /// <param name="cell"></param>
        protected void Lock(PointI cell)
        {
            // Inactive or blocked cells are never locked, and neither is a cell that already has
            // any lock, so one bomb never overwrites another's lock.
            if (Grid.IsActive(cell) == false || stageData.IsBlocked(cell))
            {
                return;
            }
            if (Grid.IsLocked(cell))
            {
                return;
            }

            var tile = Grid.GetTile(cell);
            // Ice cream tiles and used bomb tiles not in DestroyableUsedBomb are never locked.
            if (IsLockIgnored(tile))
            {
                return;
            }

            Grid.Lock(cell, this);
            lockCells.Add(cell);
        }

        /// <summary>
        /// (Lock 참고)계산이 끝난 Bomb 잠금 해제
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="silently"></param>
        protected void Unlock(PointI cell, bool silently = false)
        {
            // Removes one matching entry from lockCells and releases the Grid lock; silently is
            // passed straight to Grid.Unlock.
            lockCells.Remove(cell);
            Grid.Unlock(cell, this, silently);
        }

        /// <summary>
        /// 지정한 셀의 타일을 파괴하거나 아이템을 탈출시킴
        /// </summary>
        /// <param name="targetCell"></param>
        /// <returns></returns>
        protected bool DestroyTile(PointI targetCell, Tile.DestroyAnimation anim, PointI to, bool unlock, bool forceTriggerBomb = false, bool compeletely = false)
        {
            // With unlock, this bomb's own lock on the cell is dropped before the tile is
            // examined.
            if (unlock)
            {
                Unlock(targetCell);
            }

            var result = false;
            var targetTile = Grid.GetTile(targetCell);
            if (targetTile != null && Grid.IsLocked(targetCell, this) == false)
            {
                // 일반 타일이 아닌, BombTile이면 (Deploy 순서에 따라) 아직 순서가 되지 않은 경우,
                // 아직 타일이 파괴되지 않은것으로 처리되지만 bomb tile의 바운스 연출(IsUsed)만 실행되고 폭탄이 YetCell + pos에 생기지 않는다.
                var bombTile = targetTile as BombTile;
                if (bombTile != null)
                {
                    // Bomb tiles deployed after this bomb started stay intact unless
                    // forceTriggerBomb is set. An unused one only reports SkippedUsingBombTile,
                    // and either way the call returns false without dispatching DestroyCell.
                    if (!forceTriggerBomb && bombTile.DeployOrder > DeployOrderAtStart)
                    {
                        if (bombTile.IsUsed == false)
                        {
                            skippedUsingBombTileMsg.Bomb = this;
                            skippedUsingBombTileMsg.Cell = targetCell;
                            skippedUsingBombTileMsg.Dispatch();
                        }
                        return false;
                    }
                    // An unused bomb tile is consumed instead of destroyed. It is marked used and
                    // unlocked if not already, and a BombSpawner.Spawn request asks for a bomb of
                    // its type at its cell. The call returns false and sends no DestroyCell.
                    if (bombTile.IsUsed == false)
                    {
                        bombTile.Use();
                        if (unlock == false)
                        {
                            Unlock(targetCell);
                        }
                        new BombSpawner.Spawn()
                        {
                            Spawner = this,
                            BombType = bombTile.BombType,
                            Cell = bombTile.Cell,
                        }.Dispatch();
                        return false;
                    }
                    // 이미 사용된 bombTile은 DestroyableUsedBomb를 고려해서 파괴 실행
                    if (DestroyableUsedBomb.Contains(bombTile) == false)
                    {
                        return false;
                    }
                }

                if (compeletely)
                {
                    // A tile counts as destroyed only when the destroy call succeeds and the tile
                    // is still initialized afterwards. Only then is it waited on and is true
                    // returned.
                    if (targetTile.DestroyCompletely(this, DestroyType.Bomb, anim, targetCell, to) && targetTile.IsInitialized)
                    {
                        WaitTiles.Add(targetTile);
                        result = true;
                    }
                }
                else if (targetTile.Destroy(this, DestroyType.Bomb, anim, targetCell, to) && targetTile.IsInitialized)
                {
                    WaitTiles.Add(targetTile);
                    result = true;
                }
            }

            // IKeepTimeTile에서 사용됨(쿠키 등 패널 격파 시 시간을 늘림)
            destroyCellMsg.Bomb = this;
            destroyCellMsg.Cell = targetCell;
            destroyCellMsg.TargetTile = targetTile;
            destroyCellMsg.IsDestroyCompletely = compeletely;
            destroyCellMsg.Dispatch();
            return result;
        }

        /// <summary>
        /// Overload that uses the target cell as the destination passed to the tile.
        /// </summary>
        protected bool DestroyTile(PointI targetCell, Tile.DestroyAnimation anim, bool unlock, bool forceTriggerBomb = false) =>
            DestroyTile(targetCell, anim, targetCell, unlock, forceTriggerBomb);

        /// <summary>
        /// Overload with no destroy animation and the target cell as destination.
        /// </summary>
        protected bool DestroyTile(PointI targetCell, bool unlock, bool forceTriggerBomb = false) =>
            DestroyTile(targetCell, Tile.DestroyAnimation.None, targetCell, unlock, forceTriggerBomb);

        /// <summary>
        /// Same as the animated overload but calls DestroyCompletely on the tile.
        /// </summary>
        protected bool DestroyTileCompeletely(PointI targetCell, Tile.DestroyAnimation anim, bool unlock, bool forceTriggerBomb = false) =>
            DestroyTile(targetCell, anim, targetCell, unlock, forceTriggerBomb, true);

        /// <summary>
        /// 대소 폭탄 추가코드(주변 타임 파괴용 루프 반복)
        /// 타일 파괴 루프를 시퀀스로 쪼개 주변 타일 파괴 처리 시 시간 간격을 둠
        /// </summary>
        protected IEnumerator DestroyTileSequential(PointI[][] sequence, int destroySequenceLength, int effectSequenceLength,
            Tile.DestroyAnimation anim, bool unlockAfterFinish = false, bool lockDestroyedCell = false, float interval = 0.05f
            , bool forceTriggerBomb = false, bool skipPullEffect = false)
        {
            // Rows 0 to destroySequenceLength-1 are destroyed and pulled, and the next
            // effectSequenceLength rows are only pulled. A short sequence logs an error and is
            // truncated so indexing stays in range.
            var totalLength = destroySequenceLength + effectSequenceLength;
            if (sequence.Length < totalLength)
            {
                Debug.LogErrorFormat("sequence 길이가 전체 처리에 필요한 길이보다 짧습니다. sequence.Length={0} destroySequenceLength={1} effectSequenceLength={2}",
                    sequence.Length, destroySequenceLength, effectSequenceLength);
                totalLength = sequence.Length;
            }

            for (int i = 0; i < totalLength; ++i)
            {
                // For example, with lengths 1 and 1 on a two-row sequence, i=0 destroys and pulls
                // at scale 0.8, and i=1 only pulls at scale 0.4.
                var inBlastZone = (i < destroySequenceLength);
                var sequenceCells = sequence[i];
                for (int c = 0; c < sequenceCells.Length; ++c)
                {
                    var target = Cell + sequenceCells[c];

                    if (inBlastZone)
                    {
                        if (lockDestroyedCell)
                        {
                            Lock(target);
                        }
                        DestroyTile(target, anim, unlockAfterFinish, forceTriggerBomb);
                    }

                    // skipPullEffect skips only the pull; destruction of this cell has already
                    // run.
                    if (skipPullEffect)
                    {
                        continue;
                    }

                    // 실제 지우진 않지만 지울 때 처럼 fullness를 퍼지게 해주고 싶어서 추가한 연출
                    var tile = Grid.GetTile(target);
                    if (tile != null)
                    {
                        var scale = inBlastZone ? 0.8f : 0.4f;
                        var duration = 0.8f;
                        tile.Animator.PlayPull(Coordinates.CellToWorld(tile.Cell - Cell), scale, duration);
                    }
                }
                // Waits interval game seconds after every row, including the last one.
                yield return WaitFor.GameSeconds(interval);
            }

            if (unlockAfterFinish)
            {
                // Unlocks every destroy-zone cell after the last row, capped by the sequence
                // length.
                var length = Mathf.Min(sequence.Length, destroySequenceLength);
                for (int i = 0; i < length; i++)
                {
                    // i번째 Sequence까지 인덱스
                    var sequences = sequence[i];

                    for (int c = 0; c < sequences.Length; ++c)
                    {
                        var target = Cell + sequences[c];
                        Unlock(target);
                    }
                }
            }
        }

        protected void LockSequenceCells(PointI[][] sequence, int lockSequenceLength)
        {
            // Same truncation rule as DestroyTileSequential; the first lockSequenceLength rows are
            // locked relative to Cell.
            if (sequence.Length < lockSequenceLength)
            {
                Debug.LogErrorFormat("sequence 길이가 전체 처리에 필요한 길이보다 짧습니다. sequence.Length={0} lockSequenceLength={1}",
                    sequence.Length, lockSequenceLength);
                lockSequenceLength = sequence.Length;
            }

            for (int i = 0; i < lockSequenceLength; ++i)
            {
                var sequenceCells = sequence[i];
                for (int c = 0; c < sequenceCells.Length; ++c)
                {
                    var target = Cell + sequenceCells[c];
                    Lock(target);
                }
            }
        }

        protected void SetBoomSound(string name)
        {
            boomSound = name;
        }

        protected void PlayBoomSound(float volume = 1f, float delay = 0f)
        {
            if (boomSound == null)
            {
                return;
            }
            // Plays only when a sound name has been set with SetBoomSound.
            SoundModule.PlaySound(boomSound, volume, delay);
        }

        protected void SetBoomHapticType(HapticType hapticType)
        {
            boomHapticType = hapticType;
        }

        protected void TriggerBoomHaptic(float delay = 0)
        {
            // HapticType.None disables the haptic; OnCleanup restores ExplodeBomb.
            if (boomHapticType == HapticType.None)
            {
                return;
            }
            HapticModule.TriggerHaptic(boomHapticType, delay);
        }

        protected void NotifyBursted()
        {
            burstedMsg.Bomb = this;
            burstedMsg.Cell = Cell;
            burstedMsg.Dispatch();
        }

        protected void PullNearTile(PointI pullOrigin, PointI currentPos, PointI dir)
        {
            // 당길 방향(직교)에서 각각 1칸씩 더한 위치에 있는 타일들을 당김
            // (dir.y, dir.x) : 얻은 방향(우향벡터)의 상하(y) 방향
            var bias = new PointI(dir.y, dir.x);
            PullTile(pullOrigin, currentPos + bias);
            PullTile(pullOrigin, currentPos - bias);
        }
        protected void PullTile(PointI pullOrigin, PointI targetCell)
        {
            var tile = Grid.GetTile(targetCell);
            if (tile == null)
            {
                return;
            }

            var scale = 0.6f;
            var duration = 0.8f;

            // The offset from the tile to the pull origin, in world units, is what PlayPull
            // receives.
            var pos = Coordinates.CellToWorld(pullOrigin - tile.Cell);
            tile.Animator.PlayPull(pos, scale, duration);
        }

        protected bool IsLockIgnored(Tile tile)
        {
            // IceCream은 파괴 및 이동시 계속 타일 잠금이 걸리고 잠금이 풀리고 반복하므로 
            // 폭탄이 겹쳤을 때 연쇄 폭발에 문제가 된다. 따라서 애초에 체크대상에서 벗어나도록 한다.
            if (tile is IcecreamTile)
            {
                return true;
            }
            // 이미 사용된 폭탄 타일은 체크대상에서 벗어나도록 한다
            var bombTile = tile as BombTile;
            if (bombTile != null && bombTile.IsUsed && DestroyableUsedBomb.Contains(bombTile) == false)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks only this bomb's own lock list, not locks held by other bombs on the Grid.
        /// </summary>
        protected bool IsLocked(PointI point) => lockCells.Contains(point);

        protected void AddDestroyableUsedBomb(PointI c)
        {
            // Cells without a bomb tile are ignored; there is no duplicate check, so a tile can be
            // added twice.
            var bombTile = Grid.GetTile(c) as BombTile;
            if (bombTile != null)
            {
                DestroyableUsedBomb.Add(bombTile);
            }
        }

        protected void AddDestroyableUsedBomb(BombTile bombTile) => DestroyableUsedBomb.Add(bombTile);
    }
}
