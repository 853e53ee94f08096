/*
 * Wraps a growable in-memory byte stream with a BinaryWriter and BinaryReader that share one
 * position, plus a reusable 4-byte length header. Callers write a message body, call SetHeader
 * with its length, and send HeaderData followed by Buffer. Reset empties a packet for reuse
 * without giving back its memory. Realloc swaps in a new stream built on a caller's array.
 */
using System;
using System.IO;
using UnityEngine;

namespace Melvezo {
    /// <summary>
    /// This class wraps the functionalities of MemoryStream and BinaryReader/Writter.
    /// </summary>
    public class Packet {
        private const int DEFAULT_CAPACITY = 128;
        private const int HEADER_SIZE = 4;

        public Packet(int capacity = DEFAULT_CAPACITY) {
            Memory = new MemoryStream(capacity);
            Writer = new BinaryWriter(Memory);
            Reader = new BinaryReader(Memory);
        }
        /// <summary>
        /// A stream built on a caller's array has a fixed size, so writing past the array's end
        /// throws.
        /// </summary>
        public Packet(byte[] buffer) {
            Memory = new MemoryStream(buffer);
            Writer = new BinaryWriter(Memory);
            Reader = new BinaryReader(Memory);
        }

        public MemoryStream Memory { get; private set; }
        public BinaryReader Reader { get; private set; }
        public BinaryWriter Writer { get; private set; }
        /// <summary>
        /// GetBuffer returns the whole backing array, which can be longer than Length. It throws
        /// for streams built on a caller's array, so Buffer works only on packets made with the
        /// capacity constructor.
        /// </summary>
        public byte[] Buffer { get { return Memory.GetBuffer(); } }
        public byte[] HeaderData { get { return headerBuffer; } }
        /// <summary>
        /// Copies only the first Length bytes into a new array.
        /// </summary>
        public byte[] Data { get { return Memory.ToArray(); } }
        public long Length { get { return Memory.Length; } } // in bytes
        public long Capacity { get { return Memory.Capacity; } } // in bytes

        /// <summary>
        /// SetLength(0) drops the content but keeps Capacity, so a pooled packet keeps memory it
        /// grew into.
        /// </summary>
        public void Reset() {
            Flush();
            Writer.Seek(0, SeekOrigin.Begin);
            Memory.Seek(0, SeekOrigin.Begin);
            Memory.SetLength(0);
        }
        /// <summary>
        /// The old reader, writer and stream are closed and disposed before the new ones are built,
        /// so any reference to the old stream obtained earlier stops working.
        /// </summary>
        public void Realloc(byte[] buffer) {
            Flush();
            Close();
            Dispose();

            Memory = new MemoryStream(buffer);
            Writer = new BinaryWriter(Memory);
            Reader = new BinaryReader(Memory);
        }
        public void Flush() {
            Writer.Flush();
            Memory.Flush();
        }
        public void Close() {
            Reader.Close();
            Writer.Close();
            Memory.Close();
        }

        // To avoid GC cost, it may not copy the buffer.
        //
        public void SetHeader(int value) {
            // BlockCopy copies the int's raw bytes, so their order is the host's. On a
            // little-endian host, 300 becomes 2C 01 00 00. HeaderData is the same array every
            // time, so each call overwrites the previous header.
            headerIntBuffer[0] = value;
            System.Buffer.BlockCopy(headerIntBuffer, 0, headerBuffer, 0, HEADER_SIZE);
        }
        public void SetLength(int length) {
            // Growing fills the new bytes with zeros. This lets a receiver size a packet before
            // writing straight into Buffer.
            Memory.SetLength(length);
        }

        // This functionality is required, but it's irregular so that use it with care.
        //
        private void Dispose() {
            Reader.Dispose();
            Writer.Dispose();
            Memory.Dispose();
        }

        private byte[] headerBuffer = new byte[HEADER_SIZE];
        private int[] headerIntBuffer = new int[1];
    }
}
