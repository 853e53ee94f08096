/*
 * Decides whether a file, a stream or a byte buffer is well-formed UTF-8. Check opens the file
 * through a BufferedStream and passes it to IsUtf8(Stream), which reads the whole stream into one
 * array. IsUtf8(byte[], int) then walks that array one encoded character at a time, asking IsValid
 * for each character's byte length and stopping at the first invalid sequence. IsValid checks the
 * lead byte's range and then the range of each continuation byte.
 */
using System;
using System.IO;

namespace Unicode
{
    /// <summary>
    /// Checks to see if a stream is UTF-8 or not
    /// </summary>
    public class Utf8Checker
    {
        /// <summary>
        /// Check if the given file is using UTF8 encoding
        /// </summary>
		public static bool Check(string fileName)
		{
            using (BufferedStream bs = new BufferedStream(File.OpenRead(fileName)))
            {
                return IsUtf8(bs);
            }
		}

        /// <summary>
        /// Checks the stream to see if it is all UTF8
        /// </summary>
        public static bool IsUtf8(Stream stream)
        {
            // Starting buffer size of 4 KiB, doubled after every pass that fills the buffer
            // completely.
            int count = 4 * 1024;
            byte[] buffer;
            int read;
            while (true)
            {
                buffer = new byte[count];
                // Every pass seeks back to the start and rereads, so the stream must support Seek.
                // A 10,000-byte stream fills 4096 and then 8192 bytes, and stops at the 16384
                // buffer with read = 10000; any short read ends the loop.
                stream.Seek(0, SeekOrigin.Begin);
                read = stream.Read(buffer, 0, count);
                if (read < count)
                {
                    break;
                }
                buffer = null;
                count *= 2;
            }
            // Only the first read bytes are checked, not the unused tail of the buffer.
            return IsUtf8(buffer, read);
        }
        /// <summary>
        /// Checks the bytestream (passed as a byte array) to see if it contains valid UTF-8 characters
        /// </summary>
        public static bool IsUtf8(byte[] buffer, int length)
        {
            int position = 0;
            int bytes = 0;
            // Inside this loop IsValid returns true only with bytes between 1 and 4, so position
            // always advances.
            while (position < length)
            {
                if (!IsValid(buffer, position, length, ref bytes))
                {
                    return false;
                }
                position += bytes;
            }
            return true;
        }

        /// <summary>
        /// Determines if the given buffer (a UTF-8 byte array) is valid UTF-8
        /// </summary>
        public static bool IsValid(byte[] buffer, int position, int length, ref int bytes)
        {
            // A length beyond the array throws ArgumentException rather than reading past its end.
            if (length > buffer.Length)
            {
                throw new ArgumentException("Invalid length");
            }
            // With no byte left to check the sequence counts as valid and consumes nothing.
            if (position > length - 1)
            {
                bytes = 0;
                return true;
            }
            byte ch = buffer[position];
            //1 byte, 7 bits: 0xxxxxxx  
            if (ch <= 0x7F)
            {
                bytes = 1;
                return true;
            }
            //2 byte, 11 bits: 110xxxxx 10xxxxxx 
            if (ch >= 0xC2 && ch <= 0xDF)
            {
                // A lead byte whose sequence would run past length fails: with length 5, a C3 at
                // position 4 gives 4 > 3 and returns false.
                if (position > length - 2)
                {
                    bytes = 0;
                    return false;
                }
                if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 2;
                return true;
            }
            //3 byte, 16 bits: 1110xxxx 10xxxxxx 10xxxxxx
            if (ch == 0xE0)
            {
                if (position > length - 3)
                {
                    bytes = 0;
                    return false;
                }
                // E0 needs a second byte of A0..BF, which rejects overlong three-byte forms of
                // code points below U+0800.
                if (buffer[position + 1] < 0xA0 || buffer[position + 1] > 0xBF ||
                    buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 3;
                return true;
            }
            if (ch >= 0xE1 && ch <= 0xEF)
            {
                if (position > length - 3)
                {
                    bytes = 0;
                    return false;
                }
                if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF ||
                    buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 3;
                return true;
            }
            //4 byte, 21 bits: 11110xxx 10xxxxxx 10xxxxxx 10xxxxxx  
            if (ch == 0xF0)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }
                // F0 needs a second byte of 90..BF, which rejects overlong four-byte forms of code
                // points below U+10000.
                if (buffer[position + 1] < 0x90 || buffer[position + 1] > 0xBF ||
                    buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF ||
                    buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 4;
                return true;
            }
            if (ch == 0xF4)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }
                // F4 allows only 80..8F as the second byte, capping decoded values at U+10FFFF.
                if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0x8F ||
                    buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF ||
                    buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 4;
                return true;
            }
            if (ch >= 0xF1 && ch <= 0xF3)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }
                if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF ||
                    buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF ||
                    buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
                {
                    bytes = 0;
                    return false;
                }
                bytes = 4;
                return true;
            }
            // Every other lead byte is rejected here, including continuation bytes 80..BF, C0, C1
            // and F5..FF.
            return false;
        }
    }
}
