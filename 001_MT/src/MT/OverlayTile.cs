/*
 * Abstract Tile base for overlay tiles; adds only a protected constructor.
 */
using JetBrains.Annotations;
using UnityEngine;
using Melvezo;

namespace MT
{
	public abstract class OverlayTile : Tile
	{
		protected OverlayTile()
		{
		}
	}
}
