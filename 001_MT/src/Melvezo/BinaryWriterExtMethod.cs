/*
 * Writes the formats BinaryWriterExtMethod's reader counterpart expects: a type's FullName,
 * DateTime.ToBinary, raw ticks, enums as ints, and UTF-8 strings prefixed by a 7-bit-encoded byte
 * count.
 */
using System;
using System.IO;
using System.Text;

namespace Melvezo
{
	public static class BinaryWriterExtMethod
	{
		public static void Write(this BinaryWriter writer, Type t)
		{
			writer.Write(t.FullName);
		}

		public static void Write(this BinaryWriter writer, DateTime dt)
		{
			writer.Write(dt.ToBinary());
		}
		
		public static void Write(this BinaryWriter writer, TimeSpan ts)
		{
			writer.Write(ts.Ticks);
		}
		
		public static void Write(this BinaryWriter writer, DateTimeOffset dto)
		{
			writer.Write(dto.Ticks);
			writer.Write(dto.Offset.Ticks);
		}

		public static void WriteEnumToInt<T>(this BinaryWriter writer, T e) where T : struct
		{
			writer.Write(BitConvert.Enum32ToInt<T>(e));			
		}

		public static void WriteLengthCheckedString(this BinaryWriter writer, string s)
		{
			if (s.Length == 0) {
				Write7BitEncodedInt(writer, 0);
				return;
			}
				
			byte[] encoded = Encoding.UTF8.GetBytes(s);
			// The prefix counts UTF-8 bytes, not characters, which is what ReadLengthCheckedString
			// compares with the remaining length.
			Write7BitEncodedInt(writer, encoded.Length);
			writer.Write(encoded);
		}
				
		public static void Write7BitEncodedInt(this BinaryWriter writer, int value)
		{
			uint num = (uint) value;
			// Emits 7 bits per byte with the high bit set while more follow, so 300 becomes 0xAC
			// then 0x02; the uint cast makes negative values take five bytes.
			while (num >= 0x80u) {
				writer.Write((byte)(num | 0x80u));
				num = num >> 7;
			}
			writer.Write((byte)num);
		}		
	}
}
