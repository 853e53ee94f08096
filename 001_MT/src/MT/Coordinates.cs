using Melvezo;
using UnityEngine;

namespace MT
{
	/// <summary>
	/// 게임 내에서 쓰이는 좌표계 정의와 유틸을 모아놨습니다.
    /// 
    /// 유닛->픽셀 변환 기준은 PIXEL_PER_UNIT로 함.
    /// 유닛->셀 변환 기준은 CELL_SIZE로 함.
    /// 
    /// 셀은 내부에서 cx(2020.07.31 기준 WIDTH = 11), cy(2020.07.31 기준 HEIGHT = 9)의 시작 인덱스 0,0인 볼 좌표.
	/// </summary>
	public static class Coordinates
	{
		public static readonly PointI INVALID_CELL = new PointI(-100, -100); // 이 인덱스(-100, -100)에 있는 모든 게임오브젝트는 파괴되어야 하고 로직에서 참조되지 않아야 한다.

		public const float PIXEL_PER_UNIT = 100; //잘 이해가지 않는 이름이다. 한 월드(유니티 scene) 단위가 몇픽셀인지를 정의하는것.
		public const float CELL_PIXEL_SIZE = 128f;
		/// <summary>
		/// 128 / 100 = 1.28 world units per cell. Both cell/world conversions divide or multiply by
		/// this value.
		/// </summary>
		public const float CELL_SIZE = CELL_PIXEL_SIZE / PIXEL_PER_UNIT;
		public const float CELL_SIZE_HALF = CELL_SIZE * 0.5f;

		public const int SCENE_WIDTH = 11;
		public const int SCENE_HEIGHT = 9;
		
		/// <summary>
		/// Only rounds, with no division by CELL_SIZE, so pos must already be in cell units, e.g.
		/// from WorldToCellPos.
		/// </summary>
		public static PointI RoundToCell(Vector2 pos)
		{
			return new PointI(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
        }

		public static Vector3 CellToWorld(PointI cell, float baseZ = 0)
		{
			// Cell y grows downward and world y grows upward, hence the minus. For example, cell
			// (2, 3) gives world (2.56, -3.84).
			return new Vector3(cell.x * CELL_SIZE, -cell.y * CELL_SIZE, baseZ);
		}

		public static Vector3 CellToWorld(Vector3 cell, float baseZ = 0)
		{
			return new Vector3(cell.x * CELL_SIZE, -cell.y * CELL_SIZE, baseZ);
		}

		public static PointI WorldToCell(Vector3 pos)
		{
			// This is the inverse of CellToWorld, rounded to the nearest cell. A point within 0.64
			// units of a cell centre maps to that cell.
			return new PointI(
				Mathf.RoundToInt(pos.x / CELL_SIZE),
				Mathf.RoundToInt(-pos.y / CELL_SIZE));
        }

		public static Vector2 WorldToCellPos(Vector3 pos)
		{
			return new Vector2(pos.x / CELL_SIZE, -pos.y / CELL_SIZE);
        }

		public static PointI ScreenToCell(Vector2 pos, Camera camera2D)
		{
			var world = camera2D.ScreenToWorldPoint(pos);
			return WorldToCell(world);
        }

		public static Vector2 ScreenToCellPos(Vector2 pos, Camera camera2D)
		{
			var world = camera2D.ScreenToWorldPoint(pos);
			return WorldToCellPos(world);
        }

		public static bool IsInside(this PointI p, PointI point)
		{
			return IsInside(p, PointI.Zero, point);
		}

		/// <summary>
		/// origin is an inclusive lower bound and p is an exclusive upper bound; p is not added to
		/// origin. With p = (11, 9), x runs 0..10 and y runs 0..8.
		/// </summary>
		public static bool IsInside(this PointI p, PointI origin, PointI point)
		{
			if (point.x < origin.x || point.y < origin.y)
				return false;

			if (point.x > p.x - 1 || point.y > p.y - 1)
				return false;

			return true;
		}
        
		public static void SetCell(this Transform tr, PointI cell, float z = 0)
		{
			// Uses localPosition, so the cell is relative to the parent transform. GetCell reads
			// it back the same way.
			tr.localPosition = CellToWorld(cell, z);
		}
        
		public static void SetCellPos(this Transform tr, Vector2 cell, float z = 0)
		{
			tr.localPosition = CellToWorld((Vector3)cell, z);
		}
        
		public static PointI GetCell(this Transform tr)
		{
			return WorldToCell(tr.localPosition);
        }
        
		public static Vector2 GetCellPos(this Transform tr)
		{
			return WorldToCellPos(tr.localPosition);
		}
	}
}
