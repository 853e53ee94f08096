/*
 * Frames packets over a connected TcpClient as a 4-byte int header followed by that many body
 * bytes, with negative header values kept as signals for close (-1) and heartbeat (-2). Socket
 * callbacks on other threads change the state and queue finished packets in lists under lockObj.
 * The owning thread's Update advances the state machine, swaps those lists out and raises Received
 * outside the lock. Initialize must succeed first: it registers the channel with the current
 * channel master and starts the header read loop, and Update unregisters the channel once the
 * state reaches Closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace Melvezo {
	public class TcpChannel : IChannel {
		public const float	DEFAULT_HEARTBEAT_PERIOD = 3f;
		public const float	DEFAULT_HEARTBEAT_THRESHOLD = 9f;
		const int	HEADER_SIZE = sizeof(int);
		/// <summary>
		/// Largest accepted body length, 64 * 1024 * 1024 = 67,108,864 bytes; a header above it, or
		/// a negative one that is not a signal, closes the channel.
		/// </summary>
		const int	MAX_BODY_SIZE = 64 * 1024 * 1024;

		enum Signal {
			Close = -1,
			HeartBeat = -2
		}

		/// <summary>
		/// Graceful path: Close(true) moves Opened to ClosingGracefully while the close signal is
		/// written, its completion or a close signal from the peer moves to ClosedGracefully, and
		/// the next Update cleans up into Closed. Errors, zero-byte reads and Close(false) go to
		/// Closing, which Update also cleans up into Closed.
		/// </summary>
		enum State {
			Closed,
			Opened,
			Closing,
			ClosingGracefully,
			ClosedGracefully
		}

		State		curState;
		/// <summary>
		/// Body length taken from the last header, and the byte count Handler_ReadBody reads up to.
		/// </summary>
		int			headerValue;
		/// <summary>
		/// Bytes gathered so far for the header or body being read; reset by ReadHeader and
		/// ReadBody.
		/// </summary>
		int			bufferReadCount;
		Packet		currentPacket;
		byte[]		bodyBuffer;

		object							lockObj = new object();
		byte[]							headerBuffer = new byte[HEADER_SIZE];
		/// <summary>
		/// Packets whose body write has started but not completed; CleanupResources returns them to
		/// the pool if the channel closes.
		/// </summary>
		List<Packet>					sendingPackets = new List<Packet>();
		List<Packet>					sentPackets = new List<Packet>();
		/// <summary>
		/// Each list and its buffer are swapped by RetrievePackets: callbacks fill the first under
		/// lockObj, and DispatchPackets drains the second.
		/// </summary>
		List<Packet>					sentPacketsBuffer = new List<Packet>();

		List<Packet>					receivedPackets = new List<Packet>();
		List<Packet>					receivedPacketBuffer = new List<Packet>();

		static byte[]					closeSignalBytes = BitConverter.GetBytes((int)Signal.Close);
		static byte[]					heartBeatSignalBytes = BitConverter.GetBytes((int)Signal.HeartBeat);

		/// <summary>
		/// Set by the read callback when a heartbeat header arrives, and consumed by Update to
		/// refresh LastReceivedTime.
		/// </summary>
		bool		heartBeated;

		public string	Name { get; private set; }
		public bool		IsConnected { get { return (curState == State.Opened); } }
		public bool		IsClosing { get { return (curState == State.Closing ||
													curState == State.ClosingGracefully ||
													curState == State.ClosedGracefully); } }
		
		public TcpClient	TcpClient { get; private set; }
		public NetworkStream Stream { get { return TcpClient.GetStream(); } }
		public Socket		Socket { get { return TcpClient.Client; } }
		public EndPoint		Remote { get { return Socket.RemoteEndPoint; } }

		public bool			UseHeartBeat { get; set; }
		public float		HeartBeatPeriod { get; set; }
		public float		HeartBeatThreshold { get; set; }
		public float		LastSentTime { get; private set; }
		public float		LastReceivedTime { get; private set; }

		public string		ClosingReason { get; private set; }

		/// <summary>
		/// Returns false without registering when tcpClient is not connected, though Name and the
		/// heartbeat settings are still assigned. Heartbeat timing starts from now, so the first
		/// heartbeat goes out after HeartBeatPeriod.
		/// </summary>
		public bool Initialize(string id, TcpClient tcpClient, bool useHeartBeat = true) {
			Name = id;
			UseHeartBeat = useHeartBeat;
			HeartBeatPeriod = DEFAULT_HEARTBEAT_PERIOD;
			HeartBeatThreshold = DEFAULT_HEARTBEAT_THRESHOLD;

			if (!tcpClient.Connected)
				return false;

			Cord.GetCurrentChannelMaster().Register(this);

			curState = State.Opened;
			TcpClient = tcpClient;
			LastSentTime = LastReceivedTime = TimeEx.Time;
			ClosingReason = string.Empty;

			ReadHeader();
			return true;
		}

		public bool Send(Packet packet) {
			lock (lockObj) {
				if (!IsConnected) {
					Debug.LogWarning("TcpChannel.Send(): Not Connected");
					return false;
				}

				try {
					LastSentTime = TimeEx.Time;
					int length = (int)packet.Length;
					// The header carries the body length, so a 120-byte body gets a header of 120.
					// Both writes are issued back to back on the same stream, header first.
					packet.SetHeader(length);
				
					byte[] header = packet.HeaderData;
					Stream.BeginWrite(header, 0, header.Length, Handler_WriteHeader, packet);
					// Tracked until Handler_WriteBody completes, then moved to sentPackets so
					// Update can hand it back to the pool.
					sendingPackets.Add(packet);

					Stream.BeginWrite(packet.Buffer, 0, length, Handler_WriteBody, packet);
				} catch (System.Exception e) {
					SwitchToClosing(e);
					return false;
				}
			}
			return true;
		}
		public System.Action<Packet> Received { get; set; }

		/// <summary>
		/// Close(true) from Opened sends the close signal, and from ClosingGracefully or
		/// ClosedGracefully it does nothing. Close(false) from any state but Closed or Closing
		/// forces Closing, and the next Update releases resources.
		/// </summary>
		public void Close(bool gracefully = true) {
			lock (lockObj) {
				try {
					if (curState == State.Closed)
						return;

					if (curState == State.Closing)
						return;

					if (!gracefully) {
						curState = State.Closing;
						return;
					}

					if (curState == State.Opened) {
						SendCloseSignal();
					}
				} catch (System.Exception e) {
					SwitchToClosing(e);
				}
			}
		}

		/// <summary>
		/// Update has to run regularly because it drives heartbeats, closing and the delivery of
		/// received packets.
		/// </summary>
		public bool UpdateRequired { get { return true; } }
		public void Update() {
			lock (lockObj) {
				switch (curState) {
				case State.Closed:
					break;

				case State.Opened:
					float now = TimeEx.Time;
					if (UseHeartBeat) {
						// Any packet or heartbeat since the previous Update counts as a sign of
						// life.
						if (receivedPackets.Count > 0 || heartBeated) {
							LastReceivedTime = now;
							heartBeated = false;
						}

						// Example with defaults: with the last receipt at t=10 and a threshold of
						// 9, at t=19.5 the check 19 < 19.5 holds. The channel then closes with
						// reason No Heartbeat, going straight to Closed.
						if (LastReceivedTime + HeartBeatThreshold < now) {
							ClosingReason = "No Heartbeat";
							RetrievePackets();
							CleanupResources();
							curState = State.Closed;
							break;
						}

						// A heartbeat goes out only when nothing was sent for HeartBeatPeriod,
						// since Send also refreshes LastSentTime.
						if (LastSentTime + HeartBeatPeriod < now) {
							SendHeartBeatSignal();
							LastSentTime = now;
						}
					}

					RetrievePackets();
					break;

				case State.Closing:
					RetrievePackets();
					CleanupResources();
					curState = State.Closed;
					break;

				// Waits for the close signal write to complete, while packets already received are
				// still handed on.
				case State.ClosingGracefully:
					RetrievePackets();
					break;

				case State.ClosedGracefully:
					RetrievePackets();
					CleanupResources();
					curState = State.Closed;
					break;
				}
			}

			// Runs outside lockObj so Received callbacks do not hold up the socket callbacks; the
			// Closed check below reads the state after the lock is released.
			DispatchPackets();

			if (curState == State.Closed)
				Cord.GetCurrentChannelMaster().Unregister(this);
		}

		void Handler_WriteHeader(IAsyncResult ar) {
			lock (lockObj) {
				try {
					// Once the state has left Opened, the write result is ignored.
					if (!IsConnected)
						return;

					Stream.EndWrite(ar);
				} catch (System.Exception e) {
					SwitchToClosing(e);
				}
			}
		}

		void Handler_WriteBody(IAsyncResult ar) {
			lock (lockObj) {
				try {
					if (!IsConnected)
						return;

					Stream.EndWrite(ar);

					Packet packet = ar.AsyncState as Packet;
					sendingPackets.SwitchingRemove(packet);
					sentPackets.Add(packet);
				} catch (System.Exception e) {
					SwitchToClosing(e);
				}
			}
		}

		void Handler_ReadHeader(IAsyncResult ar) {
			lock (lockObj) {
				try {
					if (!IsConnected)
						return;

					// A zero-byte read means the peer closed the connection.
					int bytes = Stream.EndRead(ar);
					if (bytes == 0) {
						curState = State.Closing;
						RecordCloseReason();
						return;
					}

					bufferReadCount += bytes;

					// A partial read continues at the offset reached: after 3 of 4 bytes, the next
					// read asks for 1 byte at offset 3.
					if (bufferReadCount < HEADER_SIZE) {
						Stream.BeginRead(headerBuffer, bufferReadCount, HEADER_SIZE - bufferReadCount, Handler_ReadHeader, null);
						return;
					}

					headerValue = BitConverter.ToInt32(headerBuffer, 0);
					if (headerValue == (int)Signal.Close) {
						curState = State.ClosedGracefully;
						return;
					}

					// Heartbeats carry no body, so the next header is read at once.
					if (headerValue == (int)Signal.HeartBeat) {
						heartBeated = true;
						ReadHeader();
						return;
					}

					if (headerValue < 0 || headerValue > MAX_BODY_SIZE) {
						curState = State.Closing;
						ClosingReason = "Invalid Body Length: " + headerValue;
						return;
					}

					ReadBody();
				} catch (System.Exception e) {
					SwitchToClosing(e);
				}
			}
		}

		void Handler_ReadBody(IAsyncResult ar) {
			lock (lockObj) {
				try {
					if (!IsConnected)
						return;

					int bytes = Stream.EndRead(ar);
					if (bytes == 0) {
						curState = State.Closing;
						RecordCloseReason();
						return;
					}

					bufferReadCount += bytes;

					// Uses the same partial-read loop as the header, counting up to the length
					// from the header.
					if (bufferReadCount < headerValue) {
						Stream.BeginRead(bodyBuffer, bufferReadCount, headerValue - bufferReadCount, Handler_ReadBody, null);
						return;
					}

					receivedPackets.Add(currentPacket);
					currentPacket = null;

					ReadHeader();
				} catch (System.Exception e) {
					SwitchToClosing(e);
				}
			}
		}

		void Handler_WriteHeartBeatSignal(IAsyncResult ar) {
			lock (lockObj) {
				try {
					if (!IsConnected)
						return;
					Stream.EndWrite(ar);
				} catch (System.Exception e) {
					SwitchToClosing(e);
				}
			}
		}

		void Handler_WriteCloseSignal(IAsyncResult ar) {
			lock (lockObj) {
				try {
					// Checked against ClosingGracefully rather than IsConnected, because
					// SendCloseSignal has already left Opened.
					if (curState != State.ClosingGracefully)
						return;

					Stream.EndWrite(ar);
					curState = State.ClosedGracefully;
				} catch (System.Exception e) {
					SwitchToClosing(e);
				}
			}
		}

		/// <summary>
		/// Called only from Update under lockObj. Closes the socket and returns the partly read
		/// packet and the packets still being written to the pool.
		/// </summary>
		void CleanupResources() {
			if (TcpClient != null) {
				TcpClient.Close();
				TcpClient = null;
			}

			if (currentPacket != null) {
				GameSystem.PacketPool.Despawn(currentPacket);
				currentPacket = null;
			}

			GameSystem.PacketPool.Despawn(sendingPackets);
		}
		void ReadHeader() {
			bufferReadCount = 0;
			headerValue = 0;
			Stream.BeginRead(headerBuffer, 0, HEADER_SIZE, Handler_ReadHeader, null);
		}

		void ReadBody() {
			// A pooled packet of the header's length is taken, and the reads fill its buffer
			// directly.
			int length = headerValue;
			bufferReadCount = 0;
			currentPacket = GameSystem.PacketPool.Spawn(length);
			currentPacket.SetLength(length);
			bodyBuffer = currentPacket.Buffer;
			Stream.BeginRead(bodyBuffer, 0, length, Handler_ReadBody, null);
		}

		void SendHeartBeatSignal() {
			Stream.BeginWrite(heartBeatSignalBytes, 0, heartBeatSignalBytes.Length, Handler_WriteHeartBeatSignal, null);
		}

		void SendCloseSignal() {
			// The state changes before the write, so Send refuses further packets while the signal
			// is in flight.
			curState = State.ClosingGracefully;
			Stream.BeginWrite(closeSignalBytes, 0, closeSignalBytes.Length, Handler_WriteCloseSignal, null);
		}

		void RetrievePackets() {
			Util.Swap(ref receivedPackets, ref receivedPacketBuffer);
			Util.Swap(ref sentPackets, ref sentPacketsBuffer);
		}

		void DispatchPackets() {
			if (Received != null) {
				for (int i = 0; i < receivedPacketBuffer.Count; ++i)
					Received(receivedPacketBuffer[i]);
			}

			// Received packets go to PacketPool.Despawn right after the callbacks, as do packets
			// whose writes have finished.
			GameSystem.PacketPool.Despawn(receivedPacketBuffer);
			GameSystem.PacketPool.Despawn(sentPacketsBuffer);
		}

		void SwitchToClosing(System.Exception e) {
			Debug.LogException(e);
			curState = State.Closing;
			// The exception's stack trace becomes ClosingReason.
			ClosingReason = e.StackTrace;
		}

		void RecordCloseReason(string stackTrace = null) {
			if (stackTrace == null) {
				// Without an argument, the reason is the stack of the current callback.
				System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
				stackTrace = trace.ToString();
			}
			ClosingReason = stackTrace;
		}

		/// <summary>
		/// Writes the length, a colon, then each byte in decimal followed by a space, so {1,2}
		/// gives "2: 1 2 ".
		/// </summary>
		string DumpString(byte[] data) {
			var sb = new System.Text.StringBuilder();
			sb.Append(data.Length + ": ");
			for (int i = 0; i < data.Length; ++i) {
				byte c = data[i];
				sb.Append(c);
				sb.Append(' ');
			}
			return sb.ToString();
		}
	}
}
