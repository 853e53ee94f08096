/*
 * Decides at stage setup whether a gift box appears this stage, and on which turn and in which
 * color. During the GiftBox flow step it summons one gift box tile onto an active cell within a
 * five-turn window after that turn. Clearing the tile marks it collected, dispatches Collected and
 * flies its sprite toward the top-left of the UI. A DespawnRequest turns an uncollected box back
 * into a plain color tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MT
{
    // [지우기블럭 선물상자]
    public class GiftBox : ResettableEntity
    {
        public bool IsActive { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsCollected { get; private set; }
        public TileColor Color { get; private set; }

        [SceneObject("UIRoot/Camera")]
        UnityEngine.Camera uiCamera;

        [SceneObject("2DRoot/Camera")]
        UnityEngine.Camera stageCamera;

        [Injection] StageData   stageData;
        [Injection] Grid        grid;
        [Injection] TurnCounter turnCounter;

        /// <summary>
        /// PICK_PROBABILITY holds one row per usable color count (6, 5, 4, 3), each summing to 100,
        /// with entries matching PICK_ORDER by index.
        /// </summary>
        static readonly TileColor[] PICK_ORDER = { TileColor.Yellow, TileColor.Red, TileColor.Green, TileColor.Blue, TileColor.Cyan, TileColor.Magenta };
        // 컬러 타입에 따른 출연확률
        // PICK_ORDER [ Yellow, Red, Green, Blue, Cyan, Magenta ]
        static readonly int[][] PICK_PROBABILITY = {
            new[] { 25, 25, 20, 10, 10, 10 },
            new[] { 30, 30, 20, 10,  10 },
            new[] { 35, 35, 20, 10,      },
            new[] { 40, 40, 20,      }
        };

        /// <summary>
        /// Number of turns after spawnTurn during which spawning is still tried, for example when
        /// no target cell is found.
        /// </summary>
        private const int MAX_RETRY_TRUN_COUNT = 5;

        int spawnTurn;

        [Managed]
        CollectingEffect effect;

        protected override bool OnSetup()
        {
            // 컨피그 체크
            IsActive = GameSystem.IsConfigOn("UseGiftBox");

            // 스테이지 옵션 해금이 완료되지 않았으면 출현하지 않음
            IsActive &= stageData.UsableColorCount > 6 - PICK_PROBABILITY.Length;
            // 특수 스테이지에서 비활성화
            IsActive &= !EnumEx.HasFlag(stageData.PlayInfo.Specialty, StageSpecialty.IgnoreGiftBox);

            // 확률
            int probability = MT.Model.StageOptions.GiftBoxSpawnProbability;
            // Random.Range(0, 100) gives 0 to 99, so a probability of 30 passes 30 of the 100
            // values.
            IsActive &= Random.Range(0, 100) < probability;

            // 랜덤 생성
            if (IsActive)
            {
                // 출현 턴은 5~10
                spawnTurn = Random.Range(5, 11);
                // The picked color is provisional, because SpawnGiftBox replaces it with the
                // summoned tile's actual color.
                Color = PickColor();
            }

            if (GameSystem.IsConfigCase("Variant", "Dev") && !Scouter.IsActive())
                Debug.LogFormat("GiftBox IsActive={0} spawnTurn={1} color={2}", IsActive, spawnTurn, Color);

            // Returns true even when inactive, so the entity still handles requests; the handlers
            // check IsActive themselves.
            return true;
        }

        protected override void OnCleanup()
        {
            IsActive = false;
            IsSpawned = false;
            IsCollected = false;
            spawnTurn = -1;
        }
        /// <summary>
        /// Runs only while active and not yet spawned, from spawnTurn to spawnTurn + 5 inclusive.
        /// Example: spawnTurn 7 tries on turns 7 to 12.
        /// </summary>
        [RequestHandler(FlowControl.Step.GiftBox)]
        private IEnumerator Handler(FlowControl.FlowControlRequest req)
        {
            if (IsActive == false || IsSpawned == true || turnCounter.CurrentTurn < spawnTurn || turnCounter.CurrentTurn > spawnTurn + MAX_RETRY_TRUN_COUNT)
                yield return Exit.Reply(req);

            yield return SpawnGiftBox();
            yield return Exit.Reply(req);
        }


        [RequestHandler]
        private IEnumerator Handler(DespawnRequest req)
        {
            // Only a box that has spawned and has not been collected gets turned back into a color
            // tile.
            if (IsActive == false || IsSpawned == false || IsCollected == true)
                yield return Exit.Reply(req);

            yield return DespawnGiftBox();
            yield return Exit.Reply(req);
        }

        /// <summary>
        /// 선물상자 타일의 블록 처리가 대기 전에 받아내 애니메이션 재생
        /// </summary>
        [Handler]
        private IEnumerator Handler(Tile.DestroyBegined msg)
        {
            // Collecting is detected at destruction start, while the tile's sprite still exists to
            // copy into the flying effect.
            if (IsActive == false || IsSpawned == false)
                yield break;

            if (msg.Tile is GiftBoxTile)
            {
                IsCollected = true;

                var color = Color;
                if (GameSystem.IsConfigCase("Variant", "Dev"))
                    Debug.LogFormat("GiftBox collected from {0}", msg.Tile.Cell);

                new Collected { Cell = msg.Tile.Cell, Color = color }.Dispatch();

                // 대기 중인 Destroy 시점에 게임 오브젝트가 사라짐
                var cellPos = stageCamera.WorldToViewportPoint(Coordinates.CellToWorld(msg.Tile.Cell));
                // The cell's stage position is converted to a viewport point, then to a UI world
                // position, so the effect starts over the tile on the UI camera.
                var uiPos = uiCamera.ViewportToWorldPoint(cellPos);
                effect = new CollectingEffect();
                effect.Setup(msg.Tile.View.Sprite);
                effect.Play(uiPos, uiCamera.ViewportToWorldPoint(new Vector3(0.1f, 0.9f, 0f)));
                if (effect.IsPlaying)
                    yield return WaitFor.Message<CollectingEffect.Completed>(effect);
                effect.Cleanup();
            }
        }

        /// <summary>
        /// Summons one tile of the gift box type for the chosen color onto an active cell. If no
        /// cell is selected, it returns without setting IsSpawned, so the next turn in the window
        /// tries again.
        /// </summary>
        private IEnumerator SpawnGiftBox()
        {
            var summonGroup = new SummonGroup();
            summonGroup.Elements.Add(new SummonElement { Type = Color.ToGiftBoxSummonType() });
            summonGroup.Cells.AddRange(grid.ActiveCells);
            summonGroup.Count = 1;
            var targets = summonGroup.Select();
            if (targets.Count == 0)
                yield break;

            var target = targets[0];
            var summonTile = target.Summon(this) as GiftBoxTile;
            if (summonTile != null)
            {
                // Input is disabled during the spawn effect and short wait, then enabled again
                // after the tap animation starts.
                StageInputModule.IsEnabled = false;
                IsSpawned = true;
                Color = summonTile.TileColor;

                if (GameSystem.IsConfigCase("Variant", "Dev"))
                    Debug.LogFormat("GiftBox spawned {0} {1}", summonTile.Cell, Color);

                FXPlayer.PlayOneShot("FX/Prefab/Fx_magichat_change_01", Coordinates.CellToWorld(target.Cell), 2, 0, 1);
                SoundModule.PlaySound("ElementMatch_comp", 1);

                yield return ChoreReturn.Control(WaitFor.GameSeconds(0.1f));
                summonTile.PlayTap();
                StageInputModule.IsEnabled = true;
                new Spawned().Dispatch();
            }
        }

        private IEnumerator DespawnGiftBox()
        {
            // The flags are cleared first, so this box is never spawned or despawned again, even
            // when no tile is found.
            IsActive = false;
            IsSpawned = false;
            var giftBox = EntitySystem.Get<GiftBoxTile>();
            if (giftBox == null)
                yield break;

            yield return WaitFor.GameSeconds(1f);
            var cell = giftBox.Cell;
            // The cell is locked while the gift box is exiled and a color tile of the same color
            // is put in its place.
            grid.Lock(cell, this, false);
            var tile = ColorTile.Spawn(giftBox.TileColor);
            giftBox.Exile(this, Tile.DestroyAnimation.None);
            tile.Deploy(cell);
            grid.Unlock(cell, this, false);
            
            FXPlayer.PlayOneShot("FX/Prefab/Fx_magichat_change_01", Coordinates.CellToWorld(giftBox.Cell), 2, 0, 1);
            SoundModule.PlaySound("ElementMatch_comp", 1);

            yield return WaitFor.GameSeconds(1f);
        }

        /// <summary>
        /// Row index is |UsableColorCount - 6|, so 6 colors use row 0 and 3 colors use row 3. A
        /// roll of 0 to 99 is compared with running totals. Example: row 0 with a pick of 57 fails
        /// 25 and 50, then 57 &lt; 70 selects Green.
        /// </summary>
        TileColor PickColor()
        {
            // PICK_PROBABILITY index는 UsableColorCount 6 5 4 3 순
            var opentype = Mathf.Abs(stageData.UsableColorCount - 6);
            var probability = PICK_PROBABILITY[opentype];

            int pick = Random.Range(0, 100);
            int acc = 0;
            for (int i = 0; i < probability.Length; i++)
            {
                if (pick < acc + probability[i])
                    return PICK_ORDER[i];
                acc += probability[i];
            }

            // 못찾은 경우?
            Debug.LogErrorFormat("GiftBox 컬러가 제대로 선택되지 않음 colorCount={0} pick={1}", stageData.UsableColorCount, pick);
            // Falls back to Yellow when no bucket matched.
            return PICK_ORDER[0];
        }

        public class Spawned : MessageBase
        {
        }

        /// <summary>
        /// Carries the collected box's cell and color.
        /// </summary>
        public class Collected : MessageBase
        {
            public PointI Cell;
            public TileColor Color;
        }

        public class DespawnRequest : RequestBase
        {
        }
    }
}
