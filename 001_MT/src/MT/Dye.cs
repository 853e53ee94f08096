/*
 * Paints board cells and keeps the painted area drawn. Painted positions sit in one shared set
 * that grows through AddDye, which is reached from setup and from match, bomb, swap and combine
 * messages. Bombs listed as stained paint the cells they clear, so stains spread the paint. AddDye
 * only marks the outline as dirty, and Update rebuilds the border pieces once per frame. Every
 * spawned sprite is kept in dictionaries keyed by its hash code, and TweenChore fades in those
 * queued for a tween.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    // [페인트 팩]
    public class Dye : Gimmick
    {
        /// <summary>
        /// Painted cells, the state every handler reads or grows; cells are only added here, and
        /// cleanup is the only place that empties the set.
        /// </summary>
        public int Count => cells.Count;
        HashSet<PointI> cells = new HashSet<PointI>();
        /// <summary>
        /// Copy of the painted set taken at the end of the last outline rebuild, so the next
        /// rebuild can tell which cells are new.
        /// </summary>
        HashSet<PointI> lastCells = new HashSet<PointI>();       // 페인트 위치 정보가 변경됐는지 체크
        /// <summary>
        /// Unpainted cells that touch a painted cell in any of the eight directions; an outline is
        /// drawn in these cells.
        /// </summary>
        HashSet<PointI> outLineCells = new HashSet<PointI>();
        HashSet<PointI> lastOutLineCells = new HashSet<PointI>(); // 라인 셀 정보가 변경됐는지 체크
        /// <summary>
        /// Scratch set for one rebuild: border cells next to newly painted cells, which are torn
        /// down and redrawn.
        /// </summary>
        HashSet<PointI> updateOutLineCells = new HashSet<PointI>();

        [GameObject("2DRoot", "Dye")] Transform dyeRootTr;

        /// <summary>
        /// Every spawned fill and outline sprite, keyed by the GameObject's hash code; prefabPos
        /// holds only outline sprites, mapping each to the border cell it draws.
        /// </summary>
        Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();
        Dictionary<int, PointI> prefabPos = new Dictionary<int, PointI>();
        /// <summary>
        /// Bombs whose destruction paints cells. A bomb is added when it is placed on a painted
        /// cell or spawned by a stained bomb, and removed on completion or by TestSpread.
        /// </summary>
        HashSet<Bomb> stainedBombs = new HashSet<Bomb>();
        /// <summary>
        /// One empty container per border cell holding its outline pieces; containers freed by
        /// RemoveOutLine go to the pool and are reused by AddPart.
        /// </summary>
        Dictionary<PointI, GameObject> outLines = new Dictionary<PointI, GameObject>();
        Stack<GameObject> outLinePool = new Stack<GameObject>();

        [Injection] StageData stageData;
        [Injection] Grid      grid;
        [Injection] Muffler   muffler;
        bool needUpdateOutLine = false;
        Spread spreadMsg = new Spread();
        [Managed] Chore tweenChore;
        /// <summary>
        /// Elapsed fade time per tweened sprite, with tweenKeys listing the same keys so TweenChore
        /// can walk and remove them by index.
        /// </summary>
        Dictionary<int, float> tweenPrefabs = new Dictionary<int, float>();
        List<int> tweenKeys = new List<int>();
        const float TWEEN_TIME = 1f;

        /// <summary>
        /// Paints every cell the stage data marks with a Dye gimmick, with no fade, then draws the
        /// outline at once. Returning false when there is no paint and no dye bottle presumably
        /// leaves the gimmick inactive.
        /// </summary>
        protected override bool OnSetup()
        {
            foreach (var pos in stageData.Cells)
            {
                var info = stageData.GetGimmickInfo(pos, GimmickType.Dye);
                if (info == null)
                    continue;

                AddDye(pos, PointI.Zero, false, StageSortingOrder.Dye);
            }

            // Drawn now and without a tween so the starting paint appears whole on the first
            // frame, instead of waiting for Update.
            UpdateOutLines(false);

            tweenChore = Chore.Create(TweenChore);
            
            return stageData.ExistCell(CellType.DyeBottle) || cells.Count > 0;
        }

        /// <summary>
        /// Outline rebuilds are batched: several AddDye calls in one frame lead to a single rebuild
        /// here.
        /// </summary>
        public override void Update()
        {
            if (needUpdateOutLine)
                UpdateOutLines();

            // The fade chore ends once its queue is empty, so it is restarted whenever new sprites
            // have been queued.
            if (0 < tweenKeys.Count && tweenChore.IsExecuting == false)
                tweenChore.Execute();
        }

        protected override void OnCleanup()
        {
            cells.Clear();
            lastCells.Clear();
            tweenPrefabs.Clear();
            tweenKeys.Clear();

            // Outline pieces are also in prefabs, so this despawns them together with the fills.
            foreach (var prefab in prefabs.Values)
                PrefabPool.Despawn(prefab);
            prefabs.Clear();
            prefabPos.Clear();
            outLines.Clear();
            outLinePool.Clear();
        }
        
        /// <summary>
        /// A cleared tile gets paint if it belongs to a match that touches any painted cell. Only
        /// one paint is needed, hence the break.
        /// </summary>
        [Handler]
        private void Handler(Tile.DestroyBegined msg)
        {
            // 매치에 포함되는 경우에만 페인트 한다.
            if (msg.OrderEntity is Match match)
            {
                // 매치 영역에 포함되는 경우 페인트
                foreach(var cell in match.Cells)
                {
                    if (cells.Contains(cell) == true)
                    {
                        AddDye(msg.Cell, PointI.Zero, true, StageSortingOrder.Dye);
                        break;
                    }
                }
                return;
            }

            // 폭탄(보우)으로 제거되는 경우 페인트
            if (msg.OrderEntity is Bomb bomb && stainedBombs.Contains(bomb))
            {
                // Cells under overlay, level or coffee tiles are skipped unless the tile is a pin
                // or ice tile. A plain color tile cleared by a stained bomb paints its cell.
                if (msg.Tile is OverlayTile == false && msg.Tile is LevelTile == false && msg.Tile is CoffeeTile == false || msg.Tile is PinTile || msg.Tile is IceTile)
                    AddDye(msg.Cell, PointI.Zero, true, StageSortingOrder.Dye);
            }
        }

        /// <summary>
        /// 폭탄 색 변경된 상태에서 폭발이 그 타일을 건너뛰는 경우 페인트 상태에서도 전환
        /// </summary>
        [Handler]
        private void Handler(Bomb.SkippedUsingBombTile msg)
        {
            // A stained bomb still paints a cell its blast skips.
            if (stainedBombs.Contains(msg.Bomb))
                AddDye(msg.Cell, PointI.Zero, true, StageSortingOrder.Dye);
        }

        /// <summary>
        /// 폭탄 파괴 이펙트를 받아 색 변경
        /// </summary>
        [Handler]
        private void Handler(Bomb.DestroyCell msg)
        {
            // Blocked and muffler cells are never painted by a blast.
            if (stageData.IsBlocked(msg.Cell) || muffler.IsMufflerCell(msg.Cell))
                return;

            // A full destruction paints right away, with none of the tile-type checks below.
            if (msg.IsDestroyCompletely)
            {
                if (stainedBombs.Contains(msg.Bomb))
                    AddDye(msg.Cell, PointI.Zero, true, StageSortingOrder.Dye);
                return;
            }

            var tile = grid.GetTile(msg.Cell);
            // Overlay가 기본 타일에 파괴 메시지를 보내고 자체 파괴는 건너뛰는 타입이 있기 때문에
            // Overlay의 경우 보우가 직접 파괴 시킨 기본 타일은 제외한다.
            if (tile != null)
            {
                // A tile still standing that is neither being destroyed nor invincible survived
                // the blast, so its cell stays unpainted.
                if (tile.CurrentState != Tile.State.Destroying && tile.IsInvincibleTile() == false)
                    return;
            }

            if (msg.TargetTile != null && msg.TargetTile is PinTile == false && msg.TargetTile is IceTile == false)
            {
                if ((msg.TargetTile is OverlayTile || msg.TargetTile is LevelTile) &&
                    msg.TargetTile.OrderEntity == msg.Bomb)
                    return;
            }

            if (msg.TargetTile is CoffeeTile)
                return;

            if (stainedBombs.Contains(msg.Bomb))
                AddDye(msg.Cell, PointI.Zero, true, StageSortingOrder.Dye);
        }

        /// <summary>
        /// The new bomb inherits the stain when its spawner is stained, and bombs from a dye bottle
        /// always start stained.
        /// </summary>
        [Handler]
        private void Handler(Bomb.Spawned msg)
        {
            // 스포너가 페인트 상태면 동일한 색의 폭탄 타일로 변경된다
            // 폭탄 알은 별개로 페인트 상태로 변경된다.
            var spawner = msg.Spawner as Bomb;
            if (stainedBombs.Contains(spawner) || msg.Bomb is DyeBottleBomb)
                stainedBombs.Add(msg.Bomb);
        }

        /// <summary>
        /// A bomb that lands on a painted cell becomes stained, which covers bombs moved onto
        /// paint.
        /// </summary>
        [Handler]
        private void Handler(Bomb.Located msg)
        {
            // gimmick 보우 위치 이동 감지
            if (cells.Contains(msg.Cell))
                stainedBombs.Add(msg.Bomb);
        }
        
        [Handler]
        private void Handler(Bomb.Complete msg)
        {
            stainedBombs.Remove(msg.Bomb);
        }

        /// <summary>
        /// When a swap puts a bomb tile next to paint, the painted side spreads onto the bomb's
        /// cell. The second argument is the direction from the bomb's cell to the painted cell.
        /// </summary>
        [Handler]
        private void Handler(Judge.Swapped msg)
        {
            // 버터플라이의 스와핑에 의해 교체되는 경우 페인트로 변경
            if (grid.GetTile(msg.To) is BombTile && cells.Contains(msg.From))
                AddDye(msg.To, msg.From - msg.To, true, StageSortingOrder.Dye);
            if (grid.GetTile(msg.From) is BombTile && cells.Contains(msg.To))
                AddDye(msg.From, msg.To - msg.From, true, StageSortingOrder.Dye);
        }

        [Handler]
        private void Handler(Judge.CombineBomb msg)
        {
            // Combining two bombs paints whichever cell is not yet painted when the other one is;
            // if both are painted, AddDye's duplicate check does nothing.
            if (cells.Contains(msg.Tile.Cell))
                AddDye(msg.Other.Cell, msg.Tile.Cell - msg.Other.Cell, true, StageSortingOrder.Dye);
            if (cells.Contains(msg.Other.Cell))
                AddDye(msg.Tile.Cell, msg.Other.Cell - msg.Tile.Cell, true, StageSortingOrder.Dye);
        }

        // 버터플라이 보우 확률 이슈로 분리
        [Handler]
        private void Handler(ButterflyBomb.TestSpread msg)
        {
            // 색 변경 상태가 아니면 무시
            if (stainedBombs.Contains(msg.Bomb) == false)
                return;
            
            if (cells.Contains(msg.Target))
                return;

            // Blocked, muffler, empty or invincible targets leave the stain unchanged.
            if (stageData.IsBlocked(msg.Target) || muffler.IsMufflerCell(msg.Target))
                return;
                        
            // pin, ice 2레벨은 보충 감지
            var tile = grid.GetTile(msg.Target);
            if (tile == null || tile.IsInvincibleTile())
                return;
            
            var pinTile = tile as PinTile;
            var iceTile = tile as IceTile;
            if ((pinTile == null || pinTile.Level != 1) && (iceTile == null || iceTile.Level != 1) && (tile is OverlayTile || tile is LevelTile || tile is CoffeeTile))
            {
                stainedBombs.Remove(msg.Bomb);
            }
        }

        [Handler]
        private bool Handler(IsStainedBombQuery qry)
        {
            qry.IsStained = stainedBombs.Contains(qry.Bomb);
            return true;
        }

        public bool IsSpread(PointI cell)
        {
            return cells.Contains(cell);
        }

        /// <summary>
        /// Adds one painted cell. During setup (IsInitialized false) the active-cell check is
        /// bypassed; afterwards, cells outside the active grid are ignored, and a cell already
        /// painted returns at once with no sprite and no message.
        /// </summary>
        private void AddDye(PointI cell, PointI fromDir, bool tween = true, StageSortingOrder sortingOrder = StageSortingOrder.Dye)
        {
            if (IsInitialized && grid.ActiveCells.Contains(cell) == false)
                return;

            if (cells.Add(cell) == false)
                return;

            var pos = Coordinates.CellToWorld(cell);
            if (tween)
            {
                // The splash effect only plays for live spreads, not for paint loaded at setup.
                FXPlayer.PlayOneShot("FX/Prefab/Fx_paint_spread_01", pos, 1, 0, 2.5f);
            }

            ClonePrefab("Stage/DyeFill", dyeRootTr, pos, tween, sortingOrder);
            // One message instance is reused, with its Cell overwritten before each dispatch.
            spreadMsg.Cell = cell;
            spreadMsg.Dispatch();

            needUpdateOutLine = true;
        }

        /// <summary>
        /// Rebuilds the border in three passes. It first collects the current border and removes
        /// pieces from cells that left it. It then finds the border cells next to newly painted
        /// cells, removes their pieces and draws them again, since their shape depends on their
        /// painted neighbours. Last, it saves the painted and border sets for the next call.
        /// </summary>
        private void UpdateOutLines(bool tween = true)
        {
            needUpdateOutLine = false;

            // 외각선 표시
            outLineCells.Clear();
            foreach (var cell in cells)
                FindOutLines(cell, outLineCells);

            // A border cell that becomes painted is no longer in outLineCells, so its pieces are
            // removed here; RemoveOutLine does nothing for cells with no container.
            foreach (var outline in lastOutLineCells)
            {
                if (outLineCells.Contains(outline) == false)
                    RemoveOutLine(outline);
            }

            updateOutLineCells.Clear();
            // 페인트 셀 정보가 추가된 경우에 대해서만 라인 체크
            foreach (var cell in cells)
            {
                if (lastCells.Contains(cell) == false)
                    FindOutLines(cell, updateOutLineCells);
            }

            // Removing before adding stops AddPart from stacking a second set of pieces in the
            // same container.
            foreach (var outLine in updateOutLineCells)
            {
                RemoveOutLine(outLine);
                AddOutLine(outLine, tween);
            }

            lastCells.Clear();
            lastCells.AddRange(cells);
            lastOutLineCells.Clear();
            lastOutLineCells.AddRange(outLineCells);
        }

        /// <summary>
        /// Adds each of the eight neighbours of a painted cell that is not itself painted. Example:
        /// a lone painted cell adds all eight neighbours.
        /// </summary>
        private void FindOutLines(PointI cell, HashSet<PointI> set)
        {
            if (cells.Contains(cell.NextTop) == false)
                set.Add(cell.NextTop);
            if (cells.Contains(cell.NextBottom) == false)
                set.Add(cell.NextBottom);
            if (cells.Contains(cell.NextRight) == false)
                set.Add(cell.NextRight);
            if (cells.Contains(cell.NextLeft) == false)
                set.Add(cell.NextLeft);
            if (cells.Contains(cell.NextRT) == false)
                set.Add(cell.NextRT);
            if (cells.Contains(cell.NextLT) == false)
                set.Add(cell.NextLT);
            if (cells.Contains(cell.NextRB) == false)
                set.Add(cell.NextRB);
            if (cells.Contains(cell.NextLB) == false)
                set.Add(cell.NextLB);
        }

        /// <summary>
        /// Despawns the outline pieces tied to one border cell, found by a linear search of
        /// prefabPos. It also drops them from the fade queue, then returns the empty container to
        /// the pool.
        /// </summary>
        private void RemoveOutLine(PointI cell)
        {
            if (outLines.ContainsKey(cell) == false)
                return;

            var prefabKeys = prefabPos.Where(pos => pos.Value == cell).ToArray();
            foreach (var prefabKey in prefabKeys)
            {
                // 셀 정보는 출력할 때만 필요함
                PrefabPool.Despawn(prefabs[prefabKey.Key]);
                prefabs.Remove(prefabKey.Key);
                prefabPos.Remove(prefabKey.Key);

                tweenPrefabs.Remove(prefabKey.Key);
                tweenKeys.Remove(prefabKey.Key);
            }

            outLinePool.Push(outLines[cell]);
            outLines.Remove(cell);
        }

        /// <summary>
        /// Chooses pieces for a border cell from its painted neighbours; each "Out" flag means that
        /// neighbour is painted. A painted orthogonal neighbour gets a side piece half a cell
        /// toward it, and top uses a y offset of -0.5. Each corner then takes one case in turn:
        /// both orthogonal neighbours painted gives an inner corner, one orthogonal plus the
        /// diagonal gives nothing or a side extension, and the diagonal alone gives an outer
        /// corner. Example: only NextLT painted gives DyeCornerOutRB at (-0.5, -0.5).
        /// </summary>
        private void AddOutLine(PointI cell, bool tween)
        {
            var topOut = cells.Contains(cell.NextTop);
            var rightOut = cells.Contains(cell.NextRight);
            var bottomOut = cells.Contains(cell.NextBottom);
            var leftOut = cells.Contains(cell.NextLeft);
            var ltOut = cells.Contains(cell.NextLT);
            var rtOut = cells.Contains(cell.NextRT);
            var rbOut = cells.Contains(cell.NextRB);
            var lbOut = cells.Contains(cell.NextLB);

            if (topOut == true)
                AddPart("Stage/DyeSideBottom", cell, new Vector2(0, -0.5f), tween);
            if (rightOut == true)
                AddPart("Stage/DyeSideLeft", cell, new Vector2(0.5f, 0), tween);
            if (bottomOut == true)
                AddPart("Stage/DyeSideTop", cell, new Vector2(0, 0.5f), tween);
            if (leftOut == true)
                AddPart("Stage/DyeSideRight", cell, new Vector2(-0.5f, 0), tween);
            if (topOut == true && leftOut == true)
            {
                // 왼쪽 위 코너부터 시계방향으로 판정
                AddPart("Stage/DyeCornerInLT", cell, new Vector2(-0.5f, -0.5f), tween);
            }
            else if (topOut == true && ltOut == true)
            {
                // 없음
            }
            else if (leftOut == true && ltOut == true)
            {
                // 없음
            }
            else if (ltOut == true)
            {
                AddPart("Stage/DyeCornerOutRB", cell, new Vector2(-0.5f, -0.5f), tween);
            }

            if (topOut == true && rightOut == true)
            {
                AddPart("Stage/DyeCornerInRT", cell, new Vector2(0.5f, -0.5f), tween);
            }
            else if (topOut == true && rtOut == true)
            {
                AddPart("Stage/DyeSideBottom", cell, new Vector2(0.5f, -0.5f), tween);
            }
            else if (rightOut == true && rtOut == true)
            {
                // 없음
            }
            else if (rtOut == true)
            {
                AddPart("Stage/DyeCornerOutLB", cell, new Vector2(0.5f, -0.5f), tween);
            }

            if (bottomOut == true && leftOut == true)
            {
                AddPart("Stage/DyeCornerInLB", cell, new Vector2(-0.5f, 0.5f), tween);
            }
            else if (bottomOut == true && lbOut == true)
            {
                // 없음
            }
            else if (leftOut == true && lbOut == true)
            {
                AddPart("Stage/DyeSideRight", cell, new Vector2(-0.5f, 0.5f), tween);
            }
            else if (lbOut == true)
                AddPart("Stage/DyeCornerOutRT", cell, new Vector2(-0.5f, 0.5f), tween);

            if (bottomOut == true && rightOut == true)
                AddPart("Stage/DyeCornerInRB", cell, new Vector2(0.5f, 0.5f), tween);
            else if (bottomOut == true && rbOut == true)
                AddPart("Stage/DyeSideTop", cell, new Vector2(0.5f, 0.5f), tween);
            else if (rightOut == true && rbOut == true)
                AddPart("Stage/DyeSideLeft", cell, new Vector2(0.5f, 0.5f), tween);
            else if (rbOut == true)
                AddPart("Stage/DyeCornerOutLT", cell, new Vector2(0.5f, 0.5f), tween);
        }

        /// <summary>
        /// Takes a container for the cell from the pool or creates one, then puts it at the cell's
        /// position, so offsets are local to the cell. It spawns the piece under the container and
        /// records the piece's cell for RemoveOutLine.
        /// </summary>
        private void AddPart(string name, PointI cell, Vector2 offset, bool tween, StageSortingOrder sortingOrder = StageSortingOrder.Dye)
        {
            if (outLines.ContainsKey(cell) == false)
            {
                if(0 < outLinePool.Count)
                    outLines[cell] = outLinePool.Pop();
                else
                {
                    outLines[cell] = new GameObject("outLine");
                    outLines[cell].GetHashCode();
                    dyeRootTr.AttachChild(outLines[cell].transform);
                }
                outLines[cell].transform.localPosition = Coordinates.CellToWorld(cell.ToVector2());
            }
            
            var prefab = ClonePrefab(name, outLines[cell].transform, Coordinates.CellToWorld(offset), tween, sortingOrder);
            prefabPos.Add(prefab.GetHashCode(), cell);
        }

        /// <summary>
        /// Fades sprites in over TWEEN_TIME seconds of game time and ends once nothing is queued.
        /// </summary>
        private IEnumerator TweenChore()
        {
            while (0 < tweenPrefabs.Count)
            {
                // 게임 시간을 적용한 시간 증감
                float delta = Time.deltaTime * Time.timeScale;
                // The loop walks backwards so that RemoveAt(i) does not shift entries not yet
                // visited.
                for (int i = tweenKeys.Count - 1; 0 <= i; i--)
                {
                    var key = tweenKeys[i];
                    // A sprite despawned during its fade is dropped from the queue without being
                    // touched.
                    if (prefabs.ContainsKey(key) == false)
                    {
                        tweenPrefabs.Remove(key);
                        tweenKeys.RemoveAt(i);
                        continue;
                    }

                    var time = tweenPrefabs[key] + delta;
                    var render = prefabs[key].FindChild<SpriteRenderer>("Sprite");
                    if (time < TWEEN_TIME)
                    {
                        // Alpha follows the CubicOut curve of the elapsed fraction; once the time
                        // reaches 1 second, the sprite is set fully opaque and leaves the queue.
                        float easingValue = Easing.CubicOut(time/TWEEN_TIME);
                        render.color = Color.white.OverrideAlpha(easingValue);
                        tweenPrefabs[key] = time;
                    }
                    else
                    {
                        tweenPrefabs.Remove(key);
                        tweenKeys.RemoveAt(i);
                        render.color = Color.white;
                    }
                }

                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Spawns a pooled prefab under the parent, registers it by hash code and sets its sorting
        /// order. A tweened sprite starts fully transparent and is queued for TweenChore; otherwise
        /// it is shown opaque at once.
        /// </summary>
        private GameObject ClonePrefab(string name, Transform parentTr, Vector3 pos, bool tween, StageSortingOrder sortingOrder)
        {
            var obj = PrefabPool.Spawn(name, parentTr);
            prefabs.Add(obj.GetHashCode(), obj);
            obj.SetActive(true);
            obj.transform.localPosition = pos;
            
            var render = obj.FindChild<SpriteRenderer>("Sprite");
            render.SetSortingOrder(sortingOrder);
            
            if (tween)
            {
                render.color = Color.white.OverrideAlpha(0);
                tweenPrefabs.Add(obj.GetHashCode(), 0);
                tweenKeys.Add(obj.GetHashCode());
            }
            else
                render.color = Color.white;

            return obj;
        }

        /// <summary>
        /// Dispatched once for each newly painted cell.
        /// </summary>
        public class Spread : MessageBase
        {
            public PointI Cell;
        }

        public class IsStainedBombQuery : QueryBase
        {
            public Bomb Bomb;
            [Reply]
            public bool IsStained;
        }
    }
}
