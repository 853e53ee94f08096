/*
 * Combines this bomb with the bomb at another cell. The partner is drawn into Cell, the cell
 * bursts with an airplane effect, and tiles in two rings around it are cleared in sequence. A
 * SpawnButterfly message carrying the combined bomb type is then dispatched. If either bomb had a
 * level above 1, the bomb tile at Cell survives as a round bomb and is set off as a timer bomb
 * after the rings clear. OnBeforeExecute locks Cell and sets up the directional fire effects
 * before OnExecuting runs.
 */
using Dest.Math;
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

namespace MT
{
    public class CombinedHomingBomb : Bomb, IResettableEntity<PointI, PointI, BombType>
    {
        /// <summary>
        /// The first ring is the four orthogonal neighbours. The second is the eight cells two
        /// steps away in a diamond, listed in the same rotational order.
        /// </summary>
        private static readonly PointI[][] SEQUENCE = {
                new PointI[] {PointI.Top, PointI.Right, PointI.Bottom, PointI.Left},
                new PointI[] {new PointI(0,-2), new PointI(1,-1), new PointI(2,0), new PointI(1,1), new PointI(0,2), new PointI(-1,1), new PointI(-2,0), new PointI(-1,-1)}
                };

        /// <summary>
        /// A pooled airplane effect, plus four child fire effects from the same prefab that are
        /// shown per direction.
        /// </summary>
        [PrefabPool("FX/Prefab/Fx_airplane_active", "2DRoot")]
        private Transform fx;
        [PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "up_fire")]
        private Transform up;
        [PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "down_fire")]
        private Transform down;
        [PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "right_fire")]
        private Transform right;
        [PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "left_fire")]
        private Transform left;

        [Injection]
        private StageData stageData;
        [Injection]
        private Judge judge;

        private PointI other;
        private BombType combinedBombType;
        /// <summary>
        /// The message object is reused for every dispatch.
        /// </summary>
        BombSpawner.SpawnButterfly spawnButterflyMsg = new BombSpawner.SpawnButterfly();

        public void Setup(PointI cell, PointI otherCell, BombType bombType)
        {
            BeginSetup();

            Cell = cell;
            other = otherCell;
            combinedBombType = bombType;

            SetBoomSound("ButterflyFly");
            Fsm.Setup(this, State.Execute);

            EndSetup();
        }

        protected override void OnBeforeExecute()
        {
            //깨지는 타일을 놔두고 폭탄으로 점령하는 것을 방지
            AddDestroyableUsedBomb(Cell);
            AddDestroyableUsedBomb(other);

            //선택된 폭탄이 깨질 때까지 대상에 넣으면 안됨                        
            Lock(Cell);

            fx.SetActive(false);
            UpdateFXDirections();
        }

        protected override IEnumerator OnExecuting()
        {
            BombTile bombTile = Grid.GetTile(Cell, false) as BombTile;
            BombTile otherTile = Grid.GetTile(other, false) as BombTile;

            // Leftover levels decide whether a bomb survives. For example, a bomb at Cell with
            // level 2, or a partner with level 2, makes bombRemain true.
            bool bombRemain = (bombTile != null && 1 < bombTile.Level) || (otherTile != null && 1 < otherTile.Level);

            otherTile?.SetLevel(1);
            DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false, false);

            // The surviving bomb becomes round and gains a level before the burst destroys the
            // cell.
            if (bombRemain && bombTile != null && bombTile.BombType != BombType.Round)
            {
                bombTile.UpdateBombType(BombType.Round);
                bombTile.AddLevel(1);
            }

            DestroyTile(Cell, Tile.DestroyAnimation.Bomb, false, false);

            yield return WaitFor.GameSeconds(0.5f);

            fx.localPosition = Coordinates.CellToWorld(Cell);
            fx.localScale = Vector3.one * 1.15f;
            // While Scouter is active the effect stays hidden, but the rest of the sequence still
            // runs.
            if (!Scouter.IsActive())
            {
                fx.SetActive(true);
            }
            PlayBoomSound();
            TriggerBoomHaptic();
            NotifyBursted();

            new FlashTileLight().Setup(new FlashTileLight.Option
            {
                Position = Cell.ToVector2(),
                Color = new Color(0.2f, 0.75f, 1, 1),
                Range = new RangeI(1, 4),
                LifeTime = 0.8f,
                Delay = 0.05f,
                Intensity = 0.9f
            });

            yield return DestroyTileSequential(SEQUENCE, 1, 1, Tile.DestroyAnimation.Fade);

            // The kept bomb gets its sprite and effects refreshed and is set off after the stage's
            // round-butterfly combo delay.
            if (bombRemain && bombTile != null)
            {
                bombTile.UpdateSprite();
                bombTile.CheckFx();
                bombTile.TriggerTimerBomb(MT.Model.StageOptions.RoundButterflyComboWaitTime);
            }

            spawnButterflyMsg.Dispatch(this, Cell, combinedBombType);

            yield return WaitFor.GameSeconds(0.5f);

            fx.SetActive(false);
        }

        protected override void Despawn()
        {
            Bomb<CombinedHomingBomb>.Despawn(this);
        }

        private void UpdateFXDirections()
        {
            // Enables the fire child for each orthogonal neighbour that stage data does not block.
            // The order Top, Right, Bottom, Left in SEQUENCE[0] matches up, right, down, left.
            fx.Rotate(Vector3.left, 90f);
            up.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][0]));
            right.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][1]));
            down.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][2]));
            left.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][3]));
        }
    }
}
