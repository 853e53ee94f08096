// Stand-in for Moments (Chman): GifFrame, one captured frame (Width x Height pixels, bottom row first as Unity reads them).
using UnityEngine;

namespace Moments.Encoder
{
	public class GifFrame
	{
		public int Width;
		public int Height;
		public Color32[] Data;
	}
}
