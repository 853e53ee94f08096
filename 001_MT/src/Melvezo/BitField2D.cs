/*
 * Treats a BitField as a width-by-height grid stored row by row. Cell (x, y) is bit y*width + x,
 * so a row may start mid-pack and cross pack boundaries. Whole-grid operations pass straight
 * through to the BitField. The offset variants place another grid at (offsetX, offsetY), clip it
 * to this grid and combine only the overlapping cells. ResultOfOr2 and ScanHorizon2 work on up to
 * 32 cells of a row at once, through GetBits and SetBits. Those two move a row span to and from a
 * left-aligned uint.
 */
using System;

namespace Melvezo
{
    public class BitField2D
    {
        private int width;

        private int height;

        private BitField field;

        public BitField2D(int x, int y)
        {
            width = x;
            height = y;
            field = new BitField(BitSize);
        }

        public BitField2D(BitField2D rhs)
        {
            width = rhs.width;
            height = rhs.height;
            field = new BitField(rhs.field);
        }

        public int Width => width;

        public int Height => height;

        public PointI AreaSize => new PointI(width, height);

        public int BitSize => (width * height);

        public int PackCount => this.field.PackCount;

        public int ByteCount => this.field.ByteCount;

        public bool this[int x, int y]
        {
            get => Get(x, y);
            // There is no bounds check on x, so x equal to width lands on the first cell of the
            // next row.
            set => field[y * width + x] = value;
        }

        public uint[] RawArray => this.field.Array;

        public void ResetAll()
        {
            field.ResetAll();
        }

        public void SetAll()
        {
            field.SetAll();
        }

        public bool Get(int x, int y)
        {
            return field.Get(y * width + x);
        }

        public void Set(int x, int y)
        {
            field.Set(y * width + x);
        }

        public void Reset(int x, int y)
        {
            field.Reset(y * width + x);
        }

        public bool Toggle(int x, int y)
        {
            return field.Toggle(y * width + x);
        }

        /// <summary>
        /// Compares width and height, not just bit count, so a 2x3 grid and a 3x2 grid are not
        /// copied into each other.
        /// </summary>
        public bool CopyFrom(BitField2D rhs)
        {
            // 사이즈가 맞지 않으면 복사하지 않음
            if (width != rhs.width || height != rhs.height)
            {
                return false;
            }

            field.CopyFrom(rhs.field);

            return true;
        }

        public void ResultOfNot(BitField2D rhs)
        {
            field.ResultOfNot(rhs.field);
        }

        public void ResultOfAnd(BitField2D lhs, BitField2D rhs)
        {
            field.ResultOfAnd(lhs.field, rhs.field);
        }

        public void ResultOfOr(BitField2D lhs, BitField2D rhs)
        {
            field.ResultOfOr(lhs.field, rhs.field);
        }

        public void ResultOfXor(BitField2D lhs, BitField2D rhs)
        {
            field.ResultOfXor(lhs.field, rhs.field);
        }

        /// <summary>
        /// The overlap is [x1, x2) by [y1, y2) in this grid, and local coordinates are the same
        /// cells minus the offset. Example: this grid is 10x10 and rhs is 4x4 at (-2, 8). That
        /// gives x 0..2 and y 8..10, starting at rhs cell (2, 0). An empty overlap makes the loops
        /// run zero times.
        /// </summary>
        public void ResultOfAnd(int offsetX, int offsetY, BitField2D rhs)
        {
            int x1 = Math.Max(0, offsetX);
            int x2 = Math.Min(width, offsetX + rhs.width);

            int y1 = Math.Max(0, offsetY);
            int y2 = Math.Min(height, offsetY + rhs.height);

            for (int globalY = y1, localY = globalY - offsetY; globalY < y2; ++globalY, ++localY)
            {
                for (int globalX = x1, localX = globalX - offsetX; globalX < x2; ++globalX, ++localX)
                {
                    field[globalY * width + globalX] &= rhs.field[localY * rhs.width + localX];
                }
            }
        }

        public void ResultOfOr(int offsetX, int offsetY, BitField2D rhs)
        {
            int x1 = Math.Max(0, offsetX);
            int x2 = Math.Min(width, offsetX + rhs.width);

            int y1 = Math.Max(0, offsetY);
            int y2 = Math.Min(height, offsetY + rhs.height);

            for (int globalY = y1, localY = globalY - offsetY; globalY < y2; ++globalY, ++localY)
            {
                for (int globalX = x1, localX = globalX - offsetX; globalX < x2; ++globalX, ++localX)
                {
                    field[globalY * width + globalX] |= rhs.field[localY * rhs.width + localX];
                }
            }
        }

        /// <summary>
        /// Gives the same result as the offset ResultOfOr, but reads and writes up to 32 cells per
        /// step instead of one.
        /// </summary>
        public void ResultOfOr2(int offsetX, int offsetY, BitField2D rhs)
        {
            int x1 = Math.Max(0, offsetX);
            int x2 = Math.Min(width, offsetX + rhs.width);
            // Without this check a negative width would still reach GetBits with a reversed span.
            int w = x2 - x1; // w : 0보다 클 때만 작업 수행
            if (w <= 0)
            {
                return;
            }

            int y1 = Math.Max(0, offsetY);
            int y2 = Math.Min(height, offsetY + rhs.height);

            int localX1 = x1 - offsetX;
            int localX2 = x2 - offsetX;

            for (int globalY = y1, localY = globalY - offsetY; globalY < y2; ++globalY, ++localY)
            {
                // Each chunk [sx, ex) holds at most 32 cells. The rhs span starts at the matching
                // local x, so both values are left-aligned over the same cells before the OR.
                for (int sx = x1; sx < x2; sx += 32)
                {
                    int ex = Math.Min(sx + 32, x2);
                    uint bits = GetBits(sx, ex, globalY) | rhs.GetBits(localX1 + (sx - x1), localX1 + (ex - x1), localY);
                    SetBits(sx, ex, globalY, bits);
                }
            }
        }

