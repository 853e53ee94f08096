/*
 * Reads the formats BinaryWriterExtMethod writes: type names, DateTime via ToBinary, raw ticks,
 * enums as 32-bit ints, and strings framed three ways (fixed NUL-padded ASCII buffer, UInt32 char
 * count, or 7-bit-encoded UTF-8 byte count). The length checks read BaseStream.Length and
 * Position, so the stream must support both.
 */
using System;
using System.IO;
using System.Text;
using JetBrains.Annotations;

namespace Melvezo
{
	public static class BinaryReaderExtMethod
	{
		[Pure]
		public static Type ReadType(this BinaryReader reader)
		{
			var typeName = reader.ReadString();
			var type = Type.GetType(typeName);
			if (type != null)
				return type;
			// The writer stores FullName without an assembly, which Type.GetType resolves only in
			// the calling assembly and the core library, so every loaded assembly is tried before
			// returning null.
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = asm.GetType(typeName);
				if (type != null)
					return type;
			}
			return null;
		}

		[Pure]
		public static DateTime ReadDateTime(this BinaryReader reader)
		{
			var dt = reader.ReadInt64();
			return DateTime.FromBinary(dt);
		}
		
		[Pure]
		public static TimeSpan ReadTimeSpan(this BinaryReader reader)
		{
			var ts = reader.ReadInt64();
			return TimeSpan.FromTicks(ts);
		}
		
		[Pure]
		public static DateTimeOffset ReadDateTimeOffset(this BinaryReader reader)
		{
			var dt = reader.ReadInt64();
			var ts = reader.ReadInt64();
			return new DateTimeOffset(dt, TimeSpan.FromTicks(ts));
		}
		
		[Pure]
		public static T ReadEnumFromInt<T>(this BinaryReader reader) where T : struct
		{
			var i = reader.ReadInt32();
			return BitConvert.IntToEnum32<T>(i);
		}

		[Pure]
		public static long GetLengthLeft(this BinaryReader reader)
		{
			return reader.BaseStream.Length - reader.BaseStream.Position;
		}
		
		[Pure]
		public static string ReadCBufferedString(this BinaryReader reader, int bufferSize)
		{
			// The whole buffer is consumed even when the NUL comes early, keeping the stream
			// aligned to the fixed field size.
			var buf = reader.ReadBytes(bufferSize);
			var str = Encoding.ASCII.GetString(buf);
			var end = str.IndexOf('\0');
			return end < 0 ? str : str.Substring(0, end);
		}
		
		[Pure]
		public static string ReadCCountedString(this BinaryReader reader)
		{
			var length = reader.ReadUInt32();
			var ch = reader.ReadChars((int)length);
			return new string(ch);
		}

		[Pure]
		public static string ReadLengthCheckedString(this BinaryReader reader)
		{
			var count = Read7BitEncodedInt(reader);
			if (count == 0)
				return string.Empty;
			// A negative count or one larger than the remaining bytes is rejected before reading;
			// the stream is moved to its end and EndOfStreamException is thrown.
			if (GetLengthLeft(reader) < count || count < 0)
				ThrowEndOfStream(reader);
			var buf = reader.ReadBytes(count);
			return Encoding.UTF8.GetString(buf);
		}

		public static int Read7BitEncodedInt(this BinaryReader reader)
		{
			int num1 = 0;
			int num2 = 0;
			while (num2 != 35)
			{
				byte num3 = reader.ReadByte();
				// Each byte adds its low 7 bits at the next 7-bit offset and a clear high bit ends
				// the number, e.g. 0xAC 0x02 gives 44 + (2 << 7) = 300; five bytes all with the
				// high bit set raise FormatException.
				num1 |= ((int) num3 & (int) sbyte.MaxValue) << num2;
				num2 += 7;
				if (((int) num3 & 128) == 0)
					return num1;
			}
			throw new FormatException("Format_Bad7BitInt32");
		}

		public static void ThrowEndOfStream(this BinaryReader reader)
		{
			reader.BaseStream.Seek(0L, SeekOrigin.End);
			throw new EndOfStreamException();
		}
	}
}
