/*
 * Holds one puzzle stage (board size, counters, objectives, cell lists and per-cell dictionaries
 * keyed by PointI) and converts it to and from JSON text. NewFile builds a default full board, and
 * Load reads a stage's text, deserializes it and then hands it to StageAdjustModule when that
 * module is present. The SetTile* methods call ClearTile first, so a cell keeps only the extra
 * data of its current tile kind. Serialize and Deserialize go through
 * JsonTextWriter/JsonTextReader helpers in one fixed property order: the reader walks the
 * properties in the same sequence the writer emits them, with a few sections optional.
 */
using Melvezo;
using MT.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MT
{
    public class StageFile
    {
        /// <summary>
        /// Bounds used by AddCell and SetGravity: a cell is accepted only when 0 &lt;= x &lt;
        /// Size.x and 0 &lt;= y &lt; Size.y, and NewFile walks x over rows and y over columns.
        /// </summary>
        public PointI Size;                                    // 스테이지의 크기
        public int UsableColorCount;                        // 스테이지에 나올 수 있는 색의 개수
        public int MaxActionCount;                            // 스테이지의 action 수
        public int IcecreamSpawnMax;                        // 스테이지의 쿠키(Icecream)의 총 개수
        public List<ObjectiveInfo> Objectives = new List<ObjectiveInfo>();                // 스테이지의 목표

        /// <summary>
        /// AddCell skips duplicates, but Deserialize appends points exactly as stored, so this list
        /// mirrors the file.
        /// </summary>
        public List<PointI> Cells = new List<PointI>();                                    // 유효한 셀 좌표 목록
        public List<PointI> SpawnCells = new List<PointI>();                                // 유효한 셀 좌표 중에서 스폰 영역에 해당하는 셀 좌표 목록
        public List<PointI> VentCells = new List<PointI>();
        public List<SpawnInfo> SpawnInfos = new List<SpawnInfo>();                        // 스폰
        /// <summary>
        /// The public Deserialize always leaves at least one entry here, while NewFile and Reset
        /// leave it empty.
        /// </summary>
        public List<SceneInfo> Scenes = new List<SceneInfo>();
        /// <summary>
        /// Cells with no entry read as PointI.Bottom through GetGravity, so only non-default
        /// directions need storing.
        /// </summary>
        public Dictionary<PointI, PointI> Gravity = new Dictionary<PointI, PointI>();    // <key.셀좌표, value.중력방향>
        /// <summary>
        /// Main tile kind per cell; ColorInfo, BombInfo, GroupInfo, LevelInfo, DirectionInfo and
        /// MagicianHatInfos hold that kind's extra data and are cleared together by ClearTile,
        /// while SpawnTypes and SpawnIndex are not.
        /// </summary>
        public Dictionary<PointI, CellType> CellTypes = new Dictionary<PointI, CellType>();
        public Dictionary<PointI, SpawnType> SpawnTypes = new Dictionary<PointI, SpawnType>();
        public Dictionary<PointI, TileColor> ColorInfo = new Dictionary<PointI, TileColor>();
        public Dictionary<PointI, BombType> BombInfo = new Dictionary<PointI, BombType>();
        public Dictionary<PointI, int> GroupInfo = new Dictionary<PointI, int>();
        public Dictionary<PointI, int> LevelInfo = new Dictionary<PointI, int>();
        public Dictionary<PointI, PointI> DirectionInfo = new Dictionary<PointI, PointI>();
        public Dictionary<PointI, int> SpawnIndex = new Dictionary<PointI, int>();
        public Dictionary<PointI, MagicianHatInfo> MagicianHatInfos = new Dictionary<PointI, MagicianHatInfo>();
        /// <summary>
        /// Per-cell list of overlays; AddOverlayTile removes a matching type before appending, so a
        /// type is replaced rather than stacked.
        /// </summary>
        public Dictionary<PointI, List<OverlayTileInfo>> OverlayTiles = new Dictionary<PointI, List<OverlayTileInfo>>();
        public Dictionary<PointI, List<GimmickInfo>> Gimmicks = new Dictionary<PointI, List<GimmickInfo>>();
        public List<MufflerInfo> Mufflers = new List<MufflerInfo>();
        public List<PortalInfo> Portals = new List<PortalInfo>();

        /// <summary>
        /// Written and read under the JSON name "Tutorial", not under the field name.
        /// </summary>
        public StageTutorialInfo StageTutorialInfo = new StageTutorialInfo();

        /// <summary>
        /// Default board of 11 by 9 with every one of the 99 cells Filled; unlike a loaded stage,
        /// Scenes stays empty here.
        /// </summary>
        public static StageFile NewFile()
        {
            StageFile file = new StageFile();

            file.Size = new PointI(11, 9);
            file.UsableColorCount = 6;
            file.MaxActionCount = 99;
            file.IcecreamSpawnMax = 3;
            // 칸 설정
            for (int r = 0; r < file.Size.x; r++)
            {
                for (int c = 0; c < file.Size.y; c++)
                {
                    var cell = new PointI(r, c);
                    file.Cells.Add(cell);
                    file.CellTypes.Add(cell, CellType.Filled);

                }
            }
            return file;
        }

        /// <summary>
        /// The path is a level name turned into "Assets/MT/Resources/Level/{name}.txt"; the method
        /// returns null and logs an error when the text is empty or parsing throws, and noDetail
        /// stops parsing after the objectives.
        /// </summary>
        public static StageFile Load(string path, bool noDetail = false, bool loadFromHdd = false)
        {
            StageFile stageFile = new StageFile();

            var assetPath = string.Format("Assets/MT/Resources/Level/{0}.txt", path);
            string data;
            // loadFromHdd reads the asset path straight from the file system; otherwise the text
            // comes through ResourcesEx.
            if (loadFromHdd)
                data = File.ReadAllText(assetPath);
            else
                data = ResourcesEx.LoadText(assetPath);

            if (data.IsNullOrEmpty())
            {
                Debug.LogErrorFormat("잘못된 경로: TextAsset을 로드할 수 없음 (경로:{0})", path);
                return null;
            }

            try
            {
                // Any exception while parsing, including a duplicate key reaching a
                // Dictionary.Add, is caught below and turned into a null result.
                stageFile.Deserialize(data, noDetail);
            }
            catch (Exception e)
            {
                Debug.LogError("File: " + path + " / " +
                               e.Message + "\n" +
                               e.StackTrace);
                return null;
            }

            // Runs only after a successful parse and only when the module is registered, and it
            // may change the stage in place before it is returned.
            var adjuster = GameSystem.FindModule<StageAdjustModule>();
            if (adjuster != null)
                adjuster.FixStage(path, stageFile);

            return stageFile;
        }

        /// <summary>
        /// Returns every field to an empty state; the private Deserialize calls it first so
        /// optional sections missing from the JSON do not keep data from an earlier load.
        /// </summary>
        public void Reset()
        {
            Size = PointI.Zero;
            UsableColorCount = 0;
            MaxActionCount = 0;
            IcecreamSpawnMax = 0;
            Objectives.Clear();
            Cells.Clear();
            SpawnCells.Clear();
            VentCells.Clear();
            SpawnInfos.Clear();
            Scenes.Clear();
            Gravity.Clear();
            CellTypes.Clear();
            SpawnTypes.Clear();
            ColorInfo.Clear();
            BombInfo.Clear();
            GroupInfo.Clear();
            LevelInfo.Clear();
            SpawnIndex.Clear();
            MagicianHatInfos.Clear();
            DirectionInfo.Clear();
            OverlayTiles.Clear();
            Gimmicks.Clear();
            Mufflers.Clear();
            Portals.Clear();
            StageTutorialInfo.Clear();
        }

        /// <summary>
        /// Out-of-range cells are dropped without notice: with Size (11, 9), (10, 8) is added and
        /// (11, 0) is ignored.
        /// </summary>
        public void AddCell(PointI cell)
        {
            if (cell.x < 0 || cell.x > Size.x - 1 || cell.y < 0 || cell.y > Size.y - 1)
                return;

            Cells.AddIfNotExist(cell);
        }

        /// <summary>
        /// No bounds check here, and the cell's entries in CellTypes and the other dictionaries are
        /// left in place.
        /// </summary>
        public void RemoveCell(PointI cell)
        {
            Cells.Remove(cell);
        }

        public PointI GetGravity(PointI cell)
        {
            if (!Gravity.ContainsKey(cell))
                return PointI.Bottom;

            return Gravity[cell];
        }

        /// <summary>
        /// Same bounds rule as AddCell; AddOrUpdate replaces any direction already stored for the
        /// cell.
        /// </summary>
        public void SetGravity(PointI cell, PointI gravity)
        {
            if (cell.x < 0 || cell.x > Size.x - 1 || cell.y < 0 || cell.y > Size.y - 1)
                return;

            Gravity.AddOrUpdate(cell, gravity);
        }

        /// <summary>
        /// Leaves Cells, Gravity, SpawnTypes, SpawnIndex, OverlayTiles and Gimmicks untouched, so
        /// only the tile layer of the cell is reset.
        /// </summary>
        public void ClearTile(PointI cell)
        {
            CellTypes.Remove(cell);
            ColorInfo.Remove(cell);
            BombInfo.Remove(cell);
            GroupInfo.Remove(cell);
            LevelInfo.Remove(cell);
            DirectionInfo.Remove(cell);
            MagicianHatInfos.Remove(cell);
        }

        /// <summary>
        /// ClearTile must come first because Dictionary.Add throws on a key that already exists;
        /// the same holds for the other SetTile* methods.
        /// </summary>
        public void SetTileColor(PointI cell, TileColor color)
        {
            ClearTile(cell);
            CellTypes.Add(cell, CellType.Color);
            ColorInfo.Add(cell, color);
        }

        public void SetTileBomb(PointI cell, BombType bombType)
        {
            ClearTile(cell);
            CellTypes.Add(cell, CellType.Bomb);
            BombInfo.Add(cell, bombType);
        }

        public void SetTileGroup(PointI cell, int group)
        {
            ClearTile(cell);
            CellTypes.Add(cell, CellType.Group);
            GroupInfo.Add(cell, group);
        }

        /// <summary>
        /// locked chooses CellType.Random_L, otherwise CellType.Random; no colour or other extra
        /// data is stored.
        /// </summary>
        public void SetTileRandom(PointI cell, bool locked)
        {
            ClearTile(cell);
            CellTypes.Add(cell, locked ? CellType.Random_L : CellType.Random);
        }

        public void SetTileEmpty(PointI cell)
        {
            ClearTile(cell);
            CellTypes.Add(cell, CellType.Empty);
        }

        public void SetTile(PointI cell, CellType cellType, int level = 0)
        {
            SetTile(cell, cellType, PointI.Zero, level);
        }

        /// <summary>
        /// A zero direction stores no DirectionInfo entry and a level of 0 or less stores no
        /// LevelInfo entry: SetTile(c, t, (0,1), 2) writes both, SetTile(c, t) writes only the
        /// type.
        /// </summary>
        public void SetTile(PointI cell, CellType cellType, PointI direction, int level = 0)
        {
            ClearTile(cell);
            CellTypes.Add(cell, cellType);

            if (direction != PointI.Zero)
                DirectionInfo.Add(cell, direction);

            if (level > 0)
                LevelInfo.Add(cell, level);
        }

        public void ClearGimmick(PointI cell)
        {
            Gimmicks.Remove(cell);
        }

        /// <summary>
        /// Removes entries of the given type from the cell's list; with removeEmptyList the emptied
        /// list is dropped so the cell disappears from Gimmicks and from the written JSON.
        /// </summary>
        public void RemoveGimmick(PointI cell, GimmickType gimmickType, bool removeEmptyList = true)
        {
            if (!Gimmicks.ContainsKey(cell))
                return;

            Gimmicks[cell].Remove((GimmickInfo info) => { return info.Type == gimmickType; });

            if (removeEmptyList)
            {
                if (Gimmicks[cell].Count == 0)
                    Gimmicks.Remove(cell);
            }
        }

        /// <summary>
        /// Passes removeEmptyList false so the list is kept and the new entry is appended to it
        /// rather than to a fresh one.
        /// </summary>
        public void AddGimmick(PointI cell, GimmickType gimmickType)
        {
            RemoveGimmick(cell, gimmickType, false);

            if (!Gimmicks.ContainsKey(cell))
                Gimmicks.Add(cell, new List<GimmickInfo>());

            Gimmicks[cell].Add(new GimmickInfo
            {
                Type = gimmickType,
            });
        }

        public void ClearOverlayTile(PointI cell)
        {
            OverlayTiles.Remove(cell);
        }

        /// <summary>
        /// Same pattern as RemoveGimmick, matching on overlay type only, so the level plays no part
        /// in which entry goes.
        /// </summary>
        public void RemoveOverlayTile(PointI cell, OverlayTileType overlayTileType, bool removeEmptyList = true)
        {
            if (!OverlayTiles.ContainsKey(cell))
                return;

            OverlayTiles[cell].Remove((OverlayTileInfo info) => { return info.Type == overlayTileType; });

            if (removeEmptyList)
            {
                if (OverlayTiles[cell].Count == 0)
                    OverlayTiles.Remove(cell);
            }
        }

        /// <summary>
        /// Removing the same type first means adding an overlay that is already there updates its
        /// level: adding type A at level 1 and then A at level 3 leaves one A at 3.
        /// </summary>
        public void AddOverlayTile(PointI cell, OverlayTileType overlayTileType, int level)
        {
            RemoveOverlayTile(cell, overlayTileType, false);

            if (!OverlayTiles.ContainsKey(cell))
                OverlayTiles.Add(cell, new List<OverlayTileInfo>());

            OverlayTiles[cell].Add(new OverlayTileInfo
                                   {
                                       Type = overlayTileType,
                                       Level = level,
                                   });
        }

        /// <summary>
        /// Public entry that writes the whole stage into a string through the private writer below.
        /// </summary>
        public string Serialize()
        {
            using (StringWriter textWriter = new StringWriter())
            using (JsonTextWriter w = new JsonTextWriter(textWriter))
            {
                Serialize(w);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Replaces all current content, because the private reader resets first, and then inserts
        /// a scene with origin zero when none was read, which also happens when noDetail stops
        /// early.
        /// </summary>
        public void Deserialize(string json, bool noDetail = false)
        {
            using (StringReader textReader = new StringReader(json))
            using (JsonTextReader r = new JsonTextReader(textReader))
            {
                Deserialize(r, noDetail);
            }

            if (Scenes.Count == 0)
            {
                Scenes.Add(new SceneInfo() { Origin = PointI.Zero });
            }
        }

        /// <summary>
        /// Writes properties in the exact order the private Deserialize reads them; changing the
        /// order or a name here requires the same change there.
        /// </summary>
        private void Serialize(JsonTextWriter w)
        {
            w.StartObject();

            w.Property("Size", Size);
            w.Property("UsableColorCount", UsableColorCount);
            w.Property("MaxActionCount", MaxActionCount);
            w.Property("IcecreamSpawnMax", IcecreamSpawnMax);
            w.StartArrayProperty("Objectives");
            foreach (var info in Objectives)
                Serialize(w, info);
            w.End();

            w.Property("Cells", Cells);
            w.Property("SpawnCells", SpawnCells);
            w.Property("VentCells", VentCells);
            w.StartArrayProperty("SpawnInfos");
            foreach (var info in SpawnInfos)
                info.Serialize(w);
            w.End();
            w.StartArrayProperty("Scenes");
            foreach (var info in Scenes)
            {
                w.StartObject();
                w.Property("Origin", info.Origin);
                w.End();
            }
            w.End();

            // Dictionaries are flattened into one array of alternating key and value, so Gravity
            // with two entries becomes [key1, value1, key2, value2].
            w.StartArrayProperty("Gravity");
            foreach (var pair in Gravity)
            {
                w.Object(pair.Key);
                w.Object(pair.Value);
            }
            w.End();

            // Enum values are written as their integer values, so renumbering CellType or the
            // other enums changes how existing stage files read.
            w.StartArrayProperty("CellTypes");
            foreach (var pair in CellTypes)
            {
                w.Object(pair.Key);
                w.ValueEnumInt(pair.Value);
            }
            w.End();

            w.StartArrayProperty("SpawnTypes");
            foreach (var pair in SpawnTypes)
            {
                w.Object(pair.Key);
                w.ValueEnumInt(pair.Value);
            }
            w.End();

            w.StartArrayProperty("ColorInfo");
            foreach (var pair in ColorInfo)
            {
                w.Object(pair.Key);
                w.ValueEnumInt(pair.Value);
            }
            w.End();

            w.StartArrayProperty("BombInfo");
            foreach (var pair in BombInfo)
            {
                w.Object(pair.Key);
                w.ValueEnumInt(pair.Value);
            }
            w.End();

            w.StartArrayProperty("GroupInfo");
            foreach (var pair in GroupInfo)
            {
                w.Object(pair.Key);
                w.Value(pair.Value);
            }
            w.End();

            w.StartArrayProperty("LevelInfo");
            foreach (var pair in LevelInfo)
            {
                w.Object(pair.Key);
                w.Value(pair.Value);
            }
            w.End();

            w.StartArrayProperty("SpawnIndex");
            foreach (var pair in SpawnIndex)
            {
                w.Object(pair.Key);
                w.Value(pair.Value);
            }
            w.End();

            w.StartArrayProperty("MagicianHatInfos");
            foreach (var pair in MagicianHatInfos)
            {
                w.Object(pair.Key);
                pair.Value.Serialize(w);
            }
            w.End();

            w.StartArrayProperty("DirectionInfo");
            foreach (var pair in DirectionInfo)
            {
                w.Object(pair.Key);
                w.Object(pair.Value);
            }
            w.End();

            // Each cell is followed by an inner array of alternating type and level: a cell with
            // two overlays gives [type, level, type, level].
            w.StartArrayProperty("OverlayTiles");
            foreach (var pair in OverlayTiles)
            {
                w.Object(pair.Key); // cell
                w.StartArray();
                foreach (var info in pair.Value)
                {
                    w.ValueEnumInt(info.Type); // type
                    w.Value(info.Level); // level
                }
                w.End();
            }
            w.End();

            // Unlike overlays, the inner array holds only the gimmick types, one value per
            // gimmick.
            w.StartArrayProperty("Gimmicks");
            foreach (var pair in Gimmicks)
            {
                w.Object(pair.Key); // cell
                w.StartArray();
                foreach (var info in pair.Value)
                {
                    w.ValueEnumInt(info.Type); // type
                }
                w.End();
            }
            w.End();

            w.StartArrayProperty("Mufflers");
            foreach (var info in Mufflers)
            {
                w.StartObject();
                w.Property("Cells", info.Cells);
                w.End();
            }
            w.End();

            w.StartArrayProperty("Portals");
            foreach (var info in Portals)
            {
                w.StartObject();
                w.Property("In", info.In);
                w.Property("Out", info.Out);
                w.End();
            }
            w.End();

            // Written last; StageTutorialInfo writes its own value after this name.
            w.PropertyName("Tutorial");
            StageTutorialInfo.Serialize(w);

            w.End();
        }

        /// <summary>
        /// Reads one stage object in a fixed property order; properties read with PropertyName must
        /// be present, while Scenes, MagicianHatInfos, DirectionInfo, Mufflers, Portals and
        /// Tutorial are read only when TryPropertyName finds them next.
        /// </summary>
        private void Deserialize(JsonTextReader r, bool noDetail)
        {
            Reset();

            // Moves the reader onto the first token before the helpers start checking for the
            // object.
            r.Read();

            r.StartObject();

            r.Property("Size", out Size);
            // Missing counters fall back to 0 instead of failing.
            r.TryProperty("UsableColorCount", out UsableColorCount, 0);
            r.TryProperty("MaxActionCount", out MaxActionCount, 0);
            // Reads past an IcecreamSpawnCount property, which Serialize never writes, before
            // looking for IcecreamSpawnMax.
            r.DropProperty("IcecreamSpawnCount");
            r.TryProperty("IcecreamSpawnMax", out IcecreamSpawnMax, 0);
            Objectives.Clear();
            r.PropertyName("Objectives");
            r.StartArray();
            while (!r.TryEndArray())
            {
                ObjectiveInfo info;
                Deserialize(r, out info);
                Objectives.Add(info);
            }

            // With noDetail only the header and objectives are read; all other collections stay
            // empty from Reset and the closing of the object is never consumed.
            if (noDetail)
                return;

            Cells.Clear();
            r.PropertyName("Cells");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);

                Cells.Add(pt);
            }

            SpawnCells.Clear();
            r.PropertyName("SpawnCells");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);

                SpawnCells.Add(pt);
            }

            VentCells.Clear();
            r.PropertyName("VentCells");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);

                VentCells.Add(pt);
            }

            SpawnInfos.Clear();
            r.PropertyName("SpawnInfos");
            r.StartArray();
            while (!r.TryEndArray())
            {
                var spwanInfo = new SpawnInfo();
                spwanInfo.Deserialize(r);
                SpawnInfos.Add(spwanInfo);
            }

            // When absent, Scenes stays empty here and the public Deserialize adds the default
            // scene.
            if (r.TryPropertyName("Scenes"))
            {
                Scenes.Clear();
                r.StartArray();
                while (!r.TryEndArray())
                {
                    r.StartObject();
                    var info = new SceneInfo();
                    r.Property("Origin", out info.Origin);
                    Scenes.Add(info);
                    r.EndObject();
                }
            }

            Gravity.Clear();
            r.PropertyName("Gravity");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI startPt;
                r.Object(out startPt);
                PointI endPt;
                r.Object(out endPt);

                // Duplicate source cells make Dictionary.Add throw, and Load then returns null;
                // the same applies to every dictionary section below.
                Gravity.Add(startPt, endPt);
            }

            CellTypes.Clear();
            r.PropertyName("CellTypes");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);
                CellType cellType;
                r.ValueEnumInt(out cellType);

                CellTypes.Add(pt, cellType);
            }

            SpawnTypes.Clear();
            r.PropertyName("SpawnTypes");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);
                SpawnType spawnType;
                r.ValueEnumInt(out spawnType);

                SpawnTypes.Add(pt, spawnType);
            }

            ColorInfo.Clear();
            r.PropertyName("ColorInfo");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);
                TileColor color;
                r.ValueEnumInt(out color);

                ColorInfo.Add(pt, color);
            }

            BombInfo.Clear();
            r.PropertyName("BombInfo");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);
                BombType bombType;
                r.ValueEnumInt(out bombType);

                BombInfo.Add(pt, bombType);
            }

            GroupInfo.Clear();
            r.PropertyName("GroupInfo");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);
                // Takes the integer from the current token's value and then calls r.Read to step
                // past it; Convert.ToInt32 turns the number the reader holds into an int.
                GroupInfo.Add(pt, Convert.ToInt32(r.Value));
                r.Read();
            }

            LevelInfo.Clear();
            r.PropertyName("LevelInfo");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);
                LevelInfo.Add(pt, Convert.ToInt32(r.Value));
                r.Read();
            }
            SpawnIndex.Clear();
            r.PropertyName("SpawnIndex");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt;
                r.Object(out pt);
                SpawnIndex.Add(pt, Convert.ToInt32(r.Value));
                r.Read();
            }

            // Each entry is a cell followed by data that MagicianHatInfo reads itself from the
            // reader.
            if (r.TryPropertyName("MagicianHatInfos"))
            {
                MagicianHatInfos.Clear();
                r.StartArray();
                while (!r.TryEndArray())
                {
                    PointI pt;
                    r.Object(out pt);

                    MagicianHatInfo magicInfo = new MagicianHatInfo();
                    magicInfo.Deserialize(r);

                    MagicianHatInfos.Add(pt, magicInfo);
                }
            }

            if (r.TryPropertyName("DirectionInfo"))
            {
                DirectionInfo.Clear();
                r.StartArray();
                while (!r.TryEndArray())
                {
                    PointI pt;
                    r.Object(out pt);
                    PointI dir;
                    r.Object(out dir);
                    DirectionInfo.Add(pt, dir);
                }
            }
            OverlayTiles.Clear();
            r.PropertyName("OverlayTiles");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt = new PointI();
                r.Object(out pt);
                List<OverlayTileInfo> overlayTileInfos = new List<OverlayTileInfo>();
                r.StartArray();
                // Reads pairs until the inner array ends: the type through ValueEnumInt, then the
                // level from the current token followed by r.Read.
                while (!r.TryEndArray())
                {
                    OverlayTileInfo overlayTileInfo = new OverlayTileInfo();
                    r.ValueEnumInt(out overlayTileInfo.Type); // type
                    overlayTileInfo.Level = Convert.ToInt32(r.Value); // level
                    r.Read();
                    overlayTileInfos.Add(overlayTileInfo);
                }
                OverlayTiles.Add(pt, overlayTileInfos);
            }

            Gimmicks.Clear();
            r.PropertyName("Gimmicks");
            r.StartArray();
            while (!r.TryEndArray())
            {
                PointI pt = new PointI();
                r.Object(out pt);
                List<GimmickInfo> gimmickInfos = new List<GimmickInfo>();
                r.StartArray();
                // Only types are read here, matching the type-only inner array the writer
                // produces.
                while (!r.TryEndArray())
                {
                    GimmickInfo gimmickInfo = new GimmickInfo();
                    r.ValueEnumInt(out gimmickInfo.Type); // type
                    gimmickInfos.Add(gimmickInfo);
                }
                Gimmicks.Add(pt, gimmickInfos);
            }

            // Each muffler is an object holding one Cells array of points, read until that array
            // closes.
            if (r.TryPropertyName("Mufflers"))
            {
                Mufflers.Clear();
                r.StartArray();
                while (!r.TryEndArray())
                {
                    MufflerInfo info = new MufflerInfo();
                    r.StartObject();
                    r.PropertyName("Cells");
                    r.StartArray();
                    while (!r.TryEndArray())
                    {
                        PointI cell;
                        r.Object(out cell);
                        info.Cells.Add(cell);
                    }
                    r.EndObject();

                    Mufflers.Add(info);
                }
            }

            // Each portal is an object with In then Out; both are required once the section is
            // present.
            if (r.TryPropertyName("Portals"))
            {
                Portals.Clear();
                r.StartArray();
                while (!r.TryEndArray())
                {
                    PortalInfo info = new PortalInfo();
                    r.StartObject();
                    r.Property("In", out info.In);
                    r.Property("Out", out info.Out);
                    r.EndObject();
                    Portals.Add(info);
                }
            }

            // Read last, matching the writer; StageTutorialInfo consumes its own value.
            if (r.TryPropertyName("Tutorial"))
            {
                StageTutorialInfo.Clear();
                StageTutorialInfo.Deserialize(r);
            }

            // Consumes the end of the stage object, which only happens on the full path where
            // noDetail is false.
            r.EndObject();
        }

        /// <summary>
        /// Writes the type as an integer, then colour and value, in the order the matching
        /// Deserialize expects.
        /// </summary>
        private void Serialize(JsonTextWriter w, ObjectiveInfo info)
        {
            w.StartObject();
            w.PropertyEnumInt("ObjectiveType", info.ObjectiveType);
            w.Property("ObjectiveColor", info.ObjectiveColor);
            w.Property("ObjectiveValue", info.ObjectiveValue);
            w.End();
        }

        /// <summary>
        /// Builds a new ObjectiveInfo, requires all three properties in writer order and consumes
        /// the object's end, leaving the reader at the next array element.
        /// </summary>
        private void Deserialize(JsonTextReader r, out ObjectiveInfo info)
        {
            info = new ObjectiveInfo();
            r.StartObject();
            r.PropertyEnumInt("ObjectiveType", out info.ObjectiveType);
            r.Property("ObjectiveColor", out info.ObjectiveColor);
            r.Property("ObjectiveValue", out info.ObjectiveValue);
            r.EndObject();
        }
    }
}
