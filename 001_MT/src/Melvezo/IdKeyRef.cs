/*
 * Puts an IdKey inside a reference type so it can be null, and compares by the wrapped key rather
 * than by reference. The equality operators treat two nulls as equal and null against a key as
 * unequal. Casting to object before the null checks keeps them from recursing into these
 * overloaded operators.
 */
using System;
namespace Melvezo
{
	public class IdKeyRef {
		public readonly IdKey Value;
		
		public IdKeyRef(IdKey value) {
			Value = value;
		}
		
		public override string ToString() {
			return Value.ToString();
		}


		public override bool Equals(Object rhs) {
			IdKeyRef rhsRef = rhs as IdKeyRef;
			if ((object)rhsRef == null) return false;
			return Value == rhsRef.Value;
		}
		public bool Equals(IdKeyRef rhs) {
			if ((object)rhs == null) return false;
			return Value == rhs.Value;
		}

		public override int GetHashCode() {
			return Value.GetHashCode();
		}

		public static bool operator ==(IdKeyRef lhs, IdKeyRef rhs) {
			if ((object)lhs == null && (object)rhs == null) return true;
			if ((object)lhs == null || (object)rhs == null) return false;
			return lhs.Value == rhs.Value;
		}
		
		public static bool operator !=(IdKeyRef lhs, IdKeyRef rhs) {
			if ((object)lhs == null && (object)rhs == null) return false;
			if ((object)lhs == null || (object)rhs == null) return true;
			return lhs.Value != rhs.Value;
		}

		public static explicit operator long(IdKeyRef lhs) {
			return (long)lhs.Value;
		}
	}
}
