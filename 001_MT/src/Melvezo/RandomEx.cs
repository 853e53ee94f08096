using Melvezo;
using System;
using System.Collections.Generic;


namespace Melvezo
{
	/// Random.
	public class RandomEx
	{
		public static Random Random = new Random();


		/// Constructor.
		public RandomEx()
		{
		}


		public static T Range<T>(List<T> list)
		{
			// An empty list returns default(T) instead of throwing.
			if (list.Count == 0)
				return default(T);


			int index = Random.Next() % list.Count;
			return list[index];
		}


		public static T Range<T>(T[] array)
		{
			if (array.Length == 0)
				return default(T);


			int index = Random.Next() % array.Length;
			return array[index];
		}


		/// <summary>
		/// 어떤 범위 안에서 무작위의 수를 뽑아낸다.
		/// </summary>
		/// <param name="min">어떤 범위의 최소 값</param>
		/// <param name="max">어떤 범위의 최대 값</param>
		public static float Range(float min, float max)
		{
			float range = max - min;
			return (float)(min + (range * Random.NextDouble()));
		}


		/// Coins the toss.
		public static bool CoinToss()
		{
			return Random.Next() % 2 == 0;
		}


		public static bool Probability(float p)
		{
			// NextDouble is in [0, 1), so a p of 1 or more is always true and a p below 0 is never
			// true.
			return Random.NextDouble() <= p;
		}


		///
		/// Shuffle the specified list with shuffle count.
		///
		/// List.
		/// Shuffle count.
		/// <T>The list type parameter.</T>
		public static void Shuffle<T>(List<T> list, int shuffleCount = 0)
		{
			// Zero means one swap per element. Each swap picks two independent indices, which may
			// be the same.
			if (shuffleCount == 0)
			{
				shuffleCount = list.Count;
			}


			for (int i = 0; i < shuffleCount; ++i)
			{
				int idx = Random.Next(list.Count);
				int idx2 = Random.Next(list.Count);


				T temp = list[idx];
				list[idx] = list[idx2];
				list[idx2] = temp;
			}
		}
	}
}
