/*
 * Builds the board's static visuals from stage data. For every cell in the stage size, it spawns
 * pooled sprite parts: fill, cell background, edge sides, and inner and outer corners. The parts
 * are chosen by which of the cell and its eight neighbours are filled, where filled means inside
 * the grid and not blocked. Each part is placed at the cell's world position plus a half-cell
 * offset and recorded in boardParts. OnSetup builds the whole board in one pass and OnCleanup
 * returns every recorded part to the pool.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 게임판 객체
    /// </summary>
    public class Board : ResettableEntity
    {
        [GameObject("2DRoot", "Board")] Transform boardTr = null;
        [Injection] StageData stageData = null;
        [Injection] Grid grid = null;
        // 스폰된 게임판 오브젝트
        List<GameObject> boardParts = new List<GameObject>();

        protected override bool OnSetup()
        {
            // Only cells inside the stage size are processed, but neighbours outside the grid
            // count as empty through IsFilled, so edge cells get borders.
            for (int x = 0; x < stageData.Size.x; ++x)
            {
                for (int y = 0; y < stageData.Size.y; ++y)
                {
                    ProcessCell(new PointI(x, y));
                }
            }

            return true;
        }

        protected override void OnCleanup()
        {
            for (int i = 0; i < boardParts.Count; ++i)
            {
                PrefabPool.Despawn(boardParts[i], true);
            }
            boardParts.Clear();
        }

        // 칸의 판 조각들 생성
        void ProcessCell(PointI cell)
        {
            bool isFilled = IsFilled(cell);
            bool isTopFilled = IsFilled(cell.NextTop);
            bool isRightFilled = IsFilled(cell.NextRight);
            bool isBottomFilled = IsFilled(cell.NextBottom);
            bool isLeftFilled = IsFilled(cell.NextLeft);

            // An empty cell draws only inner corners where two filled neighbours meet around it.
            // For example, an empty cell with filled left and top neighbours gets CornerInLT at
            // offset (-0.5, -0.5), its top-left corner, since negative y is the top side here.
            if (!isFilled) // 현재 칸이 비어 있음
            {   // CornerIn, 주변 테두리(외곽선)에만 생성
                if (isLeftFilled && isTopFilled)
                    AddPart("Stage/BoardCornerInLT", cell, new Vector2(-0.5f, -0.5f), StageSortingOrder.Board);
                if (isRightFilled && isTopFilled)
                    AddPart("Stage/BoardCornerInRT", cell, new Vector2(0.5f, -0.5f), StageSortingOrder.Board);
                if (isRightFilled && isBottomFilled)
                    AddPart("Stage/BoardCornerInRB", cell, new Vector2(0.5f, 0.5f), StageSortingOrder.Board);
                if (isLeftFilled && isBottomFilled)
                    AddPart("Stage/BoardCornerInLB", cell, new Vector2(-0.5f, 0.5f), StageSortingOrder.Board);

                return;
            }

            // 기본 외형 및 보드 배경타일
            AddPart("Stage/BoardFill", cell, Vector2.zero, StageSortingOrder.Board);
            // The fill uses the Board sorting order while the cell background uses Cell, so the
            // two layer by StageSortingOrder.
            AddPart("Stage/Cell", cell, Vector2.zero, StageSortingOrder.Cell);

            bool isLTFilled = IsFilled(cell.NextLT);
            bool isRTFilled = IsFilled(cell.NextRT);
            bool isRBFilled = IsFilled(cell.NextRB);
            bool isLBFilled = IsFilled(cell.NextLB);

            // A side is drawn on each edge whose neighbour is empty. A second half-offset piece
            // bridges toward a filled neighbour when the diagonal between them is empty. For
            // example, top empty, right filled and top-right empty adds another top side at (0.5,
            // -0.5).
            if (!isTopFilled)
            {
                AddPart("Stage/BoardSideTop", cell, new Vector2(0.0f, -0.5f), StageSortingOrder.Board);
                if (isRightFilled && !isRTFilled)
                    AddPart("Stage/BoardSideTop", cell, new Vector2(0.5f, -0.5f), StageSortingOrder.Board);
            }
            // The extra right side appears when the bottom neighbour is filled and the
            // bottom-right diagonal is empty, placed at (0.5, 0.5).
            if (!isRightFilled)
            {
                AddPart("Stage/BoardSideRight", cell, new Vector2(0.5f, 0.0f), StageSortingOrder.Board);
                if (isBottomFilled && !isRBFilled)
                    AddPart("Stage/BoardSideRight", cell, new Vector2(0.5f, 0.5f), StageSortingOrder.Board);
            }
            if (!isBottomFilled)
            {
                AddPart("Stage/BoardSideBottom", cell, new Vector2(0.0f, 0.5f), StageSortingOrder.Board);
                if (isRightFilled && !isRBFilled)
                    AddPart("Stage/BoardSideBottom", cell, new Vector2(0.5f, 0.5f), StageSortingOrder.Board);
            }
            // The extra left side appears when the bottom neighbour is filled and the bottom-left
            // diagonal is empty, placed at (-0.5, 0.5).
            if (!isLeftFilled)
            {
                AddPart("Stage/BoardSideLeft", cell, new Vector2(-0.5f, 0.0f), StageSortingOrder.Board);
                if (isBottomFilled && !isLBFilled)
                    AddPart("Stage/BoardSideLeft", cell, new Vector2(-0.5f, 0.5f), StageSortingOrder.Board);
            }

            // 현재 칸이 차 있고, 모서리 방향의 이웃이 모두 비어 있을 때 바깥 모서리
            if (!isLeftFilled && !isTopFilled && !isLTFilled)// 좌상단
                AddPart("Stage/BoardCornerOutLT", cell, new Vector2(-0.5f, -0.5f), StageSortingOrder.Board);
            if (!isRightFilled && !isTopFilled && !isRTFilled)// 우상단
                AddPart("Stage/BoardCornerOutRT", cell, new Vector2(0.5f, -0.5f), StageSortingOrder.Board);
            if (!isRightFilled && !isBottomFilled && !isRBFilled)// 우하단
                AddPart("Stage/BoardCornerOutRB", cell, new Vector2(0.5f, 0.5f), StageSortingOrder.Board);
            if (!isLeftFilled && !isBottomFilled && !isLBFilled)// 좌하단
                AddPart("Stage/BoardCornerOutLB", cell, new Vector2(-0.5f, 0.5f), StageSortingOrder.Board);
        }

        // 영역 내 && 블록이 아닌지 확인
        bool IsFilled(PointI cell) => grid.IsInside(cell) && !stageData.IsBlocked(cell);

        // 판 조각 생성
        void AddPart(string name, PointI cell, Vector2 offset, StageSortingOrder sortingOrder = StageSortingOrder.Board)
        {
            // Parts are parented under boardTr and activated explicitly after spawning.
            var part = PrefabPool.Spawn(name, boardTr, null, false);
            part.SetActive(true);
            // The offset is added in cell units before conversion, so (0.5, 0) puts a part on the
            // cell's right edge whatever the world cell size is.
            part.transform.localPosition = Coordinates.CellToWorld(cell.ToVector2() + offset);
            // Sorting order is set per part, so sides and corners share the Board layer with the
            // fill.
            part.GetComponent<SpriteRenderer>().SetSortingOrder(sortingOrder);
            boardParts.Add(part);
        }
    }
}
