/*
 * Holds the board's cell state: which tile occupies each cell, which entities lock or deactivate
 * each cell, and which cells lie in the current 11 by 9 active area. Occupy, Unoccupy and Swap
 * keep the occupancy table and the tile-to-cell map in step, and Occupy and Unoccupy dispatch one
 * message per cell changed. Lock and Unlock keep a set of holders per cell and report changes.
 * GetCells builds filtered cell lists that GetTiles and GetTileCount build on. The tables are
 * sized from StageData in OnSetup and emptied in OnCleanup, so queries rely on setup having run.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class Grid : ResettableEntity
    {
        [Injection] StageData stageData;
        /// <summary>
        /// Tile per cell; a multi-cell tile is stored in every cell of its footprint.
        /// </summary>
        Melvezo.List2D<Tile> occupancy = new List2D<Tile>();
        /// <summary>
        /// Set of lock holders per cell; a cell counts as locked while its set has any entry.
        /// </summary>
        Melvezo.List2D<HashSet<EntityBase>> locks = new List2D<HashSet<EntityBase>>();
        /// <summary>
        /// Entities that have deactivated each cell; IsActive is false while any remain.
        /// </summary>
        Melvezo.List2D<HashSet<EntityBase>> deactivates = new List2D<HashSet<EntityBase>>();
        /// <summary>
        /// Cell passed to Occupy for each placed tile; a multi-cell footprint extends from it in +x
        /// and +y.
        /// </summary>
        Dictionary<Tile, PointI> tileToCell = new Dictionary<Tile, PointI>();
        /// <summary>
        /// Scratch collections reused by GetTiles and GetCells. The lists those methods return are
        /// these same instances and are overwritten by the next call.
        /// </summary>
        List<Tile> tempTiles = new List<Tile>();
        List<PointI> tempCells = new List<PointI>();
        HashSet<PointI> tempSet = new HashSet<PointI>();
        List<PointI> activeCells = new List<PointI>();
        /// <summary>
        /// Message instances are reused for every dispatch, so a handler that keeps one sees its
        /// fields change on the next dispatch.
        /// </summary>
        Occupied occupiedMsg = new Occupied();
        Unoccupied unoccupiedMsg = new Unoccupied();
        Locked lockedMsg = new Locked();
        Unlocked unlockedMsg = new Unlocked();
        public class Occupied : MessageBase { public Tile Tile; public PointI Cell; }
        public class Unoccupied : MessageBase { public PointI Cell; }
        public class Locked : MessageBase { public PointI Cell; public EntityBase Entity; }
        /// <summary>
        /// Completely is true when the removed holder was the last one on the cell.
        /// </summary>
        public class Unlocked : MessageBase { public PointI Cell; public EntityBase Entity; public bool Completely; }
        public class ActiveAreaChanged : MessageBase { public RectI ActiveArea; }

        public PointI Size { get; private set; }
        public RectI ActiveArea { get; private set; }
        public ReadOnlyList<PointI> ActiveCells { get; private set; }
        public int SceneIndex { get; private set; }

        protected override bool OnSetup()
        {
            SceneIndex = -1;

            Size = stageData.Size;

            occupancy.SetSize(stageData.Size);
            // The read-only wrapper over activeCells is created on the first setup and kept across
            // resets.
            ActiveCells = ActiveCells ?? new ReadOnlyList<PointI>(activeCells);

            locks.SetSize(stageData.Size);
            // Lock, Unlock and IsLocked index these per-cell sets directly, so they are filled
            // here before any use.
            locks.FillNew();

            deactivates.SetSize(stageData.Size);
            deactivates.FillNew();

            return true;
        }

        protected override void OnCleanup()
        {
            Size = PointI.Zero;
            occupancy.Clear();
            activeCells.Clear();

            locks.Clear();
            deactivates.Clear();
        }

        public void SetActiveArea(int sceneIndex)
        {
            SetActiveArea(this.stageData.Scenes[sceneIndex].Origin);
            // SceneIndex is assigned after the origin overload runs, because that overload resets
            // it to -1.
            this.SceneIndex = sceneIndex;
            new ActiveAreaChanged() { ActiveArea = this.ActiveArea }.Dispatch();
        }

        public void SetActiveArea(PointI origin)
        {
            // An arbitrary origin need not match any scene, so the scene is marked unknown here.
            SceneIndex = -1;

            // The active area is always 11 by 9 cells. Example: origin (0, 9) covers x 0 to 10 and
            // y 9 to 17, and only cells that also appear in stageData.Cells enter activeCells.
            ActiveArea = RectI.FromPosSize(origin, new PointI(11, 9));

            activeCells.Clear();

            for (int i = ActiveArea.Left; i < ActiveArea.Right; i++)
                for (int j = ActiveArea.Top; j < ActiveArea.Bottom; j++)
                {
                    PointI cell = new PointI(i, j);
                    if (stageData.Cells.Contains(cell))
                        activeCells.Add(cell);
                }
        }

        public bool Occupy(Tile tile, PointI cell)
        {
            if (tile == null) return false;

            // The footprint must lie inside the grid and the origin cell must be empty; otherwise
            // nothing changes and false is returned.
            if (!IsInside(cell, tile.GetSize()) || occupancy[cell] != null)
                return false;

            // Example: a 2 by 2 tile at (3, 4) fills (3, 4), (4, 4), (3, 5) and (4, 5) and
            // dispatches four Occupied messages, while tileToCell records only (3, 4).
            PointI size = tile.GetSize();
            for (int i = 0; i < size.y; i++)
                for (int j = 0; j < size.x; j++)
                {
                    PointI target = new PointI(cell.x + j, cell.y + i);
                    occupancy[target] = tile;

                    occupiedMsg.Tile = tile;
                    occupiedMsg.Cell = target;
                    occupiedMsg.Dispatch();
                }

            // The map is written before UpdateCellFromGrid runs, the same order Swap uses.
            tileToCell.AddOrUpdate(tile, cell);

            tile.UpdateCellFromGrid();

            return true;
        }

        public void Unoccupy(Tile tile)
        {
            PointI cell;
            var size = tile.GetSize();
            // Multi-cell tiles clear their footprint starting from tile.Cell. Single-cell tiles
            // rely on the map and are left alone if they were never placed.
            if (size != new PointI(1, 1))
            {
                cell = tile.Cell;

                for (int i = 0; i < size.y; i++)
                {
                    for (int j = 0; j < size.x; j++)
                    {
                        var target = new PointI(cell.x + j, cell.y + i);
                        occupancy[target] = null;
                        unoccupiedMsg.Cell = target;
                        unoccupiedMsg.Dispatch();
                    }
                }

                tileToCell.Remove(tile);
            }
            else
            {
                if (tileToCell.TryGetValue(tile, out cell))
                {
                    occupancy[cell] = null;
                    tileToCell.Remove(tile);
                    unoccupiedMsg.Cell = cell;
                    unoccupiedMsg.Dispatch();
                }
            }
        }

        public void Lock(IEnumerable<PointI> cells, EntityBase entity, bool silently = false)
        {
            foreach (PointI cell in cells)
            {
                Lock(cell, entity, silently);
            }
        }

        public void Lock(PointI cell, EntityBase entity, bool silently = false)
        {
            // Cells outside the grid are ignored. HashSet.Add returns false for an entity that
            // already holds the lock, so a repeat lock sends no message. Locks are per holder, so
            // the cell stays locked until every holder unlocks it.
            if (locks.IsInside(cell) && locks[cell].Add(entity))
            {
                if (!silently)
                {
                    lockedMsg.Cell = cell;
                    lockedMsg.Entity = entity;

                    lockedMsg.Dispatch();
                }
            }
        }

        public void Unlock(IEnumerable<PointI> cells, EntityBase entity, bool silently = false)
        {
            foreach (PointI cell in cells)
            {
                Unlock(cell, entity, silently);
            }
        }

        public void Unlock(PointI cell, EntityBase entity, bool silently = false)
        {
            // Only a removal that actually happened is reported, and Completely is computed after
            // the removal.
            if (locks.IsInside(cell) && locks[cell].Remove(entity))
            {
                if (!silently)
                {
                    unlockedMsg.Cell = cell;
                    unlockedMsg.Entity = entity;
                    unlockedMsg.Completely = locks[cell].Count == 0;

                    unlockedMsg.Dispatch();
                }
            }
        }

        public void DeactivateCell(PointI cell, EntityBase entity)
        {
            // Deactivation is tracked per entity like locks, so a cell becomes active again only
            // after every entity that deactivated it has activated it.
            deactivates[cell].Add(entity);
        }

        public void ActivateCell(PointI cell, EntityBase entity)
        {
            deactivates[cell].Remove(entity);
        }

        public PointI GetCell(Tile tile)
        {
            // A tile that is not placed on the grid yields Coordinates.INVALID_CELL.
            return GetCell(tile, Coordinates.INVALID_CELL);
        }

        public PointI GetCell(Tile tile, PointI defaultValue)
        {
            PointI pointI;
            if (tileToCell.TryGetValue(tile, out pointI))
            {
                return pointI;
            }

            return defaultValue;
        }

        public Tile GetTile(PointI cell, bool allowNotActive = false)
        {
            // With allowNotActive only the grid bounds are checked. Otherwise the cell must pass
            // IsActive, so deactivated cells and cells outside the active area or the stage read
            // as null.
            if (allowNotActive)
            {
                if (!IsInside(cell))
                    return null;
            }
            else
            {
                if (!IsActive(cell))
                    return null;
            }

            return occupancy[cell];
        }

        public T GetTile<T>(PointI cell, bool allowNotActive = false) where T : Tile
        {
            return GetTile(cell, allowNotActive) as T;
        }

        public void Swap(PointI cellA, PointI cellB)
        {
            // The two cells' occupants are exchanged, and either one may be null; no Occupied or
            // Unoccupied messages are sent.
            Tile tileA = occupancy[cellA];
            Tile tileB = occupancy[cellB];

            occupancy[cellA] = tileB;
            occupancy[cellB] = tileA;

            if (tileA != null)
            {
                tileToCell[tileA] = cellB;
                tileA.UpdateCellFromGrid();
            }

            if (tileB != null)
            {
                tileToCell[tileB] = cellA;
                tileB.UpdateCellFromGrid();
            }
        }

        public bool IsActive(PointI cell)
        {
            // A cell is active when it is in bounds, no entity has deactivated it, it lies in the
            // active area and the stage defines it.
            return IsInside(cell) && deactivates[cell].Count == 0 && IsInsideActiveArea(cell) && stageData.Cells.Contains(cell);
        }

        public bool IsInsideActiveArea(PointI cell)
        {
            return ActiveArea.IsContained(cell);
        }

        public bool IsInside(PointI cell)
        {
            return 0 <= cell.x && cell.x < Size.x && 0 <= cell.y && cell.y < Size.y;
        }

        public bool IsInside(PointI cell, PointI size)
        {
            // Example: a 2 by 2 tile at (10, 5) on an 11-wide grid needs (11, 5), which is out of
            // bounds, so the result is false.
            if (size.x == 1 && size.y == 1)
                return IsInside(cell);

            for (int i = 0; i < size.y; i++)
            {
                for (int j = 0; j < size.x; j++)
                {
                    var checkCell = new PointI(cell.x + j, cell.y + i);
                    if (!IsInside(checkCell))
                        return false;
                }
            }
            

            return true;
        }

        public bool IsLocked(PointI cell)
        {
            return locks[cell].Count > 0;
        }

        public bool IsLocked(PointI cell, EntityBase ignore)
        {
            // A null ignore means any holder counts.
            if (ignore == null)
                return IsLocked(cell);

            // Returns true as soon as a holder other than ignore is found.
            foreach (EntityBase entity in locks[cell])
            {
                if (entity == ignore)
                    continue;

                return true;
            }

            return false;
        }

        public bool IsLocked<T>(PointI cell, EntityBase ignore = null) where T : EntityBase
        {
            // Only holders of type T count, and ignore is skipped.
            foreach (EntityBase entity in locks[cell])
            {
                if (entity == ignore)
                    continue;

                if (entity is T)
                    return true;
            }

            return false;
        }

        public HashSet<EntityBase> GetLockedEntities(PointI cell)
        {
            // This is the grid's own set, so changing it changes the cell's lock state.
            return locks[cell];
        }

        public bool IsEmpty(PointI cell)
        {
            return occupancy[cell] == null;
        }

        public List<Tile> GetTiles<T>(bool recursive = true, FindOptions options = FindOptions.None) where T : Tile
        {
            tempTiles.Clear();

            var cells = GetCells(options);

            foreach (PointI cell in cells)
            {
                Tile tile = occupancy[cell];

                // Overlay tiles are unwrapped through ContainTileRaw until a T is found or the
                // chain ends, and a null or non-overlay tile stops the search. With recursive
                // false only the direct occupant is tested.
                while (recursive && tile is T == false)
                {
                    ContainableOverlayTile hasContainTile = tile as ContainableOverlayTile;

                    if (hasContainTile != null)
                    {
                        tile = hasContainTile.ContainTileRaw;
                        continue;
                    }

                    break;
                }

                if (tile is T)
                    tempTiles.AddIfNotExist(occupancy[cell]);
            }

            return tempTiles;
        }

        public List<PointI> GetCells(FindOptions options = FindOptions.None)
        {
            tempCells.Clear();

            // AllowNotActive starts from every stage cell; otherwise the list starts from the
            // cells of the current active area only.
            if (options.HasFlag(FindOptions.AllowNotActive))
            {
                tempCells.AddRange(stageData.Cells);
            }
            else
            {
                tempCells.AddRange(activeCells);
            }

            if (options.HasFlag(FindOptions.Occupied))
            {
                // Removal runs from the end so RemoveAt does not shift entries not yet visited.
                for (int i = tempCells.Count - 1; i >= 0; i--)
                {
                    if (!occupancy.IsInside(tempCells[i]) || occupancy[tempCells[i]] == null)
                    {
                        tempCells.RemoveAt(i);
                    }
                }
            }

            // At most one of the area filters below applies, checked in this order. Each needs a
            // known SceneIndex; without one it logs a warning and returns the list unfiltered by
            // area.
            if (options.HasFlag(FindOptions.CurrentAreaOnly))
            {
                if (SceneIndex < 0)
                {
                    Debug.LogWarning("Current scene unknown");
                    return tempCells;
                }

                SceneInfo currentScene = stageData.Scenes[SceneIndex];

                // Keeps cells inside the current scene's 11 by 9 rectangle. Example: origin (11,
                // 0) keeps x 11 to 21 and y 0 to 8.
                RectI sceneRange = RectI.FromPosSize(currentScene.Origin, new PointI(11, 9));

                for (int i = tempCells.Count - 1; i >= 0; i--)
                {
                    PointI searchPos = tempCells[i];

                    if (sceneRange.Left <= searchPos.x && searchPos.x < sceneRange.Right)
                    {
                        if (sceneRange.Top <= searchPos.y && searchPos.y < sceneRange.Bottom)
                        {
                            continue;
                        }
                    }

                    tempCells.RemoveAt(i);
                }
            }
            else if (options.HasFlag(FindOptions.WithoutNextSceneArea))
            {
                if (SceneIndex < 0)
                {
                    Debug.LogWarning("Current scene unknown");
                    return tempCells;
                }

                // On the last scene there is no next scene, so nothing is removed.
                if (SceneIndex + 1 > stageData.Scenes.Count - 1)
                    return tempCells;

                SceneInfo nextScene = stageData.Scenes[SceneIndex + 1];

                RectI sceneRange = RectI.FromPosSize(nextScene.Origin, new PointI(11, 9));

                for (int i = sceneRange.Left; i < sceneRange.Right; i++)
                    for (int j = sceneRange.Top; j < sceneRange.Bottom; j++)
                    {
                        PointI cell = new PointI(i, j);
                        tempCells.Remove(cell);
                    }
            }
            else if (options.HasFlag(FindOptions.WithoutNotPlayedSceneArea))
            {
                if (SceneIndex < 0)
                {
                    Debug.LogWarning("Current scene unknown");
                    return tempCells;
                }

                if (SceneIndex + 1 > stageData.Scenes.Count - 1)
                    return tempCells;

                // Removes every cell of all scenes after the current one.
                for (int s = SceneIndex + 1; s < stageData.Scenes.Count; s++)
                {
                    SceneInfo nextScene = stageData.Scenes[s];

                    RectI sceneRange = RectI.FromPosSize(nextScene.Origin, new PointI(11, 9));

                    for (int i = sceneRange.Left; i < sceneRange.Right; i++)
                        for (int j = sceneRange.Top; j < sceneRange.Bottom; j++)
                        {
                            PointI cell = new PointI(i, j);
                            tempCells.Remove(cell);
                        }
                }
                
            }
            else if (options.HasFlag(FindOptions.PlayedSceneArea))
            {
                if (SceneIndex < 0)
                {
                    Debug.LogWarning("Current scene unknown");
                    return tempCells;
                }

                if (SceneIndex + 1 > stageData.Scenes.Count - 1)
                    return tempCells;

                // Builds the union of all scenes up to and including the current one, then keeps
                // only the list cells that fall in that set.
                tempSet.Clear();

                for (int s = 0; s <= SceneIndex; s++)
                {
                    SceneInfo nextScene = stageData.Scenes[s];

                    RectI sceneRange = RectI.FromPosSize(nextScene.Origin, new PointI(11, 9));

                    for (int i = sceneRange.Left; i < sceneRange.Right; i++)
                        for (int j = sceneRange.Top; j < sceneRange.Bottom; j++)
                        {
                            PointI cell = new PointI(i, j);
                            tempSet.Add(cell);
                        }
                }

                for (int i = tempCells.Count - 1; i > -1; i--)
                {
                    if(!tempSet.Contains(tempCells[i]))
                    {
                        tempCells.RemoveAt(i);
                    }
                }
            }


            return tempCells;
        }

        public int GetTileCount<T>(bool recursive = true, FindOptions options = FindOptions.None) where T : Tile
        {
            // Counts the list GetTiles returns, so a multi-cell or overlay tile counts once.
            var tilesTemp = GetTiles<T>(recursive, options);
            var count = tilesTemp.Count;
            return count;
        }
    }
}
