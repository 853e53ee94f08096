/*
 * Wraps a 64-bit number as a value-type identifier with equality, ordering and an explicit cast
 * back to long, and hands out new identifiers from a seeded counter. Zero is reserved as Invalid,
 * which From also returns when parsing fails.
 */
namespace Melvezo
{
	public struct IdKey : System.IEquatable<IdKey> {
		readonly long raw;
		public static readonly IdKey Invalid = new IdKey(0L);

		public IdKey(long value) {
			this.raw = value;
		}

		public override string ToString() {
			return raw.ToString();
		}

		public override bool Equals(System.Object rhs) {
			if (rhs == null) return false;
			if (rhs.GetType() != typeof(IdKey)) return false;
			return this == (IdKey)rhs;
		}
		public bool Equals(IdKey rhs) {
			return this.raw == rhs.raw;
		}

		public override int GetHashCode() {
			// Folds the two 32-bit halves together with XOR; for raw 0x100000002 the halves are 1
			// and 2, giving hash 3.
			int upper = (int)(raw >> 32);
			int lower = (int)raw;
			return upper ^ lower;
		}

		/// <summary>
		/// A string that parses to 0 yields a key equal to Invalid, so callers cannot tell it apart
		/// from a parse failure.
		/// </summary>
		public static IdKey From(string str) {
			long v;
			if(System.Int64.TryParse(str, out v))
				return new IdKey(v);
			return Invalid;
		}

		public static bool operator ==(IdKey lhs, IdKey rhs) {
			return lhs.raw == rhs.raw;
		}
		
		public static bool operator !=(IdKey lhs, IdKey rhs) {
			return lhs.raw != rhs.raw;
		}
		
		public static bool operator <(IdKey lhs, IdKey rhs) {
			return lhs.raw < rhs.raw;
		}
		
		public static bool operator >(IdKey lhs, IdKey rhs) {
			return lhs.raw > rhs.raw;
		}
		
		public static bool operator <=(IdKey lhs, IdKey rhs) {
			return lhs.raw <= rhs.raw;
		}
		
		public static bool operator >=(IdKey lhs, IdKey rhs) {
			return lhs.raw >= rhs.raw;
		}
  
		public static explicit operator long(IdKey lhs) {
			return lhs.raw;
		}
	}


	public class IdKeyGenerator {
		public SyncLong Seed = new SyncLong(0);
		public IdKeyGenerator(long seed = 0) {
			Seed.Set(seed);
		}
		public void SetSeed(long seed) {
			Seed.Set(seed);
		}
		public IdKey Generate() {
			return new IdKey(Seed.Increase());
		}
	}
}
