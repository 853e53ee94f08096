/*
 * Abstract TileAnimation subtype that adds nothing beyond a protected constructor.
 */
namespace MT
{
	public abstract class TileDestroyAnimation : TileAnimation
	{
		protected TileDestroyAnimation()
		{
		}
	}
}
