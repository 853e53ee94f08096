/*
 * Balloon bomb. Before it executes, it locks its own cell and the four orthogonal neighbours. When
 * it executes, it waits until its cell's tile is idle, destroys that tile, and plays the balloon
 * effect, sound and haptic. It then destroys the four neighbours and sends pull effects out to the
 * ring at distance two. The Bomb base FSM calls OnBeforeExecute and then OnExecuting, so Setup
 * must give the cell before the entity updates.
 */
using Melvezo;
using System.Collections;
using TOYSDK;
using UnityEngine;

namespace MT
{
    // 벌룬(풍선) 폭탄
    public class BalloonBomb : Bomb, IResettableEntity<PointI>
    {
        /// <summary>
        /// Row 0 lists the four orthogonal neighbours in top, right, bottom, left order, which
        /// UpdateFXDirections reads by index. Row 1 is the eight-cell ring at distance two, which
        /// is only pulled because the destroy length used is 1.
        /// </summary>
        public static readonly PointI[][] SEQUENCE = new PointI[][]
            {
                // 1단계: 상하좌우
                new PointI[] { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left },
                // 2단계: 외곽선
                new PointI[] { new PointI(0, -2), new PointI(1, -1), new PointI(2, 0), new PointI(1, 1),
                    new PointI(0, 2), new PointI(-1, 1), new PointI(-2, 0), new PointI(-1, -1) },
            };

        [PrefabPool("FX/Prefab/Fx_bomb_balloon_active", "2DRoot")] Transform fx = null;
        [PrefabPool("FX/Prefab/Fx_bomb_balloon_active", ChildPath = "up_fire")] Transform up = null;
        [PrefabPool("FX/Prefab/Fx_bomb_balloon_active", ChildPath = "down_fire")] Transform down = null;
        [PrefabPool("FX/Prefab/Fx_bomb_balloon_active", ChildPath = "right_fire")] Transform right = null;
        [PrefabPool("FX/Prefab/Fx_bomb_balloon_active", ChildPath = "left_fire")] Transform left = null;
        [Injection] StageData stageData = null;

        public void Setup(PointI cell)
        {
            BeginSetup();

            Cell = cell;
            // Setting Cell dispatches Located when the cell changes, and the FSM starts in the
            // Execute state.
            Fsm.Setup(this, State.Execute);

            EndSetup();
        }


        protected override void OnBeforeExecute()
        {
            Lock(Cell);
            LockSequenceCells(SEQUENCE, 1);
            // The effect is hidden during locking and only shown later at the bomb's cell, and
            // only when Scouter is not active.
            fx.SetActive(false);
            UpdateFXDirections();
        }

        protected override IEnumerator OnExecuting()
        {
            yield return Wait(Cell);

            DestroyTile(Cell, Tile.DestroyAnimation.Bomb, false);
            fx.localPosition = Coordinates.CellToWorld(Cell);
            fx.localScale = Vector3.one * 1.15f;
            if (Scouter.IsActive() == false)
            {
                fx.SetActive(true);
            }

            yield return WaitFor.GameSeconds(0.1f);
            PlayBoomSound();
            TriggerBoomHaptic();

            // With destroy length 1 and effect length 1, row 0 is destroyed with the fade
            // animation and pulled at scale 0.8. Row 1 is only pulled, at scale 0.4, with 0.05
            // seconds between the rows.
            yield return WaitFor.GameSeconds(0.2f);

            // 외곽선 부수기
            yield return DestroyTileSequential(SEQUENCE, 1, 1, Tile.DestroyAnimation.Fade, false, false, 0.05f);
            // note: 타일을 모두 파괴하는데 0.6초가 걸리는데, 그보다 먼저 끝나면 어색해서 대기를 더 넣어둠
            yield return WaitFor.GameSeconds(0.5f);
            // After this, the base class waits until WaitTiles is empty before switching to
            // Completed.
            fx.SetActive(false);
        }

        protected override void Despawn() => Bomb<BalloonBomb>.Despawn(this);

        /// <summary>
        /// 주변에 빈공간이 있는지 체크해 불꽃 방향 업데이트
        /// </summary>
        void UpdateFXDirections()
        {
            // Each flame is shown only when its neighbour in SEQUENCE[0] is not blocked. For
            // example, a blocked cell above the bomb hides the up flame.
            fx.Rotate(Vector3.left, 90);
            up.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][0]));
            right.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][1]));
            down.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][2]));
            left.SetActive(!stageData.IsBlocked(Cell + SEQUENCE[0][3]));
        }
    }
}
