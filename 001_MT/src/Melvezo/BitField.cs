/*
 * Stores a fixed number of bits in an array of 32-bit packs, most significant bit first. Bit i
 * therefore lives in pack i >> 5 under mask 0x80000000 >> (i & 31). Single-bit methods read or
 * change one mask. Bulk methods fill whole packs, or combine other fields into this one pack by
 * pack. Resize reallocates the array and so clears all bits.
 */
using System;

namespace Melvezo
{
    public class BitField
    {
        public const int PACK_SIZE = 32; // 팩 크기(비트 수)

        public const int PACK_SHIFT = 5; // 팩 크기를 다루는데 사용하는 시프트 양

        public const uint PACK_MODMASK = PACK_SIZE - 1; // 팩 크기에 대한 모듈로 계산의 나머지를 위한 비트 마스크

        public const uint FULL_BITS = uint.MaxValue; // 팩에 있는 모든 비트가 세팅되었음을 표현하는 상수

        private const uint TOP_BIT = 0x80000000u; // 팩의 최상위 비트

        private int size = 0;  // 비트 필드의 크기(비트 수)

        private uint[] bitPacks = new uint[0]; // 비트 팩들(32비트 배열) : 실제 비트 필드를 배열에 저장함

        public BitField()
        {
            size = 0;
            bitPacks = new uint[0];
        }

        public BitField(int size_)
        {
            Resize(size_);
        }

        /// <summary>
        /// size is still 0 here, so the pack array is sized from rhs before the copy.
        /// </summary>
        public BitField(BitField rhs)
        {
            if (size != rhs.size)
            {
                Resize(rhs.size);
            }

            rhs.bitPacks.CopyTo(bitPacks, 0);
        }

        // 특정 비트의 값을 읽거나 쓰는 인덱서
        public bool this[int index]
        {
            get => Get(index);

            set
            {
                // Example: index 37 gives pack 1 and mask 0x80000000 >> 5 = 0x04000000.
                int packIndex = index >> PACK_SHIFT;
                uint oldBits = bitPacks[packIndex];

                uint bit = TOP_BIT >> (int)(index & PACK_MODMASK); // index % PackSize에 해당)
                uint inverseBit = ~bit;


                uint newBits = (value ? uint.MaxValue : 0); // value가 true이면, 비트를 켜고, 그렇지 않으면 끈다
                // Clears the target bit and ORs in the new value, leaving the other 31 bits of the
                // pack untouched.
                bitPacks[packIndex] = (oldBits & inverseBit) | (newBits & bit);
            }
        }

        public int BitSize => size;

        /// <summary>
        /// Rounds up: 33 bits need 2 packs, so ByteCount is 8.
        /// </summary>
        public int PackCount => (size + PACK_SIZE - 1) / PACK_SIZE;

        public int ByteCount => PackCount * (PACK_SIZE / 8);

        public uint[] Array => bitPacks;

        public void Resize(int size_)
        {
            size = size_;
            // The new array starts at zero, so earlier bits are not kept.
            bitPacks = new uint[PackCount];
        }

        public void ResetAll()
        {
            for (int i = 0; i < bitPacks.Length; ++i)
            {
                bitPacks[i] = 0;
            }
        }

        /// <summary>
        /// Sets whole packs, so unused bits past size in the last pack are set too.
        /// </summary>
        public void SetAll()
        {
            for (int i = 0; i < bitPacks.Length; ++i)
            {
                bitPacks[i] = FULL_BITS;
            }
        }

        public bool Get(int i)
        {
            uint bits = bitPacks[i >> PACK_SHIFT];
            uint mask = TOP_BIT >> (int)(i & PACK_MODMASK); // index % PackSize에 해당

            return ((bits & mask) != 0);
        }

        public void Set(int i)
        {
            uint mask = TOP_BIT >> (int)(i & PACK_MODMASK); // index % PackSize에 해당
            bitPacks[i >> PACK_SHIFT] |= mask;
        }

        public void Reset(int i)
        {
            uint mask = TOP_BIT >> (int)(i & PACK_MODMASK); // index % PackSize에 해당
            bitPacks[i >> PACK_SHIFT] &= ~mask;
        }

        /// <summary>
        /// Returns the bit's state after it has been flipped.
        /// </summary>
        public bool Toggle(int i)
        {
            int packIndex = i >> PACK_SHIFT;

            uint mask = TOP_BIT >> (int)(i & PACK_MODMASK); // index % PackSize에 해당
            bitPacks[packIndex] ^= mask;

            return ((bitPacks[packIndex] & mask) != 0);
        }

        /// <summary>
        /// Returns false and leaves this field unchanged when the sizes differ.
        /// </summary>
        public bool CopyFrom(BitField rhs)
        {
            // 사이즈가 맞지 않으면 복사하지 않음
            if (size != rhs.size)
            {
                return false;
            }

            rhs.bitPacks.CopyTo(bitPacks, 0);

            return true;
        }

        /// <summary>
        /// Loops over this field's pack count, so each operand needs at least as many packs. Bits
        /// past size in the last pack are inverted along with the rest.
        /// </summary>
        public void ResultOfNot(BitField rhs)
        {
            int count = PackCount;
            for (int i = 0; i < count; ++i)
            {
                bitPacks[i] = ~rhs.bitPacks[i];
            }
        }

        public void ResultOfAnd(BitField lhs, BitField rhs)
        {
            int count = PackCount;
            for (int i = 0; i < count; ++i)
            {
                bitPacks[i] = lhs.bitPacks[i] & rhs.bitPacks[i];
            }
        }

        public void ResultOfOr(BitField lhs, BitField rhs)
        {
            int count = PackCount;
            for (int i = 0; i < count; ++i)
            {
                bitPacks[i] = lhs.bitPacks[i] | rhs.bitPacks[i];
            }
        }

        public void ResultOfXor(BitField lhs, BitField rhs)
        {
            int count = PackCount;
            for (int i = 0; i < count; ++i)
            {
                bitPacks[i] = lhs.bitPacks[i] ^ rhs.bitPacks[i];
            }
        }

        private int MakeMask(int i)
        {
            return (int)(TOP_BIT >> i);
        }
    }
}
