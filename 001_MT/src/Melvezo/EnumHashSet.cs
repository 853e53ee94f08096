/*
 * Keeps a set of enum-like struct values by storing each one as an int in a HashSet<int>,
 * converting every value in and out through BitConvert. Most set operations come in two overloads:
 * one that takes another EnumHashSet and works directly on both int sets, and one that takes any
 * IEnumerable<T> and maps each element to its int key before handing it to the HashSet. A nested
 * struct Enumerator wraps the HashSet<int> enumerator and turns each int back into a T as it is
 * read. Raw is public, so anything that changes it directly also changes what every member sees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
	public class EnumHashSet<T> : IEnumerable<T>, ICollection<T>, IEnumerable where T : struct
	{
		/// <summary>
		/// The reference is readonly but the contents are not; callers may add or remove int keys
		/// here directly.
		/// </summary>
		public readonly HashSet<int> Raw;

		public EnumHashSet()
		{
			Raw = new HashSet<int>();
		}

		/// <summary>
		/// Repeated values collapse to one entry because Add on the HashSet ignores keys it already
		/// holds.
		/// </summary>
		public EnumHashSet(IEnumerable<T> collection)
		{
			Raw = new HashSet<int>();
			foreach (T value in collection)
			{
				Add(value);
			}
		}

		public int Count
		{
			get
			{
				return Raw.Count;
			}
		}

		public bool Add(T key)
		{
			return Raw.Add(ToInternalKey(key));
		}

		public void Clear()
		{
			Raw.Clear();
		}

		public bool Contains(T key)
		{
			return Raw.Contains(ToInternalKey(key));
		}

		public bool Remove(T key)
		{
			return Raw.Remove(ToInternalKey(key));
		}

		public int RemoveWhere(Predicate<T> predicate)
		{
			// Each stored int is turned back into a T before the predicate sees it; the result is
			// the number of keys removed.
			return this.Raw.RemoveWhere((int e) => predicate(EnumHashSet<T>.ToExternalKey(e)));
		}

		public void TrimExcess()
		{
			Raw.TrimExcess();
		}

		public void IntersectWith(EnumHashSet<T> other)
		{
			Raw.IntersectWith(other.Raw);
		}

		public void IntersectWith(IEnumerable<T> other)
		{
			// The LINQ projection is lazy, so other is only enumerated when the HashSet walks it,
			// and each element is converted as it is read.
			Raw.IntersectWith(from k in other
							  select ToInternalKey(k));
		}

		public void ExceptWith(EnumHashSet<T> other)
		{
			Raw.ExceptWith(other.Raw);
		}

		public void ExceptWith(IEnumerable<T> other)
		{
			Raw.ExceptWith(from k in other
						   select ToInternalKey(k));
		}

		public bool Overlaps(EnumHashSet<T> other)
		{
			return Raw.Overlaps(other.Raw);
		}

		public bool Overlaps(IEnumerable<T> other)
		{
			return Raw.Overlaps(from k in other
								select ToInternalKey(k));
		}

		public bool SetEquals(EnumHashSet<T> other)
		{
			return Raw.SetEquals(other.Raw);
		}

		public bool SetEquals(IEnumerable<T> other)
		{
			return Raw.SetEquals(from k in other
								 select ToInternalKey(k));
		}

		public void SymmetricExceptWith(EnumHashSet<T> other)
		{
			this.Raw.SymmetricExceptWith(other.Raw);
		}

		public void SymmetricExceptWith(IEnumerable<T> other)
		{
			this.Raw.SymmetricExceptWith(from k in other
										 select EnumHashSet<T>.ToInternalKey(k));
		}

		public void UnionWith(EnumHashSet<T> other)
		{
			this.Raw.UnionWith(other.Raw);
		}

		public void UnionWith(IEnumerable<T> other)
		{
			this.Raw.UnionWith(from k in other
							   select EnumHashSet<T>.ToInternalKey(k));
		}

		public bool IsSubsetOf(EnumHashSet<T> other)
		{
			return Raw.IsSubsetOf(other.Raw);
		}

		public bool IsSubsetOf(IEnumerable<T> other)
		{
			return Raw.IsSubsetOf(from k in other
								  select ToInternalKey(k));
		}

		public bool IsProperSubsetOf(EnumHashSet<T> other)
		{
			return Raw.IsProperSubsetOf(other.Raw);
		}

		public bool IsProperSubsetOf(IEnumerable<T> other)
		{
			return Raw.IsProperSubsetOf(from k in other
										select ToInternalKey(k));
		}

		public bool IsSupersetOf(EnumHashSet<T> other)
		{
			return Raw.IsSupersetOf(other.Raw);
		}

		public bool IsSupersetOf(IEnumerable<T> other)
		{
			return Raw.IsSupersetOf(from k in other
									select ToInternalKey(k));
		}

		public bool IsProperSupersetOf(EnumHashSet<T> other)
		{
			return Raw.IsProperSupersetOf(other.Raw);
		}

		public bool IsProperSupersetOf(IEnumerable<T> other)
		{
			return Raw.IsProperSupersetOf(from k in other
										  select ToInternalKey(k));
		}

		public EnumHashSet<T>.Enumerator GetEnumerator()
		{
			return new EnumHashSet<T>.Enumerator(Raw.GetEnumerator());
		}

		/// <summary>
		/// Every explicit ICollection&lt;T&gt; member that goes through RawTypedCollection reaches
		/// the HashSet through its ICollection&lt;int&gt; view.
		/// </summary>
		bool ICollection<T>.IsReadOnly
		{
			get
			{
				return RawTypedCollection.IsReadOnly;
			}
		}

		void ICollection<T>.Add(T item)
		{
			// ICollection<int>.Add returns nothing, so whether the key was already present is not
			// reported.
			this.RawTypedCollection.Add(EnumHashSet<T>.ToInternalKey(item));
		}

		bool ICollection<T>.Contains(T item)
		{
			return this.RawTypedCollection.Contains(EnumHashSet<T>.ToInternalKey(item));
		}

		/// <summary>
		/// Writes one value per element, starting at arrayIndex and following the HashSet's own
		/// iteration order.
		/// </summary>
		void ICollection<T>.CopyTo(T[] array, int arrayIndex)
		{
			foreach (int key in Raw)
			{
				array[arrayIndex++] = ToExternalKey(key);
			}
		}

		bool ICollection<T>.Remove(T item)
		{
			return this.RawTypedCollection.Remove(EnumHashSet<T>.ToInternalKey(item));
		}

		/// <summary>
		/// The struct enumerator is boxed here because the interface return type is a reference.
		/// </summary>
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			EnumHashSet<T>.Enumerator enumerator = this.GetEnumerator();
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			EnumHashSet<T>.Enumerator enumerator = this.GetEnumerator();
			return enumerator;
		}

		/// <summary>
		/// Returns false unless rhs has exactly the same runtime type, not just a compatible one.
		/// </summary>
		public override bool Equals(object rhs)
		{
			return rhs != null && !(rhs.GetType() != base.GetType()) && Equals((EnumHashSet<T>)rhs);
		}
		public bool Equals(EnumHashSet<T> rhs)
		{
			// HashSet does not override Equals, so this is true only when both wrap the same Raw
			// instance; SetEquals compares contents.
			return this.Raw.Equals(rhs.Raw);
		}

		/// <summary>
		/// Uses Raw's reference-based hash so it stays consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Raw.GetHashCode();
		}

		public override string ToString()
		{
			// Gives the type name only, never the elements.
			return base.GetType().ToString();
		}

		/// <summary>
		/// All T-to-int conversion passes through this pair, so stored keys and yielded values
		/// depend entirely on BitConvert.
		/// </summary>
		private static int ToInternalKey(T key)
		{
			return BitConvert.Enum32ToInt<T>(key);
		}

		private static T ToExternalKey(int key)
		{
			return BitConvert.IntToEnum32<T>(key);
		}

		private ICollection<int> RawTypedCollection
		{
			get
			{
				return this.Raw;
			}
		}

		public struct Enumerator : IEnumerator, IDisposable, IEnumerator<T>
		{
			internal Enumerator(HashSet<int>.Enumerator enumerator_)
			{
				this.enumerator = enumerator_;
			}

			public T Current
			{
				get
				{
					return ToExternalKey(enumerator.Current);
				}
			}

			public void Dispose()
			{
				enumerator.Dispose();
			}

			public bool MoveNext()
			{
				return enumerator.MoveNext();
			}

			object IEnumerator.Current
			{
				get
				{
					return ToExternalKey(enumerator.Current);
				}
			}

			void IEnumerator.Reset()
			{
				((IEnumerator)enumerator).Reset();
			}

			/// <summary>
			/// Not readonly on purpose: MoveNext must advance this mutable struct in place, and a
			/// readonly field would be copied on each call and never move forward.
			/// </summary>
			private HashSet<int>.Enumerator enumerator;
		}
	}
}
