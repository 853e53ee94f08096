/*
 * Packs a handler's options into one 32-bit Flag word: Once in bit 31, ChoreScheme in bits 28-30,
 * Debug in bit 27, DispatchKind in bits 25-26 and Priority in bits 0-15. Each property reads or
 * writes its own field through GetInt/SetInt or GetFlag/SetFlag, which mask the shared word so the
 * other fields stay unchanged. Equality and hashing compare the whole word, while TraitEquals
 * ignores Once and Debug.
 */
using System;
using UnityEngine;

namespace Melvezo {
	/// <summary>
	/// 핸들러 1개에 대한 옵션(Priority/Scheme/Kind/Once/Debug)을 flag로 묶어서 저장한다.
	/// 
	/// 사용자가 핸들러를 등록할 때 옵션은 대부분 기본값을 사용하지만 HandlerDesc를 이해해서 사용하면 도움됨
	/// </summary>
	public struct HandlerDesc {
		const int			CHORE_SCHEME_SHIFT = 28;
		const int			DISPATCH_KIND_SHIFT = 25;
		const int			PRIORITY_SHIFT = 0;

		[Flags]
		public enum Flag : uint {
			Once = 1u << 31,

			ChoreSchemeMask = 0x7 << CHORE_SCHEME_SHIFT,
			Debug = 1 << 27,
			DispatchKindMask = 0x3 << DISPATCH_KIND_SHIFT,

			PriorityMask = 0xffff << PRIORITY_SHIFT,
		}

		public Flag			Flags;

		public int Priority {
			get { return GetInt(Flag.PriorityMask, PRIORITY_SHIFT); }
			set {
				// The bounds 0 and 10000 lie inside the 16-bit field, whose maximum is 65535, so a
				// stored priority cannot spill into the DispatchKind bits.
				value = Number.Clamp(0, value, 10000);
				SetInt(Flag.PriorityMask, value, PRIORITY_SHIFT);
            }
		}

		public ChoreScheme Scheme {
			get { return (ChoreScheme)GetInt(Flag.ChoreSchemeMask, CHORE_SCHEME_SHIFT); }
			set { SetInt(Flag.ChoreSchemeMask, (int)value, CHORE_SCHEME_SHIFT); }
        }

		public DispatchKind Kind {
			get { return (DispatchKind)GetInt(Flag.DispatchKindMask, DISPATCH_KIND_SHIFT); }
			set { SetInt(Flag.DispatchKindMask, (int)value, DISPATCH_KIND_SHIFT); }
		}

		public bool Once {
			get { return GetFlag(Flag.Once); }
			set { SetFlag(Flag.Once, value); }
		}

		public bool Debug {
			get { return GetFlag(Flag.Debug); }
			set { SetFlag(Flag.Debug, value); }
        }

		public static HandlerDesc From(HandlerPriority priority, ChoreScheme scheme = ChoreScheme.MultipleManaged,
			DispatchKind kind = DispatchKind.Dispatch, bool once = false)
		{
			// The properties are applied to a zeroed Flags word, so Debug starts cleared.
			return new HandlerDesc { Priority = (int)priority, Scheme = scheme, Kind = kind, Once = once };
		}

		public static HandlerDesc From(int priority, ChoreScheme scheme = ChoreScheme.MultipleManaged,
			DispatchKind kind = DispatchKind.Dispatch, bool once = false)
		{
			return new HandlerDesc { Priority = priority, Scheme = scheme, Kind = kind, Once = once };
		}
		
		public static HandlerDesc Default = From(HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Dispatch);

		/// <summary>
		/// dispatcher의 key으로 사용되는 trait flag가 일치하는지 확인
		/// </summary>
		public bool TraitEquals(HandlerDesc rhs) {
			// XOR keeps only the bits that differ, and masking out Debug and Once makes two descs
			// with the same priority, scheme and kind trait-equal even if only one has Once set.
			return ((Flags ^ rhs.Flags) & ~(Flag.Debug | Flag.Once)) == 0;
        }

		/// <summary>
		/// 핸들러 정보를 debug string으로 출력
		/// </summary>
		public override string ToString() {
			return Flags.ToString();
        }

		/// <summary>
		/// Equals와 GetHash는 boxing 방지
		/// </summary>
		public override bool Equals(object rhs) {
			if (rhs == null) {
				return false;
			}
			if (rhs.GetType() != typeof(HandlerDesc)) {
				return false;
			}
			// The type check lets the unboxing cast succeed, and the comparison then covers the
			// full word, including Once and Debug.
			return (this == (HandlerDesc)rhs);
		}

		public bool Equals(HandlerDesc rhs) {
			return (Flags == rhs.Flags);
		}

		public override int GetHashCode() {
			return (int)Flags;
		}

		public static bool operator==(HandlerDesc lhs, HandlerDesc rhs) {
			return (lhs.Flags == rhs.Flags);
		}

		public static bool operator!=(HandlerDesc lhs, HandlerDesc rhs) {
			return (lhs.Flags != rhs.Flags);
		}

		public static explicit operator uint(HandlerDesc lhs) {
			return (uint)lhs.Flags;
        }

		bool GetFlag(Flag flag) {
			return ((Flags & flag) != 0);
		}

		void SetFlag(Flag flag, bool on) {
			Flags = on ? (Flags | flag) : (Flags & ~flag);
		}

		int GetInt(Flag flag, int shift) {
			// No field mask reaches bit 31, so the masked int is never negative and the right
			// shift gives the plain field value; e.g. a stored scheme of 2 reads back as
			// 0x20000000 >> 28 = 2.
			return (((int)Flags & (int)flag) >> shift);
		}

		void SetInt(Flag flag, int value, int shift) {
			// The field's bits are cleared, then the shifted value is masked to the field, so an
			// out-of-range value is cut down instead of overwriting its neighbours; e.g. a Kind of
			// 5 stores only its low two bits, which is 1.
			Flags = (Flag)(((int)Flags & ~(int)flag) | ((value << shift) & (int)flag));
		}
	}
}
