/*
 * Carries length-prefixed messages over a connected TcpClient. Each message is a 4-byte host-order
 * length followed by that many bytes, and a length of -1 means the peer is closing. Asynchronous
 * read and write callbacks run on I/O threads and only fill lists under lockObj. Update, called
 * repeatedly, swaps those lists out, hands received packets to Received, and returns all finished
 * packets to GameSystem.PacketPool. Closing moves through a small state machine that Update
 * finishes by freeing the socket and unregistering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Melvezo {
    public class PipeChannel : IChannel {
        /// <summary>
        /// Only in Opened do Send and the I/O callbacks proceed. Closing and ClosedGracefully are
        /// cleaned up on the next Update. ClosingGracefully waits for the close signal to finish
        /// writing.
        /// </summary>
        enum State {
            Closed = 0,
            Opened = 1,
            Closing = 2,
            ClosingGracefully = 3,
            ClosedGracefully = 4,
        }

        /// <summary>
        /// A body length is never negative, so -1 can mark the close signal without clashing with a
        /// real header.
        /// </summary>
        enum Signal {
            Close = -1,
        }

        const int HEADER_SIZE = 4;
        /// <summary>
        /// Built with BitConverter in host byte order, the same way incoming headers are decoded.
        /// </summary>
        static byte[] closeSignalBytes = BitConverter.GetBytes((int)Signal.Close);


        public PipeChannel() {
        }

        public string Name { get; private set; }
        public bool IsConnected { get { return curState == State.Opened; } }
        public bool IsClosing { get { return curState == State.Closing || curState == State.ClosingGracefully || curState == State.ClosedGracefully; } }
        public TcpClient TcpClient { get; private set; }
        public NetworkStream Stream { get { return TcpClient.GetStream(); } }
        public Socket Socket { get { return TcpClient.Client; } }
        public EndPoint Remote { get { return Socket.RemoteEndPoint; } }
        public string ClosingReason { get; private set; }

        /// <summary>
        /// Returns false without registering if the client is not connected. State is set to Opened
        /// before ReadHeader, because the read callbacks do nothing unless the channel is Opened.
        /// </summary>
        public bool Initialize(string id, TcpClient tcpClient, bool useHeartBeat = true) {
            Name = id;
            if (!tcpClient.Connected) return false;

            Cord.GetCurrentChannelMaster().Register(this);
            curState = State.Opened;
            TcpClient = tcpClient;
            ClosingReason = string.Empty;
            ReadHeader();
            return true;
        }

        /// <summary>
        /// On success the channel owns the packet until the body write completes. It then goes to
        /// sentPackets, and the next Update despawns it into GameSystem.PacketPool. The packet must
        /// come from that pool and must not be reused by the caller.
        /// </summary>
        public bool Send(Packet packet) {
            lock (lockObj) {
                if(!IsConnected) {
                    Debug.LogWarning("TcpChannel.Send(): Not Connected");
                    return false;
                }

                try {
                    // Length is the body size: after writing 10 bytes, the header carries 10 and
                    // exactly 10 bytes of Buffer follow. The rest of the backing array is not
                    // sent.
                    var packetSize = (int)packet.Length;
                    packet.SetHeader(packetSize);

                    // write the header first
                    var headerBytes = packet.HeaderData;
                    Stream.BeginWrite(headerBytes, 0, headerBytes.Length, new AsyncCallback(Handler_WriteHeader), packet);

                    // keep the sending packet
                    sendingPackets.Add(packet);

                    // write the rest of packet now.
                    Stream.BeginWrite(packet.Buffer, 0, packetSize, new AsyncCallback(Handler_WriteBody), packet);
                }
                catch (Exception e) {
                    // If the header write throws, the packet was not stored and stays with the
                    // caller. If the body write throws, the packet is already in sendingPackets
                    // and is despawned during cleanup.
                    SwitchToClosing(e);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Invoked from Update for each received packet. The packet is despawned right after the
        /// handlers return, so a handler must not keep it.
        /// </summary>
        public Action<Packet> Received { get; set; }

        /// <summary>
        /// Non-graceful closing only marks Closing, and the socket is freed on the next Update. A
        /// graceful close sends the signal only from Opened, so repeated calls while already
        /// closing do nothing.
        /// </summary>
        public void Close(bool gracefully = true) {
            lock(lockObj) {
                try {
                    if (curState == State.Closed) return;
                    if (curState == State.Closing) return;

                    if (gracefully == false) {
                        curState = State.Closing;
                        return;
                    }

                    if(curState == State.Opened) {
                        SendCloseSignal();
                    }
                }
                catch (Exception e) {
                    SwitchToClosing(e);
                }
            }
        }

        public bool UpdateRequired { get { return true; } }
        /// <summary>
        /// Must be called repeatedly. Both closing paths end in Closed only after an Update has run
        /// CleanupResources.
        /// </summary>
        public void Update() {
            lock (lockObj) {
                switch (curState) {
                    case State.Closed:
                        break;

                    case State.Opened:
                        RetrievePackets();
                        break;

                    case State.Closing:
                        RetrievePackets();
                        // Packets finished before the close are swapped out first, so they are
                        // still dispatched or despawned in this Update.
                        CleanupResources();
                        curState = State.Closed;
                        break;
                        
                    case State.ClosingGracefully:
                        // in order to retrieve the cancel signal, retrieve packets
                        RetrievePackets();
                        break;

                    case State.ClosedGracefully:
                        RetrievePackets();
                        CleanupResources();
                        curState = State.Closed;
                        break;
                }
            }

            // Runs outside the lock, so I/O callbacks are not held up while Received handlers run.
            // The swapped-out buffers are touched only here.
            DispatchPackets();

            // If the closed, let's unregister.
            if(curState == State.Closed) {
                Cord.GetCurrentChannelMaster().Unregister(this);
            }
        }

        /// <summary>
        /// Once the channel has left Opened, EndWrite is skipped.
        /// </summary>
        void Handler_WriteHeader(IAsyncResult ar) {
            lock (lockObj) {
                try {
                    if (!IsConnected) return;
                    Stream.EndWrite(ar);
                }
                catch (Exception e) {
                    SwitchToClosing(e);
                }
            }
        }

        void Handler_WriteBody(IAsyncResult ar) {
            lock (lockObj) {
                try {
                    if (!IsConnected) return;

                    Stream.EndWrite(ar);
                    var packet = ar.AsyncState as Packet;
                    // The packet is only moved to another list here. Despawning waits for Update.
                    sendingPackets.SwitchingRemove(packet);
                    sentPackets.Add(packet);
                }
                catch (Exception e) {
                    SwitchToClosing(e);
                }
            }
        }

        /// <summary>
        /// A read can return fewer than 4 bytes, so the count is accumulated: reads of 1 then 3
        /// bytes complete the header. A read of 0 bytes means the peer closed the connection.
        /// </summary>
        void Handler_ReadHeader(IAsyncResult ar) {
            lock (lockObj) {
                try {
                    if (!IsConnected) return;

                    var readCount = Stream.EndRead(ar);
                    if(readCount == 0) {
                        curState = State.Closing;
                        RecordCloseReason();
                        return;
                    }

                    bufferReadCount += readCount;
                    if (bufferReadCount < HEADER_SIZE) {
                        // Continues filling headerBuffer at the offset already reached.
                        Stream.BeginRead(headerBuffer, bufferReadCount, HEADER_SIZE - bufferReadCount, new AsyncCallback(Handler_ReadHeader), null);
                        return;
                    }

                    headerValue = BitConverter.ToInt32(headerBuffer, 0);
                    if (headerValue == (int)Signal.Close) {
                        // no more read or write
                        curState = State.ClosedGracefully;
                        return;
                    }

                    ReadBody();
                }
                catch (Exception e) {
                    SwitchToClosing(e);
                }
            }
        }

        /// <summary>
        /// Reads until headerValue bytes have arrived, queues the packet, then starts the next
        /// header. Only one read is outstanding at a time.
        /// </summary>
        void Handler_ReadBody(IAsyncResult ar) {
            lock (lockObj) {
                try {
                    if (!IsConnected) return;

                    var readCount = Stream.EndRead(ar);
                    if(readCount == 0) {
                        curState = State.Closing;
                        RecordCloseReason();
                        return;
                    }
                    bufferReadCount += readCount;
                    if (bufferReadCount < headerValue) {
                        Stream.BeginRead(bodyBuffer, bufferReadCount, headerValue - bufferReadCount, new AsyncCallback(Handler_ReadBody), null);
                        return;
                    }

                    // Bytes were written straight into the backing array, so the stream position
                    // is still 0 and a handler reads the body from its start.
                    receivedPackets.Add(currentPacket);
                    currentPacket = null;

                    ReadHeader();
                }
                catch (Exception e) {
                    SwitchToClosing(e);
                }
            }
        }

        /// <summary>
        /// Acts only while ClosingGracefully. After the signal is fully written, the channel
        /// becomes ClosedGracefully, which the next Update cleans up.
        /// </summary>
        void Handler_WriteCloseSignal(IAsyncResult ar) {
            lock(lockObj) {
                try {
                    if (curState != State.ClosingGracefully) return;

                    Stream.EndWrite(ar);

                    // means no more update op pending
                    curState = State.ClosedGracefully;
                }
                catch (Exception e) {
                    SwitchToClosing(e);
                }
            }
        }

        /// <summary>
        /// Called under the lock from Update. It closes the socket and returns both the
        /// half-received packet and any unsent packets to the pool.
        /// </summary>
        void CleanupResources() {
            if(TcpClient != null) {
                TcpClient.Close();
                TcpClient = null;
            }
            if(currentPacket != null) {
                GameSystem.PacketPool.Despawn(currentPacket);
                currentPacket = null;
            }
            // cleanup pending outgoing packets
            GameSystem.PacketPool.Despawn(sendingPackets);
        }

        void ReadHeader() {
            bufferReadCount = 0;
            headerValue = 0;
            Stream.BeginRead(headerBuffer, 0, HEADER_SIZE, new AsyncCallback(Handler_ReadHeader), null);
        }

        /// <summary>
        /// SetLength makes Length equal the body size, so the backing array is large enough to read
        /// into. Bodies over 8192 bytes get a packet that is not pooled.
        /// </summary>
        void ReadBody() {
            var bodySize = headerValue;
            bufferReadCount = 0;

            currentPacket = GameSystem.PacketPool.Spawn(bodySize);
            currentPacket.SetLength(bodySize);
            bodyBuffer = currentPacket.Buffer;

            Stream.BeginRead(bodyBuffer, 0, bodySize, new AsyncCallback(Handler_ReadBody), null);
        }

        /// <summary>
        /// The state changes before the write, so Send refuses new packets and the read callbacks
        /// stop.
        /// </summary>
        void SendCloseSignal() {
            curState = State.ClosingGracefully;
            Stream.BeginWrite(closeSignalBytes, 0, closeSignalBytes.Length, new AsyncCallback(Handler_WriteCloseSignal), null);
        }

        

        /// <summary>
        /// Swaps lists instead of copying. The I/O threads keep adding to the emptied lists, which
        /// Despawn(List) cleared on the previous Update.
        /// </summary>
        void RetrievePackets() {
            Util.Swap(ref receivedPackets, ref receivedPacketBuffer);
            Util.Swap(ref sentPackets, ref sentPacketsBuffer);
        }

        void DispatchPackets() {
            // dispatch received packets
            if (Received != null) {
                for (int i = 0; i < receivedPacketBuffer.Count; ++i) {
                    Received(receivedPacketBuffer[i]);
                }
            }
            GameSystem.PacketPool.Despawn(receivedPacketBuffer);

            // cleanup sent packets
            GameSystem.PacketPool.Despawn(sentPacketsBuffer);
        }

        /// <summary>
        /// Keeps the exception's stack trace as the reason for closing.
        /// </summary>
        void SwitchToClosing(Exception e) {
            Debug.LogException(e);
            curState = State.Closing;
            ClosingReason = e.StackTrace;
        }

        /// <summary>
        /// When no trace is given, the stack of the current call is recorded instead.
        /// </summary>
        void RecordCloseReason(string stackTrace = null) {
            if (stackTrace == null) {
                var stack = new StackTrace();
                stackTrace = stack.ToString();
            }
            ClosingReason = stackTrace;
        }

        /// <summary>
        /// Writes the length and then each byte in decimal: {1, 255} gives "2: 1 255 ".
        /// </summary>
        string DumpString(byte[] data) {
            var w = new StringBuilder();
            w.Append(data.Length + ": ");
            for (int i = 0; i < data.Length; ++i) {
                var b = data[i];
                w.Append(b);
                w.Append(' ');
            }
            return w.ToString();
        }

        object lockObj = new object();
        byte[] headerBuffer = new byte[HEADER_SIZE];

        State curState;
        int headerValue;
        /// <summary>
        /// Used by both the header and body phases, and reset at the start of each.
        /// </summary>
        int bufferReadCount;
        Packet currentPacket;
        byte[] bodyBuffer;

        List<Packet> sendingPackets = new List<Packet>();
        List<Packet> sentPackets = new List<Packet>();
        List<Packet> sentPacketsBuffer = new List<Packet>();

        List<Packet> receivedPackets = new List<Packet>();
        List<Packet> receivedPacketBuffer = new List<Packet>();
    }
}
