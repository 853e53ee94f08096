/*
 * Keeps a width-by-height grid in one flat list in row order, so cell (x, y) sits at index y *
 * width + x; with width 3, cell (2, 1) is index 5. SetSize, the Width and Height setters and Clear
 * rebuild the list on any size change, dropping old cells. The indexers, fills, flips and
 * ForEach2D work on cells in place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
 
namespace Melvezo
{
	[JsonConverter(typeof(List2DJsonConverter))]
	public class List2D<T>
	{
		/// <summary>
		/// The capacity and sequence constructors leave both sizes at zero, so the list can hold
		/// items with no matching grid size until SetSize or CopyFrom runs.
		/// </summary>
		private int width;
		private int height;
		private List<T> rawList;


		public List2D()
		{
			this.rawList = new List<T>();
		}


		public List2D(int capacity)
		{
			this.rawList = new List<T>(capacity);
		}


		public List2D(IEnumerable<T> enumerable)
		{
			rawList = new List<T>(enumerable);
		}


		public List2D(int w, int h) : this(w * h)
		{
			SetSize(w, h);
		}


		public List2D(PointI size) : this(size.x * size.y)
		{
			SetSize(size.x, size.y);
		}


		public List2D(List2D<T> rhs) : this(rhs.rawList)
		{
			this.width = rhs.width;
			this.height = rhs.height;
		}


		public int Width
		{
			get => width;
			// Changing one side keeps the other and goes through SetSize, which resets every cell
			// to default.
			set => SetSize(value, height);
		}


		public int Height
		{
			get => height;
			set => SetSize(width, value);
		}


		public PointI Size => new PointI(width, height);


		public int Count => this.rawList.Count;
		public List<T> RawList => this.rawList;


		public void SetSize(int w, int h)
		{
			if (width == w && height == h)
			{
				return;
			}


			width = w;
			height = h;
			rawList.Clear();


			for (int i = 0; i < w * h; ++i)
			{
				rawList.Add(default(T));
			}
		}


		public void SetSize(int w, int h, Func<int, int, T> creationFunc)
		{
			// An unchanged size returns here, so creationFunc is not called and old contents stay.
			if (width == w && height == h)
			{
				return;
			}


			width = w;
			height = h;
			rawList.Clear();


			for (int y = 0; y < h; ++y)
			{
				for (int x = 0; x < w; ++x)
				{
					// Row by row, so creationFunc is called in the same order as the flat indexes.
					rawList.Add(creationFunc(x, y));
				}
			}
		}


		public void SetSize(PointI size)
		{
			SetSize(size.x, size.y);
		}


		public void Clear()
		{
			SetSize(0, 0);
		}


		public bool IsInside(PointI pos)
		{
			return (pos.x >= 0 && pos.x < width) && (pos.y >= 0 && pos.y < height);
		}


		public void Fill(T t)
		{
			for (int i = 0; i < rawList.Count; ++i)
			{
				rawList[i] = t;
			}
		}


		/// <summary>
		/// Each cell gets its own new U, unlike Fill, which writes the same value to every cell.
		/// </summary>
		public void FillNew<U>() where U : T, new()
		{
			for (int i = 0; i < rawList.Count; ++i)
			{
				rawList[i] = (T)new U();
			}
		}


		public int ToIndex(int x, int y)
		{
			return y * this.Width + x;
		}


		public int ToIndex(PointI p)
		{
			return p.y * this.Width + p.x;
		}


		public T this[int i]
		{
			get => rawList[i];
			set => rawList[i] = value;
		}


		/// <summary>
		/// Only the flat list range is checked, so an x past Width lands in the next row; IsInside
		/// tests a position against the grid.
		/// </summary>
		public T this[int x, int y]
		{
			get => rawList[y * width + x];
			set => rawList[y * width + x] = value;
		}


		public T this[PointI pos]
		{
			get => rawList[pos.y * width + pos.x];
			set => rawList[pos.y * width + pos.x] = value;
		}


		public void FlipX()
		{
			// Integer half; with width 5, columns 0 and 4 and columns 1 and 3 swap, and middle
			// column 2 stays.
			int center_x = width / 2;
			for (int y = 0; y < height; ++y)
			{
				for (int x = 0; x < center_x; ++x)
				{
					int ox = width - 1 - x;
					T t = this[x, y];
					this[x, y] = this[ox, y];
					this[ox, y] = t;
				}
			}
		}


		public void FlipY()
		{
			int center_y = height / 2;
			
			for(int y = 0; y < center_y; ++y)
			{
				int oy = height - 1 - y;

				for(int x = 0; x < width; ++x)
				{
					T t = this[x, y];
					this[x, y] = this[x, oy];
					this[x, oy] = t;
				}
			}
		}


		public void ForEach2D(Action<int, int> enumerator2D)
		{
			for(int y = 0 ; y < Height; ++y)
			{
				for(int x = 0; x < Width; ++x)
				{
					enumerator2D(x, y);
				}
			}
		}


		/// <summary>
		/// Takes the size and items directly without SetSize, so no default cells are made;
		/// reference-type items are then shared by both grids.
		/// </summary>
		public void CopyFrom(List2D<T> rhs)
		{
			width = rhs.width;
			height = rhs.height;
			rawList.Clear();
			rawList.AddRange(rhs.rawList);
		}
	}
}