        public void ResultOfXor(int offsetX, int offsetY, BitField2D rhs)
        {
            int x1 = Math.Max(0, offsetX);
            int x2 = Math.Min(width, offsetX + rhs.width);

            int y1 = Math.Max(0, offsetY);
            int y2 = Math.Min(height, offsetY + rhs.height);

            for (int globalY = y1, localY = globalY - offsetY; globalY < y2; ++globalY, ++localY)
            {
                for (int globalX = x1, localX = globalX - offsetX; globalX < x2; ++globalX, ++localX)
                {
                    field[globalY * width + globalX] ^= rhs.field[localY * rhs.width + localX];
                }
            }
        }

        /// <summary>
        /// Returns the x of the first set cell in [startX, endX) on row y, or endX when there is
        /// none.
        /// </summary>
        public int ScanHorizon2(int startX, int endX, int y)
        {
            for (int sx = startX; sx < endX; sx += 32)
            {
                uint bits = GetBits(sx, Math.Min(sx + 32, endX), y);
                if (bits != 0)
                {
                    // GetBits left-aligns the chunk, so the leading-zero count is the offset of
                    // the first set cell within it.
                    int leadingZeroes = ((int)bits).CountLeadingZeroes();
                    return Math.Min(sx + leadingZeroes, endX);
                }
            }
            return endX;
        }

        /// <summary>
        /// Returns cells startX..endX-1 of row y with the first cell in the top bit and zeros after
        /// the last cell. The span must be 1 to 32 cells long.
        /// </summary>
        private uint GetBits(int startX, int endX, int y)
        {
            int rowOffset = y * width;
            int startIndex = rowOffset + startX;
            int endIndex = rowOffset + endX - 1;

            int startPackIndex = startIndex / 32;
            int endPackIndex = endIndex / 32;

            int startPackOffset = startIndex % 32;
            int endPackOffset = 31 - (endIndex % 32);

            uint startMask = uint.MaxValue >> startPackOffset; // 왼쪽(최상위)으로 bit마스크 만들어서 오른쪽(최하위) 쪽을 0으로 복사해서 mask 만듦
            uint endMask = uint.MaxValue << endPackOffset;

            // This branch handles a span that crosses into the next pack. Example: width 40, row
            // 1, x 0..32 covers bits 40..71. The low 24 bits of pack 1 shift up by 8, and the top
            // 8 bits of pack 2 shift down by 24 to fill the bottom.
            if (startPackIndex != endPackIndex)
            {
                // 시작과 끝의 패킹 오프셋이 다를 경우 패킹을 따로 마스킹하여 합침
                uint stPacked = (RawArray[startPackIndex] & startMask) << startPackOffset; // 시작 패킹의 비트셋
                uint edPacked = (RawArray[endPackIndex] & endMask) >> (32 - startPackOffset); // 끝 패킹의 비트셋
                return stPacked | edPacked;
            }

            // 시작과 끝의 패킹 오프셋이 같을 경우 하나의 패킹을 불러 마스킹
            uint pack = startMask & endMask;
            return (RawArray[startPackIndex] & pack) << startPackOffset;
        }

        /// <summary>
        /// Writes a left-aligned value, as GetBits returns it, back over cells startX..endX-1 of
        /// row y. Bits of the value past the span are expected to be zero, since they are ORed in
        /// without a mask.
        /// </summary>
        private void SetBits(int startX, int endX, int y, uint bits)
        {
            int rowOffset = y * width;
            int startIndex = rowOffset + startX;
            int endIndex = rowOffset + endX - 1;

            int startPackOffset = startIndex % 32;
            int endPackOffset = 31 - (endIndex % 32);

            uint startMask = uint.MaxValue >> startPackOffset; // 왼쪽(최상위)으로 bit마스크 만들어서 오른쪽(최하위) 쪽을 0으로 복사해서 mask 만듦
            uint endMask = uint.MaxValue << endPackOffset;

            int startPackIndex = startIndex / 32;
            int endPackIndex = endIndex / 32;

            if (startPackIndex != endPackIndex)
            {
                uint high = bits >> startPackOffset;
                uint low = bits << (32 - startPackOffset);
                // In the first pack only the bits from startPackOffset onward are replaced, and in
                // the second only the bits up to endIndex. Neighbouring cells keep their values.
                RawArray[startPackIndex] = (RawArray[startPackIndex] & ~startMask) | high;
                RawArray[endPackIndex] = (RawArray[endPackIndex] & ~endMask) | low;
            }
            else
            {
                // Shifts the value into place, then clears just the span in the pack before ORing
                // the value in.
                bits >>= startPackOffset;
                uint pack = ~(startMask & endMask);
                RawArray[startPackIndex] = (RawArray[startPackIndex] & pack) | bits;
            }
        }
    }
}
