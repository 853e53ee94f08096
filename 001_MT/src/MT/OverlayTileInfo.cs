/*
 * Plain data records for gimmicks, mufflers, overlay tiles and portals, plus an extension method
 * that ranks overlay types: Ice gets 1, the highest priority, and Pin, Cotton and Box get 2.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT
{
	public class GimmickInfo
	{
		public GimmickType Type;
	}

	public class MufflerInfo
	{
		public List<PointI> Cells = new List<PointI>();
	}

	public static class OverlayTileTypeEx
	{
		public static int GetPriority(this OverlayTileType type)
		{
			switch (type)
			{
				// 가장 높은 우선순위.
				case OverlayTileType.Ice:
					return 1;

				// 보통
				case OverlayTileType.Pin:
				case OverlayTileType.Cotton:
				case OverlayTileType.Box:
					return 2;

				// Any other overlay type throws, so a new type needs its own case here.
				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}
	}

	public class OverlayTileInfo
	{
		public OverlayTileType Type;
		public int Level;
	}

	public class PortalInfo
	{
		public PointI In;
		public PointI Out;
	}
}
