/*
 * Wraps an int token with value equality, and TokenFilterBag recycles the token objects. The bag
 * numbers new tokens from a seed and reuses despawned instances, overwriting their value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo {
	public class TokenFilter {
		public int Value;

		public TokenFilter(int value) {
			Value = value;
		}

		public override string ToString() { return Value.ToString(); }

		#region EQUATABLE
		// http://msdn.microsoft.com/en-us/library/336aedhh(v=VS.80).aspx
		public override bool Equals(object rhs) {
			TokenFilter tf = rhs as TokenFilter;
			if (tf == null)
				return false;
			return this.Value == tf.Value;
		}

		public bool Equals(TokenFilter rhs) {
			if (rhs == null)
				return false;
			return (this.Value == rhs.Value);
		}

		/// <summary>
		/// Equal values give equal hashes, matching Equals.
		/// </summary>
		public override int GetHashCode() {
			return Value;
		}

		/// <summary>
		/// Two nulls compare equal, and a null compared with a token does not.
		/// </summary>
		public static bool operator == (TokenFilter lhs, TokenFilter rhs) {
			if ((object)lhs == null && (object)rhs == null)
				return true;
			if ((object)lhs == null || (object)rhs == null)
				return false;
			return (lhs.Value == rhs.Value);
		}

		public static bool operator != (TokenFilter lhs, TokenFilter rhs) {
			if ((object)lhs == null && (object)rhs == null)
				return false;
			if ((object)lhs == null || (object)rhs == null)
				return true;
			return (lhs.Value != rhs.Value);
		}
		#endregion

		#region Conversions
		/// <summary>
		/// Throws NullReferenceException when given null.
		/// </summary>
		public static explicit operator int(TokenFilter lhs) {
			return lhs.Value;
		}
		#endregion
	}

	public class TokenFilterBag {
		System.Collections.Generic.List<TokenFilter> tokens = new List<TokenFilter>();
		int seed;

		public TokenFilterBag(int seed_ = 0) {
			seed = seed_;
		}

		public void SetSeed(int seed_) {
			seed = seed_;
		}

		public TokenFilter SpawnNew() {
			// Pre-increment: with seed 0, the first token is 1 and the next is 2.
			return SpawnExplicit(++seed);
		}

		public TokenFilter SpawnExplicit(int value) {
			TokenFilter filter;
			if (tokens.Count > 0) {
				// Reuses the last token in the list. Despawn does not check for duplicates, so a
				// token despawned twice can be handed out twice.
				filter = tokens.RemoveLast();
				filter.Value = value;
			} else
				filter = new TokenFilter(value);

			return filter;
		}

		public void Despawn(TokenFilter t) {
			tokens.Add(t);
		}
	}
}
