namespace Melvezo
{
	public static class List2DExtMethod
	{
		/// Fills every cell with a new T.
		public static void FillNew<T>(this List2D<T> list) where T : new()
		{
			list.FillNew<T>();
		}
	}
}
