/*
 * Packs several small unsigned bit fields and single flags into one int, addressed by bit position
 * counted from the least significant bit. Get and Set read or write count bits starting at index,
 * using the MASKS table. GetBit and SetBit handle one bit, and the indexers forward to these
 * methods.
 */
namespace Melvezo
{
    public struct PackedInt
    {
        /// <summary>
        /// Entry n has its low n bits set, for n from 0 to 32, so count must be in that range.
        /// </summary>
        public readonly static int[] MASKS = new int[]
        {
            0b0,
            0b1,
            0b11,
            0b111,

            0b1111,
            0b11111,
            0b111111,
            0b1111111,

            0b11111111,
            0b111111111,
            0b1111111111,
            0b111_1111_1111,

            0b1111_1111_1111,
            0b1_1111_1111_1111,
            0b11_1111_1111_1111,
            0b111_1111_1111_1111,

            0b1111_1111_1111_1111,
            0b1_1111_1111_1111_1111,
            0b11_1111_1111_1111_1111,
            0b111_1111_1111_1111_1111,

            0b1111_1111_1111_1111_1111,
            0b1_1111_1111_1111_1111_1111,
            0b11_1111_1111_1111_1111_1111,
            0b111_1111_1111_1111_1111_1111,

            0b1111_1111_1111_1111_1111_1111,
            0b1_1111_1111_1111_1111_1111_1111,
            0b11_1111_1111_1111_1111_1111_1111,
            0b111_1111_1111_1111_1111_1111_1111,

            0b1111_1111_1111_1111_1111_1111_1111,
            0b1_1111_1111_1111_1111_1111_1111_1111,
            0b11_1111_1111_1111_1111_1111_1111_1111,
            0b111_1111_1111_1111_1111_1111_1111_1111,

            -1,
        };


        public int Field;

        public PackedInt(int field)
        {
            Field = field;
        }

        public int Get(int index, int count)
        {
            int mask = MASKS[count];
            // Example: with Field 0b1011_0000, Get(4, 3) shifts to 0b1011 and masks to 0b011,
            // giving 3. The mask also drops sign bits copied in by the arithmetic shift.
            return ((Field >> index) & mask);
        }

        public void Set(int index, int count, int value)
        {
            int mask = MASKS[count] << index;
            // The mask cuts off extra high bits of value, and other fields keep their bits.
            // Example: Set(4, 3, 9) takes 9 << 4 = 0x90, masks it with 0x70 and stores 1 in the
            // field.
            Field = (Field & ~mask) | ((value << index) & mask);
        }

        public bool GetBit(int index)
        {
            int bit = (1 << index);
            return ((Field & bit) != 0);
        }

        public void SetBit(int index, bool value)
        {
            int mask = ~(1 << index);
            int bit = (value ? 1 : 0);
            Field = ((Field & mask) | (bit << index));
        }

        public bool this[int index]
        {
            get => GetBit(index);
            set => SetBit(index, value);
        }

        public int this[int index, int count]
        {
            get => Get(index, count);
            set => Set(index, count, value);
        }
    }
}
