// Stand-in for Moments (Chman): GifEncoder writes the frames to an animated GIF file, each pixel mapped to a fixed 6x6x6 colour cube (quality is not used).
using System;
using System.IO;

namespace Moments.Encoder
{
	public class GifEncoder
	{
		private int repeat = -1;
		private int delay;
		private int width, height;
		private FileStream stream;

		// -1: play once, 0: loop forever
		public void SetRepeat(int repeat)
		{
			this.repeat = repeat;
		}

		public void SetQuality(int quality)
		{
		}

		public void SetFrameRate(float fps)
		{
			delay = fps > 0 ? (int)Math.Round(100f / fps) : 0;
		}

		// the size is taken from the next first frame
		public void ResetSize()
		{
			width = height = 0;
		}

		public void Start(string file)
		{
			stream = new FileStream(file, FileMode.Create, FileAccess.Write);
			Write(new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' });
		}

		public void AddFrame(GifFrame frame)
		{
			if (width == 0)
			{
				width = frame.Width;
				height = frame.Height;
				WriteShort(width);
				WriteShort(height);
				Write(new byte[] { 0xF7, 0, 0 }); // global colour table of 256 entries
				for (var i = 0; i < 256; ++i)
				{
					var c = Math.Min(i, 215);
					Write(new byte[] { (byte)(c / 36 * 51), (byte)(c / 6 % 6 * 51), (byte)(c % 6 * 51) });
				}
				if (repeat >= 0)
				{
					Write(new byte[] { 0x21, 0xFF, 11 });
					foreach (var ch in "NETSCAPE2.0")
						stream.WriteByte((byte)ch);
					Write(new byte[] { 3, 1 });
					WriteShort(repeat);
					stream.WriteByte(0);
				}
			}
			Write(new byte[] { 0x21, 0xF9, 4, 0 });
			WriteShort(delay);
			Write(new byte[] { 0, 0, 0x2C, 0, 0, 0, 0 });
			WriteShort(width);
			WriteShort(height);
			stream.WriteByte(0);
			WritePixels(frame);
		}

		public void Finish()
		{
			stream.WriteByte(0x3B);
			stream.Dispose();
			stream = null;
		}

		// LZW with 9-bit codes only: a clear code before the table would grow past them
		private void WritePixels(GifFrame frame)
		{
			const int clear = 256, end = 257;
			var block = new byte[256];
			var blockLength = 0;
			int bits = 0, bitCount = 0, sinceClear = 0;

			Action<int> put = code =>
			{
				bits |= code << bitCount;
				bitCount += 9;
				while (bitCount >= 8)
				{
					block[++blockLength] = (byte)bits;
					bits >>= 8;
					bitCount -= 8;
					if (blockLength == 255)
					{
						block[0] = 255;
						stream.Write(block, 0, 256);
						blockLength = 0;
					}
				}
			};

			stream.WriteByte(8);
			put(clear);
			for (var y = height - 1; y >= 0; --y)
			{
				for (var x = 0; x < width; ++x)
				{
					var p = frame.Data[y * frame.Width + x];
					put((p.r + 25) / 51 * 36 + (p.g + 25) / 51 * 6 + (p.b + 25) / 51);
					if (++sinceClear == 250)
					{
						put(clear);
						sinceClear = 0;
					}
				}
			}
			put(end);
			if (bitCount > 0)
				block[++blockLength] = (byte)bits;
			if (blockLength > 0)
			{
				block[0] = (byte)blockLength;
				stream.Write(block, 0, blockLength + 1);
			}
			stream.WriteByte(0);
		}

		private void Write(byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}

		private void WriteShort(int value)
		{
			stream.WriteByte((byte)(value & 0xFF));
			stream.WriteByte((byte)((value >> 8) & 0xFF));
		}
	}
}
